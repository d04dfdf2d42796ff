/*
 * Plays the first kaede level through the whole program by pressing menu keys, running frames
 * until a condition holds and checking game state, HUD and saved settings along the way. Private
 * state is read by field name through Game.Private. One test clears the level after a single move
 * left and then finds its practice entry open. The other makes only one scoring dodge and ends in
 * game over. Both return to m_start with the level freed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Miko2.Core.Audio;
using Miko2.Game;
using Miko2.Game.Level;
using Miko2.Win32Demo.Game;
using Xunit;

namespace Win32Demo.Tests
{
    public class LevelPlayTests
    {
        private static int LevelFrame(Game game)
        {
            // The current frame number is private, so it is read by name.
            return Game.Private<int>(game.State, "currentLevelFrameNumber");
        }

        private static void StartLevel(Game game)
        {
            game.ToMainMenu();
            game.Step("m_start", Keys.Return, "g_start");
            // Level loading is finished once DisplayLevel turns true.
            game.RunUntil(() => game.State.DisplayLevel);
        }

        [Fact]
        public void ALevelIsPlayedAndClearedThenItsPracticeItemOpens()
        {
            using (new CommaCulture())
            using (var game = new Game())
            {
                game.ToMainMenu();
                game.Step("m_start", Keys.Right, "m_practice");
                game.Step("m_practice", Keys.Return, "p_1");
                // Before the level is cleared, Return on p_1 keeps the menu on p_1 because the
                // practice entry is still closed.
                game.At("p_1");
                game.Press(Keys.Return);
                game.At("p_1");
                game.Step("p_1", Keys.Escape, "m_practice");
                game.Step("m_practice", Keys.Left, "m_start");
                game.Step("m_start", Keys.Return, "g_start");
                game.RunUntil(() => game.State.DisplayLevel);
                Assert.Equal("level1_kaede", game.State.CurrentLevelName);
                // The first level starts with its tutorial shown.
                Assert.True(Game.Private<bool>(game.State, "showTutorial"));

                game.RunUntil(() => game.State.CurrentVoice == "voice_v1");
                Assert.StartsWith("Kaede: Here they come!", game.State.CurrentText);
                game.RunUntil(() => game.State.PlayerState.MovementEnabled);
                Assert.Equal("", game.State.CurrentVoice);
                // A is pressed only once, so the player ends the level left of centre, as the X <
                // 0 check below expects.
                game.Press(Keys.A);

                var frames = new HashSet<int>();
                var rainPlayed = false;
                var longestPause = 0f;
                // The callback runs on each step until g_clear. It gathers which level frames were
                // current, whether the rain sound ever had data, and the longest voice pause.
                game.RunUntil(() => game.Tag == "g_clear", 60, () =>
                {
                    if (game.State.CurrentLevel != null)
                        frames.Add(LevelFrame(game));
                    rainPlayed |= (game.Manager.CurrentResources["BGFX/rain"] as AudioStream).Data != null;
                    longestPause = System.Math.Max(longestPause, game.State.VoicePauseTimeout);
                });
                Assert.True(rainPlayed);
                Assert.InRange(longestPause, 0.1f, 0.5f);
                // No frame strictly between 1205 and 1255 is ever current, so play passes over
                // that span.
                Assert.DoesNotContain(frames, f => f > 1205 && f < 1255);
                // No life is lost, since four is kaede's starting count outside practice.
                Assert.Equal(4, game.State.PlayerState.Lives);
                Assert.True(game.State.PlayerState.Position.X < 0);
                // Clearing stores 1 in UnlockedKaede, which is what opens p_1 below.
                Assert.Equal(1, new Settings().UnlockedKaede);

                game.At("m_start");
                Assert.Null(game.State.CurrentLevel);
                game.Step("m_start", Keys.Right, "m_practice");
                game.Step("m_practice", Keys.Return, "p_1");
                game.Step("p_1", Keys.Return, "p_play");
                game.RunUntil(() => game.State.DisplayLevel && game.State.PlayerState.MovementEnabled);
                // Practice play starts with nine lives.
                Assert.Equal(9, game.State.PlayerState.Lives);
                // The HUD leaves out the hi-score in practice: score label and digits, player label, nine stars.
                Assert.Equal(20, Game.Private<GUIState>(game.State, "guiState").GUIItems.Count);
            }
        }

        [Fact]
        public void StandingStillLosesEveryLifeThenTheHiScoreIsSavedAndTheMenuGoesOn()
        {
            using (var game = new Game())
            {
                // No key is pressed apart from the one dodge below, so bullets take every life in
                // turn.
                StartLevel(game);
                var states = new HashSet<PlayerInternalState>();
                var scored = false;
                game.RunUntil(() => game.Tag == "g_over", 60, () =>
                {
                    var player = game.State.PlayerState;
                    // Between lives or after game over there may be no player or no level, and
                    // those steps are skipped.
                    if (player == null || game.State.CurrentLevel == null)
                        return;
                    states.Add(player.State);
                    var frame = game.State.CurrentLevel.Frames[LevelFrame(game)];
                    // Once, dodge left and back past a bullet just above: both moves score.
                    if (!scored && player.MovementEnabled && player.State == PlayerInternalState.Normal && frame.Bullets.Any(b => b.Position.X == 0 && b.Position.Y > -140))
                    {
                        scored = true;
                        game.Press(Keys.A);
                        game.Press(Keys.D);
                    }
                });
                // Both the death state and the revive state were seen at least once.
                Assert.Contains(PlayerInternalState.Dead, states);
                Assert.Contains(PlayerInternalState.Reviving, states);

                var saved = new Settings();
                // A game over still stores the score from the dodge, while UnlockedKaede stays 0
                // because the level was not cleared.
                Assert.True(saved.HiScoreKaede > 0);
                Assert.Equal(0, saved.UnlockedKaede);
                game.At("m_start");
                Assert.Null(game.State.CurrentLevel);
            }
        }
    }
}
