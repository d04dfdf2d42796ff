/*
 * Simulates one player character that moves between fixed horizontal rails. A state machine
 * (Disabled, Reviving, Normal, Dead) is advanced by Update, which turns level frame numbers into
 * seconds at 60 per frame-second. Lane changes glide along an eased curve. In Normal state,
 * bullets within the hit radius kill the player, while bullets within ScoreRadius feed a
 * rhythm-based score each time the player moves. The displayed score climbs toward a target and
 * grants a life at each million. Static fields carry score and lives between instances through
 * SaveScore and ResetScore, and the static curves are built once by the first constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Miko2.Interfaces;
using Miko2.Win32Demo.Game;
using Miko2.Game.Level;
using Miko2.Util;
using Miko2.Core;

namespace Miko2.Game
{
    public class PlayerState
    {
        /// <summary>
        /// X is a rail value divided by GameState.unitsPerPixel. Y rises from RevivePosition toward
        /// HomePosition while reviving.
        /// </summary>
        public Miko2.Util.PointF Position { get; private set; }
        public float Rotation { get { return 0f; } }
        public Miko2.Util.SizeF Scaling { get { return new Util.SizeF(1f, 1f); } }
        /// <summary>
        /// -1 normally; 0 during the off half of each invulnerability flicker period.
        /// </summary>
        public int Blend { get; private set; }
        public PlayerInternalState State { get; private set; }
        public bool MovementEnabled { get; set; }
        public int Score { get; private set; }
        public int HiScore { get; private set; }
        public int Lives { get; private set; }
        /// <summary>
        /// Cleared at the start of every Update and set only when Normal state detects a bullet
        /// hit.
        /// </summary>
        public bool Collision { get; private set; }
        public bool ExplosionEnabled { get; private set; }
        /// <summary>
        /// Progress of the explosion effect as a fraction from 0 to 1 of ExplosionDuration.
        /// </summary>
        public float ExplosionTime { get; private set; }
        public Miko2.Util.PointF ExplosionPosition { get; private set; }
        /// <summary>
        /// Set on each lane change and cleared by Reset, Revive and Die. Callers may also clear it.
        /// </summary>
        public bool MovedSound { get; set; }
        public string Type
        {
            get
            {
                // Any character type not listed maps to "kaede", matching the constructor's
                // fallback.
                switch (characterType)
                {
                    case CharacterType.Sanae:
                        return "sanae";
                    case CharacterType.Yuu:
                        return "yuu";
                    case CharacterType.Kaede:
                    default:
                        return "kaede";
                }
            }
        }

        public string Animation
        {
            get
            {
                switch (animationState)
                {
                    case CharacterAnimation.Straight:
                        return "straight";
                    case CharacterAnimation.Left:
                        return "left";
                    case CharacterAnimation.Right:
                    default:
                        return "right";
                }
            }
        }

        /// <summary>
        /// Expects at least two space-separated numbers: frames per beat first, then the start
        /// frame. Both are read with the invariant culture, and fewer than two parts throws.
        /// </summary>
        public void SetRhythm(string rhythmString)
        {
            var split = rhythmString.Split(" ".ToCharArray());
            rhythmFPB = float.Parse(split[0], CultureInfo.InvariantCulture);
            rhythmStart = float.Parse(split[1], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Per-character multipliers applied to the rhythm curve's output when a move is scored.
        /// </summary>
        private static readonly float BaseScoreKaede = 14f;
        private static readonly float BaseScoreSanae = 20f;
        private static readonly float BaseScoreYuu = 27f;
        private static readonly float AliveBaseBonus = 15f;
        private static readonly float ScoreRadius = 150f;
        /// <summary>
        /// ReviveTime and DeadTime are in seconds and are counted down through stateTimeout.
        /// </summary>
        private static readonly float ReviveTime = 1.6f;
        private static readonly float DeadTime = 1.5f;
        private static readonly float FrontBulletMultiplier = 1f;
        private static readonly float BackBulletMultiplier = 0.6f;
        private static readonly float InvulnerableTime = 2f;

        /// <summary>
        /// A new score target is reached on screen within about this long.
        /// </summary>
        private static readonly float ScoreDisplayTime = 0.25f; //second
        /// <summary>
        /// Length of each visible and each blended half of the invulnerability flicker.
        /// </summary>
        private static readonly float InvulnerableFlickerTime = 0.1f;

        private static readonly float HomePosition = -255f;
        private static readonly float RevivePosition = -450f;
        private static readonly float ExplosionDuration = 0.45f;
        /// <summary>
        /// Frames a lane change takes; at 60 frames per second, 10 frames is about 0.17 seconds.
        /// </summary>
        private static readonly int CharacterMovingTime = 10;

        /// <summary>
        /// Shared by all instances and filled lazily by the first constructor from the control
        /// points given there.
        /// </summary>
        private static List<PointF> moveCurve = null;
        private static List<PointF> reviveCurve = null;
        private static List<PointF> scoreCurveKaede = null;
        private static List<PointF> scoreCurveSanae = null;
        private static List<PointF> scoreCurveYuu = null;
        private static int savedScore = 0;
        /// <summary>
        /// int.MinValue marks "no saved lives", which tells the constructor to start a fresh run.
        /// </summary>
        private static int savedLives = int.MinValue;

        /// <summary>
        /// X positions in model units, indexed by currentRail; initialRail is where the player
        /// returns after dying.
        /// </summary>
        private List<float> rails;
        private int initialRail;
        private int currentRail;

        //state
        private float stateTimeout;
        private float invulnerableTimeout;
        private float invulnerableFlickerTimeout;
        private CharacterType characterType;
        private CharacterAnimation animationState;
        /// <summary>
        /// Set to int.MaxValue by Reset, so the next Update resyncs it and measures a zero time
        /// step.
        /// </summary>
        private int previousLevelFrame;
        private float levelTimeDelta;
        /// <summary>
        /// Start and end X values and frames of the current lane change, used to interpolate the
        /// position.
        /// </summary>
        private float moveXBefore;
        private float moveXAfter;
        private int moveFrameBefore;
        private int moveFrameAfter;

        /// <summary>
        /// scoreIncrease is the climb rate in points per second. previousTargetScore detects new
        /// additions to targetScore, and scoreFloat holds the fractional displayed score.
        /// </summary>
        private float scoreIncrease;
        private int previousTargetScore;
        private int targetScore;
        private float scoreFloat;
        /// <summary>
        /// Set to true whenever a life is granted by crossing a million. This class never clears
        /// it.
        /// </summary>
        public bool Extend;

        /// <summary>
        /// Hit radius for bullet collisions, set per character in the constructor.
        /// </summary>
        private float radius;
        private float rhythmFPB;
        private float rhythmStart;
        /// <summary>
        /// Set by a lane change and consumed by UpdateNormal, so each move is scored once.
        /// </summary>
        private bool moved;
        /// <summary>
        /// Seconds spent in Normal state since the last revive; it drives the alive bonus.
        /// </summary>
        private float aliveTime;

        public PlayerState(String character, List<float> rails, int initialRail, int hiScore, bool practiceMode)
        {
            // The curves are static, so only the first PlayerState pays for building them.
            if (moveCurve == null)
                moveCurve = CurveMath.GetCubicCurve(new List<PointF>
                {
                    new PointF(-0.62f, 0f),
                    new PointF(-0.24f, 0.73f),
                    new PointF(0.26f, 0.95f),
                    new PointF(0.99f, 1f)
                }, 10);

            if (reviveCurve == null)
                reviveCurve = CurveMath.GetCubicCurve(new List<PointF>
                {
                    new PointF(-0.64f, 0f),
                    new PointF(-0.64f, 0.73f),
                    new PointF(-0.55f, 0.99f),
                    new PointF(0.34f, 1f)
                }, 10);

            if (scoreCurveKaede == null)
                scoreCurveKaede = CurveMath.GetCubicCurve(new List<PointF>
                {
                    new PointF(-1f, 0f),
                    new PointF(-0.2f, 0.09f),
                    new PointF(-0.23f, 1.04f),
                    new PointF(-0.01f, 0.99f),
                    new PointF(0.29f, 0.89f),
                    new PointF(0.01f, 0.1f),
                    new PointF(1f, 0.01f)
                }, 40);

            if (scoreCurveSanae == null)
                scoreCurveSanae = CurveMath.GetCubicCurve(new List<PointF>
                {
                    new PointF(-1f, 0.13f),
                    new PointF(-0.32f, 0.17f),
                    new PointF(-0.41f, 0.99f),
                    new PointF(-0.01f, 1f),
                    new PointF(0.15f, 1f),
                    new PointF(0.23f, 0.15f),
                    new PointF(1.01f, 0.13f)
                }, 40);

            if (scoreCurveYuu == null)
                scoreCurveYuu = CurveMath.GetCubicCurve(new List<PointF>
                {
                    new PointF(-1f, 0.25f),
                    new PointF(-0.44f, 0.28f),
                    new PointF(-0.59f, 0.95f),
                    new PointF(0.01f, 0.99f),
                    new PointF(0.38f, 0.99f),
                    new PointF(0.4f, 0.28f),
                    new PointF(1f, 0.26f)
                }, 40);

            // A very long beat stands in until SetRhythm supplies the level's real rhythm.
            rhythmFPB = 1000f;
            rhythmStart = 0f;

            scoreIncrease = 1f;
            previousTargetScore = 0;
            // Continues from the score saved by SaveScore, or from 0 after ResetScore.
            targetScore = savedScore;
            scoreFloat = savedScore;
            Score = savedScore;
            HiScore = hiScore;
            // A fresh run starts with 9 lives in practice mode and 4 otherwise. A saved count is
            // used as is.
            if (savedLives == int.MinValue)
                Lives = practiceMode ? 9 : 4;
            else
                Lives = savedLives;
            MovementEnabled = false;

            this.rails = rails;
            this.initialRail = initialRail;
            this.currentRail = initialRail;

            // Both endpoints equal the starting rail, so no lane-change animation is pending.
            moveXBefore = rails[currentRail];
            moveXAfter = rails[currentRail];
            moveFrameBefore = 0;
            moveFrameAfter = 0;

            // Unrecognised names fall back to Kaede with radius 6.
            switch (character)
            {
                case "sanae":
                    characterType = CharacterType.Sanae;
                    this.radius = 3;
                    break;
                case "yuu":
                    characterType = CharacterType.Yuu;
                    this.radius = 2;
                    break;
                case "kaede":
                default:
                    characterType = CharacterType.Kaede;
                    this.radius = 6;
                    break;
            }

            animationState = CharacterAnimation.Straight;

            invulnerableTimeout = 0f;
            Blend = -1;

            ExplosionEnabled = false;
            ExplosionTime = 0f;

            moved = false;
            aliveTime = 0f;
			
			Extend = false;
            // Puts the player in the Disabled state at the revive position, where Update changes
            // only timers and score until Revive is called.
            Reset();
        }

        public void SaveScore()
        {
            // These statics outlive the instance, so the next PlayerState picks them up.
            savedScore = Score;
            savedLives = Lives;
        }

        public static void ResetScore()
        {
            savedScore = 0;
            // Restores the sentinel, so the next PlayerState starts with the default lives.
            savedLives = int.MinValue;
        }

        public void Reset()
        {
            State = PlayerInternalState.Disabled;
            // Dividing by GameState.unitsPerPixel multiplies the rail value by 360, so rail 0.5
            // lands at X 180.
            Position = new PointF(rails[currentRail] / GameState.unitsPerPixel, RevivePosition);
            // previousLevelFrame is set high so that the next Update's backwards-frame check
            // resets it, giving a zero delta.
            previousLevelFrame = int.MaxValue;
            invulnerableTimeout = 0f;
            levelTimeDelta = 0;

            aliveTime = 0;
            MovedSound = false;
        }

        public void Revive()
        {
            // Invulnerability is granted only when coming back from death. It lasts 1.6 + 2 = 3.6
            // seconds, which covers the revive glide and then 2 more seconds.
            if (State == PlayerInternalState.Dead)
            {
                invulnerableTimeout = InvulnerableTime + ReviveTime;
                invulnerableFlickerTimeout = InvulnerableFlickerTime;
            }

            State = PlayerInternalState.Reviving;
            currentRail = initialRail;
            Position = new PointF(rails[currentRail] / GameState.unitsPerPixel, RevivePosition);
            animationState = CharacterAnimation.Straight;

            stateTimeout = ReviveTime;

            aliveTime = 0;
            MovedSound = false;
        }

        public void Die()
        {
            // Lives are not spent here. UpdateDead subtracts one when the DeadTime countdown ends
            // and it revives.
            State = PlayerInternalState.Dead;
            stateTimeout = DeadTime;
            currentRail = initialRail;
            Position = new PointF(rails[currentRail] / GameState.unitsPerPixel, RevivePosition);

            aliveTime = 0;
            MovedSound = false;
        }

        public void Update(int levelFrame, IInputProvider inputProvider, List<Bullet> currentBullets)
        {
            // Handles a frame counter that went backwards, or the int.MaxValue left by Reset, by
            // treating this call as a zero time step instead of a negative one.
            if (previousLevelFrame > levelFrame)
            {
                previousLevelFrame = levelFrame;
            }

            // Converts frames to seconds at 60 per second; for example, 3 frames gives 0.05.
            levelTimeDelta = (levelFrame - previousLevelFrame) / 60f;
            previousLevelFrame = levelFrame;
            stateTimeout -= levelTimeDelta;

            if (stateTimeout < 0f)
                stateTimeout = 0f;

            if (invulnerableTimeout <= 0f)
            {
                Blend = -1;
                invulnerableTimeout = 0f;
            }
            else
            {
                invulnerableTimeout -= levelTimeDelta;
                invulnerableFlickerTimeout -= levelTimeDelta;
                // The flicker timer runs from 0.1 down to -0.1 and then wraps by adding 0.2. Blend
                // is 0 while it is negative, so the sprite alternates every 0.1 seconds.
                if (invulnerableFlickerTimeout < (0f - InvulnerableFlickerTime))
                    invulnerableFlickerTimeout += 2f * InvulnerableFlickerTime;
                Blend = (invulnerableFlickerTimeout < 0f) ? 0 : -1;
            }

            if (ExplosionEnabled)
            {
                // Advances by 1/0.45 per second, so the explosion ends about 0.45 seconds after it
                // starts.
                ExplosionTime += levelTimeDelta / ExplosionDuration;
                if (ExplosionTime > 1f)
                {
                    ExplosionEnabled = false;
                    ExplosionTime = 0f;
                }
            }

            Collision = false; //Must be updated by bullet collision check

            // Disabled has no case here, so in that state only the timers and the score change.
            switch (State)
            {
                case PlayerInternalState.Reviving:
                    UpdateReviving(levelFrame, inputProvider);
                    break;
                case PlayerInternalState.Normal:
                    UpdateNormal(levelFrame, inputProvider, currentBullets);
                    break;
                case PlayerInternalState.Dead:
                    UpdateDead();
                    break;
            }

            // Runs in every state, so the score keeps climbing while the player is dead or
            // disabled.
            UpdateScore();
        }

        private void UpdateScore()
        {
            //score line increase
            if (targetScore > previousTargetScore)
            {
                // The rate needed to close the gap in ScoreDisplayTime, kept only if it is faster
                // than the current rate. For example, Score 1000 and target 1500 give 2000 points
                // per second.
                float newIncrease = (targetScore - Score) / ScoreDisplayTime;
                if (newIncrease > scoreIncrease)
                {
                    scoreIncrease = newIncrease;
                }
                previousTargetScore = targetScore;
            }
            scoreFloat += levelTimeDelta * scoreIncrease;
            // Clamping at the target also stops the climb, so the score never overshoots.
            if (scoreFloat >= targetScore)
            {
                scoreFloat = targetScore;
                scoreIncrease = 0f;
            }

            int newScore = (int)scoreFloat;
			const int extend = 1000000;
            // Integer division detects crossing a multiple of a million; for example, 999,900 to
            // 1,000,050 gives 1 > 0. No life is granted once Lives reaches 9.
            if (newScore / extend > Score / extend && Lives < 9)
            {
                Extend = true;
                Lives += 1;
            }
            Score = newScore;
            if (Score > HiScore)
            {
                HiScore = Score;
            }
        }

        private void UpdateDead()
        {
            if (stateTimeout <= 0f)
            {
                // Revives and spends one life while Lives is 0 or more. A count below zero leaves
                // the player Dead.
                if (Lives >= 0)
                {
                    Revive();
                    Lives -= 1;
                }
            }
        }

        private void UpdateMovement(int levelFrame, IInputProvider inputProvider)
        {
            if (MovementEnabled)
            {
                // Left is checked first, so holding both directions moves left. A move at the edge
                // rail is ignored.
                if (inputProvider.Left && currentRail > 0)
                {
                    // A new move starts from the current rail's X value, not from the X drawn
                    // mid-animation.
                    moveXBefore = rails[currentRail];
                    moveXAfter = rails[currentRail - 1];
                    moveFrameBefore = levelFrame;
                    moveFrameAfter = levelFrame + CharacterMovingTime;
                    currentRail--;
                    moved = true;
                    MovedSound = true;
                    animationState = CharacterAnimation.Left;
                }
                else if (inputProvider.Right && currentRail < rails.Count - 1)
                {
                    moveXBefore = rails[currentRail];
                    moveXAfter = rails[currentRail + 1];
                    moveFrameBefore = levelFrame;
                    moveFrameAfter = levelFrame + CharacterMovingTime;
                    currentRail++;
                    moved = true;
                    MovedSound = true;
                    animationState = CharacterAnimation.Right;
                }
            }
            if (animationState != CharacterAnimation.Straight)
            {
                // When the move's frames run out, the position snaps exactly onto the rail and the
                // animation returns to Straight.
                if (levelFrame >= moveFrameAfter)
                {
                    animationState = CharacterAnimation.Straight;
                    Position = new PointF(rails[currentRail] / GameState.unitsPerPixel, Position.Y);
                }
                else
                {
                    // Turns the frame into progress through the move, eases it with moveCurve, and
                    // maps the result between the two rail X values. For frames 100 to 110, frame
                    // 105 gives a progress of 0.5 before easing.
                    float positionX = UtilMath.Lerp(moveFrameBefore, moveFrameAfter, 0f, 1f, levelFrame);
                    float curveX = CurveMath.InterpolateCurve(moveCurve, positionX).Y;
                    float modelPositionX = UtilMath.Lerp(0f, 1f, moveXBefore, moveXAfter, curveX);
                    Position = new PointF(modelPositionX / GameState.unitsPerPixel, Position.Y);
                }
            }
        }

        private void UpdateReviving(int levelFrame, IInputProvider inputProvider)
        {
            // Progress runs from 0 when stateTimeout equals ReviveTime to 1 when it reaches 0, and
            // is eased to move Y from -450 to -255.
            float positionY = UtilMath.Lerp(ReviveTime, 0f, 0f, 1f, stateTimeout);
            float outputY = CurveMath.InterpolateCurve(reviveCurve, positionY).Y;
            float posY = UtilMath.Lerp(0f, 1f, RevivePosition, HomePosition, outputY);
            Position = new PointF(rails[currentRail] / GameState.unitsPerPixel, posY);

            // Called after X is set from the rail, so an ongoing lane change can override X while
            // keeping the revive Y.
            UpdateMovement(levelFrame, inputProvider);

            // On entering Normal, aliveTime restarts so the alive bonus counts from this point.
            if (stateTimeout <= 0f)
            {
                State = PlayerInternalState.Normal;
                aliveTime = 0;
            }
        }

        private void UpdateNormal(int levelFrame, IInputProvider inputProvider, List<Bullet> currentBullets)
        {
            aliveTime += levelTimeDelta;

            UpdateMovement(levelFrame, inputProvider);

            //negative is frontside
            if (invulnerableTimeout <= 0f)
            {
                // Collisions are checked only when not invulnerable. Bullets with Y above the
                // player's Y plus both radii are skipped cheaply, and the rest are compared by
                // squared distance. With Kaede's radius of 6 and a bullet radius of 4, a hit needs
                // a distance of 10 or less.
                float diffX, diffY, sumRadius;
                foreach (var bullet in currentBullets)
                {
                    if (bullet.Position.Y > Position.Y + bullet.Radius + radius)
                        continue;
                    diffX = bullet.Position.X - Position.X;
                    diffY = bullet.Position.Y - Position.Y;
                    sumRadius = bullet.Radius + radius;
                    if ((diffX * diffX) + (diffY * diffY) > sumRadius * sumRadius)
                        continue;
                    Collision = true;
                    ExplosionEnabled = true;
                    ExplosionTime = 0f;
                    ExplosionPosition = Position;
                    Die();
                }
            }

            if (moved)
            {
                moved = false;

                // Beat phase from 0 to 1, counted from the start frame; frame 1500 at 1000 frames
                // per beat from start 0 gives 0.5, from start 500 gives 0.
                var regularRhythm = ((levelFrame - rhythmStart) % rhythmFPB + rhythmFPB) % rhythmFPB / rhythmFPB;

                // The character's curve turns the beat phase into a multiplier on its base score,
                // so scoring depends on when in the beat the move happens.
                float baseScore = 0f;

                switch (characterType)
                {
                    case CharacterType.Kaede:
                        baseScore = CurveMath.InterpolateCurve(scoreCurveKaede, regularRhythm).Y * BaseScoreKaede;
                        break;
                    case CharacterType.Sanae:
                        baseScore = CurveMath.InterpolateCurve(scoreCurveSanae, regularRhythm).Y * BaseScoreSanae;
                        break;
                    case CharacterType.Yuu:
                        baseScore = CurveMath.InterpolateCurve(scoreCurveYuu, regularRhythm).Y * BaseScoreYuu;
                        break;
                }

                float aliveScore = 0f;
                // Alive time adds 15 points per second up to 60 seconds, at most 900. Beyond 60
                // seconds it is a flat 1500.
                if (baseScore > 0) //max bonus if rhythm score not zero
                {
                    if (aliveTime > 60)
                    {
                        aliveScore = 100f * AliveBaseBonus;
                    }
                    else
                    {
                        aliveScore = aliveTime * AliveBaseBonus;
                    }
                }

                int bulletsFront = 0;
                int bulletsBack = 0;
                float diffX, diffY, sumRadius;
                // Counts bullets within ScoreRadius plus the bullet's radius. Bullets with larger
                // Y than the player count as front and the rest as back.
                foreach (var bullet in currentBullets)
                {
                    diffX = bullet.Position.X - Position.X;
                    diffY = bullet.Position.Y - Position.Y;
                    sumRadius = bullet.Radius + ScoreRadius;
                    if ((diffX * diffX) + (diffY * diffY) > sumRadius * sumRadius)
                        continue;

                    if (diffY > 0)
                        bulletsFront++;
                    else
                        bulletsBack++;
                }

                float bulletCount = 0f;
                // Nothing is scored unless at least one front bullet is near. Back bullets count
                // for 0.6 each.
                if (bulletsFront > 0)//max bonus if front bullet exists
                {
                    bulletCount = bulletsFront * FrontBulletMultiplier + bulletsBack * BackBulletMultiplier;
                }

                // For example, Kaede with a base score of 14 and 10 seconds alive (150) gets (14 +
                // 150) × 2.6 = 426.4 for 2 front and 1 back bullet. That adds 426 to the target,
                // which UpdateScore then climbs toward.
                var inc = (baseScore + aliveScore) * bulletCount;
                targetScore += (int)inc;
            }
        }
    }
}
