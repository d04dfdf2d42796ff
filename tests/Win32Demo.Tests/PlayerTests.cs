/*
 * Drives PlayerState directly, frame by frame. Each Update gets a frame number, an Input whose
 * keys the test sets, and the bullets on screen. Scores and lives are static and carry over
 * between players, so each test calls ResetScore first. The frame numbers are spaced so that
 * revive, move, death and invulnerable spans have run their course before the next check.
 */
using System.Collections.Generic;
using System.Linq;
using Miko2.Game;
using Miko2.Game.Level;
using Miko2.Interfaces;
using Miko2.Util;
using Xunit;

namespace Win32Demo.Tests
{
    /// <summary>
    /// The keys are plain settable properties, so a test holds a key down across Update calls and
    /// releases it by setting it to false.
    /// </summary>
    public class Input : IInputProvider
    {
        public bool Left { get; set; }
        public bool Right { get; set; }
        public bool OK { get; set; }
        public bool Cancel { get; set; }
        public bool Cheat { get; set; }
    }

    public class PlayerTests
    {
        /// <summary>
        /// A single shared empty list serves every frame with no bullets.
        /// </summary>
        private static readonly List<Bullet> None = new List<Bullet>();

        private static List<Bullet> BulletsAt(float x, float y, int count)
        {
            return Enumerable.Range(0, count).Select(i =>
            {
                // Bullets come from the pool, and all of a call's bullets are stacked at one point
                // with radius 1.
                var b = Bullet.GetInstance(false);
                b.Position = new PointF(x, y);
                b.Radius = 1f;
                return b;
            }).ToList();
        }

        [Fact]
        public void PlayerMovesScoresNearFrontBulletsExtendsDiesAndRevivesFlickering()
        {
            PlayerState.ResetScore();
            var input = new Input();
            // Kaede outside practice starts with four lives on rail 1, the centre rail at 0.
            var p = new PlayerState("kaede", new List<float> { -0.3f, 0f, 0.3f }, 1, 0, false);
            Assert.Equal(4, p.Lives);

            // Revive followed by two updates brings the player to Normal by frame 100.
            p.Revive();
            p.Update(0, input, None);
            p.Update(100, input, None);
            Assert.Equal(PlayerInternalState.Normal, p.State);

            // Movement is off until enabled.
            input.Left = true;
            p.Update(101, input, None);
            Assert.Equal(0f, p.Position.X);
            p.MovementEnabled = true;
            // Movement is enabled together with a rhythm, which decides what a move scores.
            p.SetRhythm("60 0");

            // A move with only a bullet behind scores nothing; the move lands on the left rail.
            p.Update(130, input, BulletsAt(0, -300, 1));
            input.Left = false;
            p.Update(200, input, None);
            // Rail -0.3 divided by 0.0027777778 gives -108 pixels, the player's X on the left
            // rail, which is why the next bullet sits at X -108.
            Assert.Equal(-0.3f / 0.0027777778f, p.Position.X, 2);
            Assert.Equal(0, p.Score);

            // A move with a bullet in front scores, and the shown score catches up.
            input.Right = true;
            p.Update(230, input, BulletsAt(-108, -200, 1));
            input.Right = false;
            p.Update(300, input, None);
            Assert.True(p.Score > 0);
            // With no earlier score in this test, the hi-score equals the score.
            Assert.Equal(p.Score, p.HiScore);

            // Alive past 60 s, a move past a thousand front bullets crosses a million: extend.
            p.Update(4000, input, None);
            input.Left = true;
            // A thousand bullets at one spot all count toward the same move.
            p.Update(4001, input, BulletsAt(0, -200, 1000));
            input.Left = false;
            p.Update(4100, input, None);
            Assert.True(p.Score > 1000000);
            Assert.True(p.Extend);
            // The extend adds one life, taking four to five.
            Assert.Equal(5, p.Lives);

            // A bullet on the player kills; after the dead time it revives with a life less.
            p.Update(4200, input, BulletsAt(p.Position.X, p.Position.Y, 1));
            Assert.True(p.Collision);
            Assert.True(p.ExplosionEnabled);
            Assert.Equal(PlayerInternalState.Dead, p.State);
            // A hundred frames after the hit the player is reviving with one life fewer, five down
            // to four.
            p.Update(4300, input, None);
            Assert.Equal(PlayerInternalState.Reviving, p.State);
            Assert.Equal(4, p.Lives);
            p.Update(4310, input, None);
            Assert.Equal(0, p.Blend);

            // Still invulnerable once back to normal, then hit again after it wears off.
            p.Update(4420, input, None);
            // At frame 4421 the player is Normal again, but the revive's protection still lets the
            // bullet pass.
            p.Update(4421, input, BulletsAt(p.Position.X, p.Position.Y, 1));
            Assert.Equal(PlayerInternalState.Normal, p.State);
            p.Update(4600, input, None);
            // By frame 4601 the protection has ended and the same hit kills.
            p.Update(4601, input, BulletsAt(p.Position.X, p.Position.Y, 1));
            Assert.Equal(PlayerInternalState.Dead, p.State);
        }

        [Fact]
        public void TheBeatCountsFromTheRhythmsStartFrame()
        {
            PlayerState.ResetScore();
            var input = new Input();
            var p = new PlayerState("kaede", new List<float> { -0.3f, 0f, 0.3f }, 1, 0, false);
            p.Revive();
            p.Update(0, input, None);
            p.Update(100, input, None);
            p.MovementEnabled = true;
            // Under de-DE the start frame 10.0 must still read as 10.
            using (new CommaCulture())
                p.SetRhythm("60 10.0");

            // Frame 130 lies on a beat that starts at frame 10, where kaede's curve gives nothing.
            input.Left = true;
            p.Update(130, input, BulletsAt(0, -200, 1));
            input.Left = false;
            p.Update(200, input, None);
            Assert.Equal(0, p.Score);
        }

        [Fact]
        public void ScoreAndLivesCarryOverUntilReset()
        {
            PlayerState.ResetScore();
            var rails = new List<float> { 0f };
            // Practice starts with nine lives even right after a reset.
            Assert.Equal(9, new PlayerState("yuu", rails, 0, 0, true).Lives);

            var p = new PlayerState("sanae", rails, 0, 0, false);
            p.Revive();
            p.Update(0, new Input(), None);
            p.Update(100, new Input(), None);
            // This is the only update with a bullet; after SaveScore the next sanae starts with 3
            // lives instead of 4, so the loss carries over.
            p.Update(101, new Input(), BulletsAt(0, -255, 1));
            p.Update(200, new Input(), None);
            p.SaveScore();
            Assert.Equal(3, new PlayerState("sanae", rails, 0, 0, false).Lives);

            PlayerState.ResetScore();
            // ResetScore restores the starting four lives.
            Assert.Equal(4, new PlayerState("sanae", rails, 0, 0, false).Lives);
        }
    }
}
