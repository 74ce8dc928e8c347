/*
 * Simulates one race car each frame as an XNA game component. The car is driven either by a
 * player's controller or by steering logic that chases the track direction. Update integrates
 * speed and heading, finds the car's quad on the track strip, keeps it inside the side barriers
 * and follows the track height. It also counts laps and race position, and drives engine sound,
 * vibration, smoke, skid marks and avatar animations. The body, four wheels and avatar are
 * separate components that position, move, rotate and turn keep in step. resetCar sets the grid
 * place, timers and pre-start revving curve before each race.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix
{
    /// <summary>
    /// Each instance adds its own body, wheel and avatar components to the game's component list.
    /// Update returns early unless the game is in the intro or an unpaused race and carIndex is
    /// below activeCars.
    /// </summary>
    public class Car : Microsoft.Xna.Framework.GameComponent
    {
        /// <summary>
        /// Body model. Its world matrix and its pitch, yaw and roll are the car's pose; the wheel
        /// models and the avatar copy them after each change.
        /// </summary>
        public GameModel carModel;
        public GameModel frontLeftWheel;
        public GameModel frontRightWheel;
        public GameModel backLeftWheel;
        public GameModel backRightWheel;

        /// Half the distance between front and back wheels.
        public const float halfWheelBase = 0.1174743f;

        /// Half the distance between left and right front wheels.
        public const float halfAxleTrackFront = 0.07375f;

        /// Half the distance between left and right back wheels.
        public const float halfAxleTrackBack = 0.081125f;

        /// <summary>
        /// Speed added on each accelerating frame before the boost and wheelspin factors. With
        /// speedBoost 1.75 the amount is also doubled, giving 0.00125 × 1.75 × 2 = 0.004375.
        /// </summary>
        private const float acceleration = 0.00125f;
        /// <summary>
        /// Multiplier applied to speed every frame, adjusted by carModel.pitch / 50. A pitch of 0.1
        /// gives 0.997 and a pitch of -0.1 gives 0.993.
        /// </summary>
        private const float deceleration = 0.995f;
        /// <summary>
        /// Subtracted from speed on each braking frame, but only while the car is not drifting.
        /// </summary>
        private const float brakingDeceleration = 0.002f;
        /// <summary>
        /// Floor for speed while braking. Below zero the car is reversing, and it is held at no
        /// more than 0.02 backwards per frame.
        /// </summary>
        private const float terminalReverseVelocity = -0.02f;

        /// <summary>
        /// Top speed per frame indexed by Race.CC, so the three classes run at 0.077, 0.101 and
        /// 0.125. Index 2 is also the reference for engine pitch, vibration strength and the slow
        /// driving of cars whose playerIndex is -99.
        /// </summary>
        public static readonly float[] terminalVelocity = {0.077f, 0.101f, 0.125f};

        /// Limit for turning amount because of physics
        public const float maximumTurningAmount = 0.0185f;

        /// How many units above the track the car[y] should be during normal driving, without power ups etc. (add correct value to "height")
        private const float carYOffset = 0.03f;

        /// How much to offset y when adding skid vertices, so they appear above the track, but underneath the car
        private const float skidY = 0.04f;

        /// What the maximum distance the car can fall every frame when approaching a segment of track that
        /// is shaped differently, to achieve a smooth transition
        private const float maxFrameFallHeight = 0.00375f;

        /// <summary>
        /// Read as [activeCars - 1][racePosition - 1] once the race ends. A value of 1 plays the
        /// celebrate and wave cycle, 2 plays disgruntled then slightly unhappy, and 3 plays
        /// annoyed. With four cars, first place gets 1, second and third get 2, and fourth gets 3.
        /// </summary>
        private static readonly int[][] avatarRaceReaction = new int[8][]
        {
            new[] {1}, //1 car
            new[] {1, 3}, //2 cars
            new[] {1, 2, 3}, //3 cars
            new[] {1, 2, 2, 3}, //4 cars
            new int[0], //5 cars
            new int[0], //6 cars
            new int[0], //7 cars
            new[] {1, 1, 1, 2, 2, 3, 3, 3} //8 cars
        };

        /// <summary>
        /// Shared count of cars in the current race. Update skips any car whose carIndex is not
        /// below it, and the computer rocket and lightning checks only scan Game1.cars up to it.
        /// </summary>
        public static int activeCars;

        /// <summary>
        /// Distance moved along the car's local Z axis each frame through move(0, 0, speed). It is
        /// negative while reversing.
        /// </summary>
        public float speed;
        /// <summary>
        /// Track surface height under the last point passed to
        /// setHeightAndDistanceFromCentreAndTrackAngle, already including carYOffset and the edge
        /// lift. Each wheel probe in Update overwrites it.
        /// </summary>
        public float height;
        /// <summary>
        /// Sideways distance from the centre line of the current quad, never negative.
        /// onRightSideOfTrack gives the side.
        /// </summary>
        public float distanceFromCentre;
        /// <summary>
        /// A value of 0 or more selects a controller slot for human input, and -1 means computer
        /// driving. The value -99 is set when the car finishes; it takes the car off input and off
        /// the computer power-up logic, so it only creeps along.
        /// </summary>
        public int playerIndex;
        public int carIndex;

        /// <summary>
        /// Per-frame yaw change passed to turn. Steering adds to it and it decays by 5% each frame.
        /// Outside a drift it is clamped to ±maximumTurningAmount.
        /// </summary>
        public float turningAmount;
        /// <summary>
        /// Direction of the current quad, with π added in reverse mode. It is used for wall
        /// glances, pushing the car out of barriers and the wrong-way test.
        /// </summary>
        private float trackAngleActual;
        /// <summary>
        /// Smoothed direction of the current quad that computer steering aims at. Nearby mines and
        /// question marks nudge it within the same frame.
        /// </summary>
        private float trackAngleInterpolated;

        public bool onRightSideOfTrack;

        /// <summary>
        /// Fraction from 0 at the quad's start edge to 1 at its end edge. It is used to interpolate
        /// height, barrier offset and the race position code.
        /// </summary>
        public float percentageThroughQuad;
        /// <summary>
        /// Offset into TrackConstants.trackCollision of the quad holding the last probed point.
        /// Neighbouring quads are 7 entries apart, and the value is -1 after a failed search.
        /// </summary>
        public int trackCollisionIndex;

        /// <summary>
        /// Visual yaw offset left after a wall glance. Update adds it to the model at the end of
        /// each frame and strips it at the start of the next. Shrinking it by 7.5% per frame lets
        /// the body ease into the new heading instead of snapping.
        /// </summary>
        public float yawTransition;

        /// <summary>
        /// Consecutive frames in which a computer car has turned harder than 75% of
        /// maximumTurningAmount at speed. After 15 such frames the car starts drifting.
        /// </summary>
        private int framesAtMaximumTurning;

        /// 0 = Not drifting, 1 = Drifting Clockwise, -1 = Drifting Counter Clockwise
        private int currentDrift;

        /// <summary>
        /// Drift weight on the same scale as presetDrift, eased 10% per frame toward its target.
        /// Divided by 100 it is the body's visual yaw offset. Its absolute value divided by 5000
        /// raises top speed, and skid marks appear once it reaches 12.
        /// </summary>
        public float driftAmount;

        /// How many frames the drift has been in existence
        private int driftFrames;


        /// If the car has performed a successful drift, gain a substantial speed boost
        /// Otherwise it is 1 as the other variables in the equations containing this
        /// variable are to be unchanged
        public float speedBoost;

        /// The height above the track the car is if it has been hit with lightning
        public float flyingThroughAirHeight;

        /// The current roll of a car, measured in radians
        public float flyingThroughAirRoll;

        /// How much rolling to add to flyingThroughAirRoll each time it is incremented
        private float flyingThroughAirRollChange;

        /// <summary>
        /// Frames left of the question-mark effect. While it is above zero, a computer car flips
        /// the sign of turningAmount on roughly one frame in five.
        /// </summary>
        public int questionMarkEffect;

        /// <summary>
        /// Height from the previous frame, used to limit how far the car may drop in one frame. The
        /// -9999 set by resetCar means the first frame is never limited.
        /// </summary>
        private float lastHeight;
        /// <summary>
        /// Fall limiter state. 0 means no limited fall is in progress. A positive value is the
        /// extra drop allowed on top of maxFrameFallHeight and grows each frame. -1 means the fall
        /// has landed, and limiting stays off until the height stops falling.
        /// </summary>
        private float extraFrameFallHeight;

        /// <summary>
        /// Pre-start rev level for a computer car, indexed by animationLoopCounter. resetCar fills
        /// it with values from 0 to 1.25.
        /// </summary>
        float[] CPURevving = new float[300];
        /// <summary>
        /// Rev level from 0 to 1.25 while waiting for the start. It sets engine pitch before and
        /// just after the start, and the backward speed of exhaust smoke before it.
        /// </summary>
        float revving;
        /// <summary>
        /// Frame at which revving last rose above 0.9 before the start, or -1 while revving is at
        /// or below 0.9.
        /// </summary>
        public int maxRevsFrame;
        /// <summary>
        /// Frames of start-line wheelspin left. While positive, acceleration is halved and skids
        /// are drawn; releasing the accelerator clears it.
        /// </summary>
        public int startLineWheelspin;

        /// <summary>
        /// Share of the top speed a computer car allows itself. It wanders slowly during a race,
        /// clamped to 0.7 or 0.75 at the bottom and 0.999 at the top.
        /// </summary>
        public float computerCarSpeed;

        /// <summary>
        /// Frames since the car last crossed the line. Update resets it whenever a lap is counted.
        /// </summary>
        public int framesOnThisLap;
        /// <summary>
        /// Frames of forced braking left for a computer-run car that has finished or is in the
        /// first second of game time.
        /// </summary>
        public int brakeFrames;

        /// <summary>
        /// Result of the last frame on which the race position code moved. Frames on which it did
        /// not move leave this unchanged.
        /// </summary>
        private bool lastMovementDrivingWrongWay;
        /// <summary>
        /// Rises by one per frame while the last movement was the wrong way and falls by one
        /// otherwise, staying between 0 and 20.
        /// </summary>
        public int drivingWrongWay;

        /// <summary>
        /// Car translation captured before this frame's movement. Lap timing uses it to interpolate
        /// the moment of crossing the line, and sparks use it to inherit the car's motion.
        /// </summary>
        public float lastX = 0;
        public float lastY = 0;
        public float lastZ = 0;
        /// <summary>
        /// Race time before this frame's ticks were added, used with time to interpolate the
        /// crossing moment.
        /// </summary>
        private long lastTime = 0;

        /// <summary>
        /// Laps started. It is 0 before the first crossing of the line and exceeds Race.totalLaps
        /// once the car has finished. A test drive never increments it.
        /// </summary>
        public int lap;
        /// <summary>
        /// Last of three checkpoints, each 50 collision entries wide, that the car was in. It
        /// starts at 2 so that the first entry into checkpoint 0 counts as a lap.
        /// </summary>
        private int lastCheckpoint;

        /// <summary>
        /// Race time in TimeSpan ticks, where 10,000,000 ticks make one second. After the finish it
        /// is replaced by the sum of lapTimes.
        /// </summary>
        public long time = 0;
        /// <summary>
        /// Per-lap times in ticks. Slot lap - 1 is filled when that lap ends.
        /// </summary>
        public long[] lapTimes = new long[50];

        /// <summary>
        /// One packed pose per frame for the track record ghost, starting at animationLoopCounter
        /// 325. A value of -1 marks frames never recorded.
        /// </summary>
        public long[] ghostCar = new long[18010];

        /// <summary>
        /// Sort key in which a larger value means further ahead in the race; Update rebuilds it
        /// every frame.
        /// </summary>
        public long racePositionCode;
        public int racePosition;
        public int previousRacePosition;
        /// <summary>
        /// Step counter from 0 to 30 for the race position change animation. previousRacePosition
        /// catches up with racePosition at step 10.
        /// </summary>
        public int racePositionTransition;

        public Avatar avatar;
        /// <summary>
        /// Frames since any brake, accelerator or steering input. After 300 such frames the avatar
        /// may yawn.
        /// </summary>
        int framesSinceLastButtonPress;
        bool avatarYawned;
        bool avatarStretchedArm;
        /// <summary>
        /// Climbs every racing frame. resetCar starts it at 9999, and the stretch-arm animation
        /// needs it above 600.
        /// </summary>
        public int framesInThisRacePosition;
        public int framesInPreviousRacePosition;
        /// <summary>
        /// Text shown in the race while inRaceMessageCounter is low. resetCar sets the gamer tag
        /// with counter 0 for human cars, and an empty string with counter 999 for computer cars.
        /// </summary>
        public string inRaceMessage;
        public int inRaceMessageCounter;

        public SoundEffectInstance carEngineSound;
        public SoundEffectInstance carSkidSound;

        /// <summary>
        /// Zero while racing. After the finish it counts frames and paces the end-of-race avatar
        /// animations.
        /// </summary>
        public int endOfRaceCounter;

        //1: Star Made of Energy, 2: Large Pod, 3: Question Mark, 4: Rocket, 5: Lightning (Used to Attack Other Cars), 6: Shield
        public int powerUp;
        public int oldPowerUp;
        /// <summary>
        /// Increments each frame unless it is exactly 20 while a power-up is held. A count that
        /// reaches 20 with a power-up in hand therefore holds there until the power-up is used.
        /// </summary>
        public int powerUpFade;

        /// <summary>
        /// Frame counter that scripts the test drive. Specific values show instructions, some wait
        /// for a player action, and all others advance by one per frame.
        /// </summary>
        public int testDriveProgress;

        /// <summary>
        /// Scratch values written and read inside setHeightAndDistanceFromCentreAndTrackAngle
        /// during a single call.
        /// </summary>
        private Vector2 trackStraightLineVector;
        private Vector2 centrePoint1;
        private Vector2 centrePoint2;
        private Vector2 collisionBehind;
        private Vector2 collisionInFront;
        private Vector2 carPositionVector2;


        /// <summary>
        /// Creates the body from Game1.car.model, plus four wheel models and an avatar, and
        /// registers all of them with the game. index becomes carIndex, which selects this car's
        /// particles, skid slots and checks against activeCars.
        /// </summary>
        public Car(Microsoft.Xna.Framework.Game game, int index)
            : base(game)
        {
            carModel = new GameModel(game, Game1.car.model);
            carModel.active = false;
            game.Components.Add(carModel);

            frontLeftWheel = new GameModel(game, null, true, true);
            frontRightWheel = new GameModel(game, null, true, true);
            backLeftWheel = new GameModel(game, null, true, true);
            backRightWheel = new GameModel(game, null, true, true);


            // The wheels need to be translated forward or backward to their
            // local origins. Doing this here removes the need to do the same
            // in the numerous places where we draw our wheels.
            frontLeftWheel.offsetPositionMatrix = Matrix.CreateTranslation(
                halfAxleTrackFront, 0.0f, halfWheelBase);
            frontRightWheel.offsetPositionMatrix = Matrix.CreateTranslation(
                -halfAxleTrackFront, 0.0f, halfWheelBase);
            backLeftWheel.offsetPositionMatrix = Matrix.CreateTranslation(
                halfAxleTrackBack, 0.0f, -halfWheelBase);
            backRightWheel.offsetPositionMatrix = Matrix.CreateTranslation(
                -halfAxleTrackBack, 0.0f, -halfWheelBase);

            // The body and wheels start inactive. Their active flag is left as it is here, so it
            // is changed elsewhere.
            frontLeftWheel.active = false;
            frontRightWheel.active = false;
            backLeftWheel.active = false;
            backRightWheel.active = false;

            game.Components.Add(frontLeftWheel);
            game.Components.Add(frontRightWheel);
            game.Components.Add(backLeftWheel);
            game.Components.Add(backRightWheel);

            this.carIndex = index;

            // DrawOrder -2 sorts the avatar before components with a higher draw order.
            avatar = new Avatar(game, -1, this);
            game.Components.Add(avatar);
            avatar.DrawOrder = -2;

            // Both sounds loop. resetCar starts them at volume 0, and Update sets their volume to
            // 0 when the game loses focus or a message is showing.
            carEngineSound = Audio.getSoundEffectInstance(Game1.engineSound);
            carEngineSound.IsLooped = true;
            carSkidSound = Audio.getSoundEffectInstance(Game1.skidSound);
            carSkidSound.IsLooped = true;
        }

        /// <summary>
        /// Puts the car back on the grid with zeroed lap, time, drift, boost and power-up state. It
        /// also rebuilds the computer revving curve, restarts the sounds and stores this car's
        /// share of top speed. Position and rotation go through position and rotate so the wheels
        /// follow.
        /// </summary>
        public void resetCar(int gridPosition, float computerCarSpeed)
        {
            lap = 0;
            // Starting at checkpoint 2 means the first entry into checkpoint 0 moves lap from 0 to
            // 1 without recording a lap time.
            lastCheckpoint = 2;
            time = 0;
            for (int c = 0; c < lapTimes.Length; c++)
            {
                lapTimes[c] = 0;
            }
            racePositionTransition = 0;
            racePosition = gridPosition;
            previousRacePosition = racePosition;
            lastTime = 0;

            yawTransition = 0;

            trackCollisionIndex = 0;
            currentDrift = 0;
            driftAmount = 0;
            driftFrames = 0;
            speedBoost = 1;

            speed = 0;

            endOfRaceCounter = 0;

            powerUp = 0;
            powerUpFade = 40;
            turningAmount = 0;

            // Even grid places sit at X -0.3 and odd ones at 0.3, mirrored in reverse mode. For
            // example, grid place 3 gives X 0.3 and Z 5.2 in forward mode, and X -0.3 and Z 2.8 in
            // reverse mode.
            lastX = ((gridPosition % 2) == 0 ? -0.3f : 0.3f) * Race.reverseMode;
            lastY = 0;
            lastZ = (Race.reverseMode == 1) ? (8.2f - gridPosition) : (gridPosition - 0.2f);

            flyingThroughAirHeight = 0;
            flyingThroughAirRoll = 0;
            flyingThroughAirRollChange = 0;

            avatarYawned = false;
            avatarStretchedArm = false;
            framesSinceLastButtonPress = 0;

            framesInThisRacePosition = 9999;
            framesInPreviousRacePosition = 9999;

            questionMarkEffect = 0;

            // A large negative start makes lastHeight - height negative on the first frame, so the
            // fall limiter does not engage.
            lastHeight = -9999;
            extraFrameFallHeight = 0;

            revving = 0;
            maxRevsFrame = -1;
            startLineWheelspin = 0;

            framesOnThisLap = 0;
            brakeFrames = 0;

            drivingWrongWay = 0;
            lastMovementDrivingWrongWay = false;

            testDriveProgress = 0;

            // Clears the ghost buffer so frames this race does not reach stay at -1.
            for (int c = 0; c < ghostCar.Length; c++)
            {
                ghostCar[c] = -1;
            }

            // Forward mode faces yaw 0 and reverse mode faces π.
            position(lastX, lastY, lastZ);
            rotate(0, (Race.reverseMode == 1) ? 0 : MathHelper.Pi, 0);

            // Human cars show their gamer tag from counter 0. Computer cars get an empty message
            // with a counter already at 999.
            if (Game1.gameState == GameState.Race)
            {
                if (playerIndex >= 0)
                {
                    inRaceMessage = Input.getGamerTag(playerIndex);
                    inRaceMessageCounter = 0;
                }
                else
                {
                    inRaceMessage = "";
                    inRaceMessageCounter = 999;
                }
            }

            // Copies the pose to the avatar so it sits in the car before the first update.
            avatar.avatarWorldTranslation = carModel.world.Translation;
            avatar.pitch = carModel.pitch;
            avatar.yaw = carModel.yaw;
            avatar.roll = carModel.roll;

            // Next's upper bound is exclusive, so maxRevs is a frame from 230 to 289. It is where
            // a computer car's revs ramp up to full before the start.
            int maxRevs = Game1.random.Next(230, 290);
            for (int c = 0; c < CPURevving.Length; c++)
            {
                CPURevving[c] = 0;
            }
            for (int peakCount = Game1.random.Next(15, 20), c2 = 0; c2 < peakCount; c2++)
            {
                // The peak height is between 0.625 and 1.25. For example 1.0 rises over 10 frames
                // before peakFrame and falls over 20 after.
                float peakHeight = (float)(Game1.random.NextDouble() * (1 - 0.375f)) + 1 - 0.375f;
                // peakFrame is at least 50 and the falls end before maxRevs, so each peak fits inside the
                // 300-entry array.
                int peakFrame = Game1.random.Next(50, maxRevs - 20);
                // Rise of one peak: over the peakHeight × 10 frames before peakFrame, each entry
                // gains peakHeight minus 0.1 per frame of distance from the peak. Overlapping
                // peaks add together.
                for (int c = peakFrame - (int)(peakHeight * 10); c < peakFrame; c++)
                {
                    CPURevving[c] += peakHeight - (peakFrame - c) / 10f;
                }
                // Fall of one peak: over peakHeight × 20 frames from peakFrame, each entry gains
                // peakHeight minus 0.05 per frame after the peak.
                for (int c = peakFrame; c < peakFrame + (int)(peakHeight * 20); c++)
                {
                    CPURevving[c] += peakHeight - (c - peakFrame) / 20f;
                }
            }
            // Overwrites the last 12 frames before maxRevs with a steady ramp. With maxRevs 250,
            // frames 238 to 249 become 0.0, 0.1 … 1.1, replacing any peaks there.
            for (int c = maxRevs - 12; c < maxRevs; c++)
            {
                CPURevving[c] = (c - (maxRevs - 12)) * 0.1f;
            }
            // From maxRevs to the end of the array the computer car holds full revs of 1.25.
            for (int c = maxRevs; c < CPURevving.Length; c++)
            {
                CPURevving[c] = 1.25f;
            }
            // Overlapping peaks can sum above 1.25, so every entry is clamped into 0 to 1.25.
            for (int c = 0; c < CPURevving.Length; c++)
            {
                CPURevving[c] = MathHelper.Clamp(CPURevving[c], 0, 1.25f);
            }

            // Playing at zero volume keeps both loops running. Update only ever writes volume 0
            // itself.
            carEngineSound.Volume = 0;
            carEngineSound.Play();
            carSkidSound.Volume = 0;
            carSkidSound.Play();

            this.computerCarSpeed = computerCarSpeed;
        }

        /// <summary>
        /// Runs one frame for this car: test drive script, timers, position animation and ghost
        /// recording, then input or computer steering, speed integration and movement. After that
        /// it counts laps, makes five track probes for barrier, height, race position and tilt, and
        /// finally handles sound, particles and avatar animation. The order matters because probes
        /// read the pose just moved to, and the drift and transition yaw offsets are stripped
        /// before the physics and restored after.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // With the window inactive or a message showing, both sounds are silenced and nothing
            // else runs.
            if (!Program.game.IsActive || Game1.message.counter != 0)
            {
                carEngineSound.Volume = 0;
                carSkidSound.Volume = 0;
                return;
            }

            // carIndex 99 is excluded outright. Cars also stop updating after intro frame 1050, in
            // any state other than intro or race, beyond activeCars, or when Game1.paused is
            // non-negative during a race.
            if (carIndex == 99 || (Game1.gameState == GameState.Intro && Game1.animationLoopCounter > 1050) || (Game1.gameState != GameState.Intro && Game1.gameState != GameState.Race) || carIndex >= activeCars || (Game1.gameState == GameState.Race && Game1.paused >= 0))
            {
                return;
            }

            // Each computer car adjusts its speed share once per 100 frames, at counter values
            // ending in carIndex × 10; car 3 adjusts at 30, 130 and so on. A Grand Prix allows
            // steps of ±0.00125 within 0.75 to 0.999, other tournaments ±0.005 within 0.7 to
            // 0.999. A share of 1 or more is never adjusted.
            if (Race.raceStarted && playerIndex == -1 && Game1.animationLoopCounter % 100 == carIndex * 10 && computerCarSpeed < 1)
            {
                if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    computerCarSpeed += (float)(Game1.random.NextDouble() * 0.0025 - 0.00125);
                    computerCarSpeed = MathHelper.Clamp(computerCarSpeed, 0.75f, 0.999f);
                }
                else
                {
                    computerCarSpeed += (float)(Game1.random.NextDouble() * 0.01 - 0.005);
                    computerCarSpeed = MathHelper.Clamp(computerCarSpeed, 0.7f, 0.999f);
                }
            }

            if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
            {
                // X rewinds progress to the first message value of the current section. For
                // example, any value from 606 to 1056 returns to 606 and shows the drifting
                // instructions again.
                if (Input.stateX(true))
                {
                    if (testDriveProgress < 305)
                    {
                        testDriveProgress = 2;
                    }
                    else if (testDriveProgress < 606)
                    {
                        testDriveProgress = 305;
                    }
                    else if (testDriveProgress < 1057)
                    {
                        testDriveProgress = 606;
                    }
                    else if (testDriveProgress < 1300)
                    {
                        testDriveProgress = 1057;
                    }
                    else if (testDriveProgress < 1601)
                    {
                        testDriveProgress = 1301;
                    }
                    else if (testDriveProgress < 1902)
                    {
                        testDriveProgress = 1601;
                    }
                }

                // Each message value shows its dialog, steps on by one and returns, so the car
                // does nothing else on that frame.
                if (testDriveProgress == 0)
                {
                    Game1.message.setMessage("Test Drive", "Welcome to the Avatar Grand Prix Test Drive!", "Here we'll be going through everything you need to know about how to drive", "the cars in Avatar Grand Prix. Don't worry - they're easy to get used to!", "OK", "", 0, false, false);
                    Game1.animationLoopCounter = 320;
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1)
                {
                    Game1.message.setMessage("If You Get Bored...", "You can quit the test drive at any time by pressing Start (to pause),", "then selecting the Return to Main Menu option.", "Press the X button at any time to repeat the last Test Drive instruction.", "OK", "", 0, false, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 2)
                {
                    Game1.message.setMessage("Making It Move", Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.AccelerateWithButtons ? "You can make the car accelerate by holding the A button." : "You can make the car accelerate by holding the right trigger button.", "You turn the car left and right using the left stick, right stick or DPad.", "Press A to give it a try!", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 305)
                {
                    Game1.message.setMessage("Making It Stop", Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.BrakeWithButtons ? "You can make the car brake by holding the B button." : "You can make the car brake by holding the left trigger button.", "Make sure you release the accelerator first!", "Holding the left trigger after the car has stopped makes it reverse.", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 606)
                {
                    Game1.message.setMessage("Drifting", "You can also drift round corners, allowing for tighter turns at faster speeds.", "To drift, turn fully left or right while accelerating, then press and hold the", "brake. Release the brake to get a speed boost if your drift was long enough.", "OK", "", 0, false, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 607)
                {
                    Game1.message.setMessage("Drifting", "You have to be going fairly quickly for a drift to work,", "so get some speed up first.", "Press A to try drifting.", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1057)
                {
                    Game1.message.setMessage("Power Ups", "A number of power ups are available throughout the game - they can be", "picked up in coloured boxes that are scattered around the track.", "", "OK", "", 0, false, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1058)
                {
                    Game1.message.setMessage("Power Ups", "One of the power ups is a rocket that can be fired at other cars in front.", "If you don't hit a car, the rocket will just explode when it hits the", "edge of the track.", "OK", "", 0, false, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1059)
                {
                    Game1.message.setMessage("Power Ups", Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.AccelerateWithButtons ? "We've given you a rocket - use the right trigger button when racing to fire it!" : "We've given you a rocket - use the A button when racing to fire it!", "There are no other cars to fire it at in this race, so it will eventually", "hit a wall and explode.", "OK", "", 0, true, false);
                    // The rocket is given only if the car holds no power-up. powerUpFade 1 lets
                    // the fade counter climb to 20 and hold there.
                    if (powerUp == 0)
                    {
                        powerUp = 4;
                        oldPowerUp = 4;
                        powerUpFade = 1;
                        Race.particlesAboveCars[0] = Game1.particleEngine.addParticle(Particle.ParticleType.Rocket, Vector3.Zero, Vector3.Zero, 0);
                    }
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1180)
                {
                    Game1.message.setMessage("Power Ups", "There are a total of six different power ups - we'll leave you to discover", "what they are!", "", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1300)
                {
                    Game1.message.setMessage("Nearly There...", "Now you've got your basic driving skills, you're almost ready to race.", "There are just a couple more useful features you might like to know about...", "", "OK", "", 0, false, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1301)
                {
                    Game1.message.setMessage("Rear View Mirror", Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.BrakeWithButtons ? "To look behind you in a race, hold down the left trigger button." : "To look behind you in a race, hold down the B button.", "Try it now!", "", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1601)
                {
                    Game1.message.setMessage("Camera Position", "You can alter the position of the camera using the left shoulder button.", "There are three different camera angles at varying distances from the car.", "See which one you prefer - your camera position will be saved between races.", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 1902)
                {
                    Game1.message.setMessage("That's It!", "That's just about everything you need to know! Told you it was easy!", "Feel free to drive around for a bit longer to get used to the car, and when", "you're done press Start to return to the main menu and begin racing for real.", "OK", "", 0, true, false);
                    testDriveProgress++;
                    return;
                }
                else if (testDriveProgress == 304 || testDriveProgress == 605 || testDriveProgress == 1056 || testDriveProgress == 1179 || testDriveProgress == 1299 || testDriveProgress == 1600 || testDriveProgress == 1901)
                {
                    // These values end a section and wait for Y before the script continues.
                    if (Input.stateY(true))
                    {
                        testDriveProgress++;
                    }
                }
                else
                {
                    // 3, 4, 306, 608, 1060, 1302 and 1602 wait for a driving action checked later
                    // in Update. Any other value simply counts frames until the next message
                    // value.
                    if (testDriveProgress != 3 && testDriveProgress != 4 && testDriveProgress != 306 && testDriveProgress != 608 && testDriveProgress != 1060 && testDriveProgress != 1302 && testDriveProgress != 1602)
                    {
                        testDriveProgress++;
                    }
                }
            }

            framesOnThisLap++;

            // The first second of total game time skips wheel animation, wheel probes, engine
            // pitch, tilt, skids and avatar updates, and it turns off computer power-up use.
            bool inFirstSecond = (gameTime.TotalGameTime.TotalSeconds <= 1);

            // Removes last frame's visual offsets: the body was shown turned by -driftAmount/100 +
            // yawTransition. Stripping them means speed and steering act on the true heading.
            turn(0, driftAmount / 100 - yawTransition, 0);

            // Time and position counters only advance until the car finishes; after that
            // endOfRaceCounter counts instead.
            if (lap <= Race.totalLaps && endOfRaceCounter == 0)
            {
                lastTime = time;
                if (Race.raceStarted)
                {
                    time += gameTime.ElapsedGameTime.Ticks;
                }

                framesInThisRacePosition++;
                framesInPreviousRacePosition++;
            }
            else
            {
                endOfRaceCounter++;
                // The first car to finish outside a qualifying lap sets the winning time. The
                // late-finisher rule later compares other cars against it.
                if (Race.winningRaceTime < 0 && !Race.qualifyingLap)
                {
                    Race.winningRaceTime = time;
                }
            }

            inRaceMessageCounter++;

            if (questionMarkEffect > 0)
            {
                questionMarkEffect--;
            }

            if (startLineWheelspin > 0)
            {
                startLineWheelspin--;
            }

            if (powerUpFade != 20 || powerUp == 0)
            {
                powerUpFade++;
            }

            // A position change starts the animation at 1, and previousRacePosition catches up at
            // step 10. If the car regains its old position before step 10, step t jumps to 20 - t;
            // for example, 4 becomes 16, so the animation plays out from there and ends at 30.
            if (racePosition != previousRacePosition && racePositionTransition == 0)
            {
                racePositionTransition = 1;
            }
            else if (racePositionTransition == 10)
            {
                previousRacePosition = racePosition;
                racePositionTransition++;
            }
            else if (racePositionTransition == 30)
            {
                racePositionTransition = 0;
            }
            else if (racePositionTransition > 0)
            {
                racePositionTransition++;
            }

            if (racePositionTransition > 0 && racePositionTransition < 10 && racePosition == previousRacePosition)
            {
                racePositionTransition = 20 - racePositionTransition;
            }

            // Captured after the offsets were stripped and before this frame's movement, so lap
            // timing can interpolate between here and the new position.
            lastX = carModel.world.Translation.X;
            lastY = carModel.world.Translation.Y;
            lastZ = carModel.world.Translation.Z;

            // Records only during a track record attempt, from frame 325 until 60 frames after the
            // finish, and never past the end of ghostCar.
            if (Race.trackRecordAttempt && Game1.animationLoopCounter >= 325 && endOfRaceCounter < 60 && Game1.animationLoopCounter - 325 < ghostCar.Length)
            {
                // Packs the pose into one long, with each field scaled to an integer range and
                // multiplied into its own power-of-two slot. Pitch and roll map -π/2..π/2 to
                // 0..128 and displayed yaw maps to 0..255. X and Z map -60..60 to 0..16384, and Y
                // maps -20..20 to 0..4096.
                ghostCar[Game1.animationLoopCounter - 325] = ((long)((carModel.pitch + MathHelper.PiOver2) * 128 / MathHelper.Pi)) +
                                                            ((long)((MathHelper.WrapAngle(carModel.yaw - driftAmount / 100) + MathHelper.Pi) * 255 / MathHelper.TwoPi) * 128) +
                                                            ((long)((carModel.roll + MathHelper.PiOver2) * 128 / MathHelper.Pi) * 32768) +
                                                            ((long)((lastX + 60) * 16384 / 120) * 4194304) +
                                                            ((long)((lastY + 20) * 4096 / 40) * 68719476736) +
                                                            ((long)((lastZ + 60) * 16384 / 120) * 281474976710656);
            }

            // The left shoulder cycles the saved camera angle through 0, 1 and 2. At progress 1602
            // this also completes the camera step of the test drive.
            if (Game1.gameState == GameState.Race && playerIndex >= 0 && Game1.animationLoopCounter > 200 && Input.stateLeftShoulder(true, playerIndex))
            {
                Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.cameraAngle = (Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.cameraAngle + 1) % 3;
                if (Tournament.tournamentType == Tournament.TournamentType.TestDrive && testDriveProgress == 1602)
                {
                    testDriveProgress++;
                }
            }

            // Declared here because the wall handling further down reads it; for computer cars it
            // stays 0.
            float desiredTurningAmount = 0;

            // Before the start, cars only rev: humans follow the right trigger and computer cars
            // read their prepared curve.
            if (Race.raceStarted == false && Game1.gameState == GameState.Race)
            {
                if (playerIndex >= 0)
                {
                    // Revs move toward the trigger target, up to 20 steps of 0.005 (0.1 per frame)
                    // upward. The falling loop continues from the rising loop's step count and
                    // only runs below 10 steps, so revs drop by at most 0.05 per frame. From 0
                    // with a full trigger, reaching 1.25 takes about 13 frames.
                    float targetRevs = Input.amountRightTriggerPlayer(playerIndex) * 1.25f;
                    int revStep = 0;
                    for (; revStep < 20 && revving < targetRevs; revStep++)
                    {
                        revving += 0.005f;
                    }
                    for (; revStep < 10 && revving > targetRevs; revStep++)
                    {
                        revving -= 0.005f;
                    }
                    revving = MathHelper.Clamp(revving, 0, 1.25f);
                }
                else
                {
                    // The frame index is capped at 299, so a long countdown holds the curve's last
                    // value.
                    revving = CPURevving[Math.Min((int)Game1.animationLoopCounter, CPURevving.Length - 1)];
                }
                // Keeps the first frame of the current spell above 0.9, clearing it whenever revs
                // fall back.
                if (maxRevsFrame == -1 && revving > 0.9)
                {
                    maxRevsFrame = (int)Game1.animationLoopCounter;
                }
                else if (revving <= 0.9)
                {
                    maxRevsFrame = -1;
                }
            }
            else if (Race.raceStarted == true && flyingThroughAirHeight <= 0)
            {
                // Driving logic runs only after the start and only while the car is on the ground;
                // a car flying through the air keeps its speed and heading.
                float brake, accelerate;
                bool accelerating, braking;
                if (playerIndex >= 0)
                {
                    if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                    {
                        Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.totalFrames++;
                    }

                    // The signed-in gamer's profile decides between buttons and triggers for brake
                    // and accelerator. Without a signed-in gamer the triggers are used.
                    if (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.BrakeWithButtons)
                    {
                        brake = Input.stateB(false, playerIndex) ? 1 : 0;
                    }
                    else
                    {
                        brake = Input.amountLeftTriggerPlayer(playerIndex);
                    }
                    if (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.AccelerateWithButtons)
                    {
                        accelerate = Input.stateA(false, playerIndex) ? 1 : 0;
                    }
                    else
                    {
                        accelerate = Input.amountRightTriggerPlayer(playerIndex);
                    }
                    // Steering comes from the left stick, or the right stick if the left reads
                    // zero, or else the D-pad as full lock.
                    desiredTurningAmount = Input.amountLeftThumbstickXPlayer(playerIndex);
                    if (desiredTurningAmount == 0)
                    {
                        desiredTurningAmount = Input.amountRightThumbstickXPlayer(playerIndex);
                    }
                    if (desiredTurningAmount == 0)
                    {
                        if (Input.stateDPadLeft(false, playerIndex))
                        {
                            desiredTurningAmount = -1;
                        }
                        else if (Input.stateDPadRight(false, playerIndex))
                        {
                            desiredTurningAmount = 1;
                        }
                    }
                    // Mirror mode flips the steering sign.
                    desiredTurningAmount *= (Race.mirrorMode ? -1 : 1);

                    // Analogue triggers count as pressed above half travel.
                    accelerating = (accelerate > 0.5f);
                    braking = (brake > 0.5f);

                    // Completes the waiting test drive steps: accelerating at 3, steering past
                    // 0.25 at 4, and braking without accelerating at 306.
                    if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
                    {
                        if ((testDriveProgress == 3 && accelerating) || (testDriveProgress == 4 && Math.Abs(desiredTurningAmount) > 0.25f) || (testDriveProgress == 306 && accelerating == false && braking))
                        {
                            testDriveProgress++;
                        }
                    }

                    if (accelerating == false)
                    {
                        startLineWheelspin = 0;
                    }
                    else if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                    {
                        Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.accelerateFrames++;
                    }
                    if (brake > 0 || accelerate > 0 || desiredTurningAmount != 0)
                    {
                        framesSinceLastButtonPress = 0;
                    }
                    else
                    {
                        framesSinceLastButtonPress++;
                    }

                    // A drift starts when brake and accelerator are both at least half pressed,
                    // speed is at least half the class top speed and steering is at least half
                    // lock. The drift takes the steering's sign.
                    if (brake >= 0.5f && accelerate >= 0.5f && speed >= terminalVelocity[Race.CC] / 2 && Math.Abs(desiredTurningAmount) >= 0.5f && currentDrift == 0)
                    {
                        currentDrift = Math.Sign(desiredTurningAmount);
                        if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                        {
                            Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.drifts++;
                        }
                    }
                    else if (currentDrift != 0)
                    {
                        // Once started, a drift lasts while the brake stays half pressed and speed
                        // stays at or above half the top speed; steering no longer matters.
                        if (brake < 0.5 || speed < terminalVelocity[Race.CC] / 2)
                        {
                            currentDrift = 0;
                        }
                    }

                    if (Tournament.tournamentType == Tournament.TournamentType.TestDrive && testDriveProgress == 608 && currentDrift != 0)
                    {
                        testDriveProgress++;
                    }

                    float presetDrift;

                    //Controls the weight (movement towards the left (-) or right (+)) of the car's drift (if there should be one)
                    if (currentDrift == 1)
                    {
                        // Steering shifts the drift weight within its direction. For a clockwise
                        // drift, full right gives (1 + 1.5) × 24 = 60, centre gives 36, and full
                        // left gives 12.
                        presetDrift = (desiredTurningAmount + 1.5f) * 24;
                    }
                    else if (currentDrift == -1)
                    {
                        presetDrift = (desiredTurningAmount - 1.5f) * 24;
                    }
                    else
                    {
                        presetDrift = 0;
                        // Outside a drift, steering nudges turningAmount directly; full lock adds
                        // about 0.00154 per frame before the 5% decay.
                        turningAmount -= desiredTurningAmount / 650;
                    }

                    // Eases driftAmount 10% of the way toward presetDrift each frame, so it
                    // reaches 0 gradually after a drift ends.
                    driftAmount = driftAmount * 0.9f + presetDrift * 0.1f;

                    if (currentDrift != 0)
                    {
                        // While drifting, turning follows the drift weight and the clamp at the
                        // end of the input section is skipped. driftAmount 60 gives -0.02775,
                        // beyond the normal ±0.0185 limit.
                        turningAmount = -driftAmount * 0.0004625f;
                        Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.driftFrames++;
                    }

                    // The fire button swaps with the accelerator choice: profiles that accelerate
                    // with A fire on the right trigger, and the rest fire on A.
                    if (powerUp > 0 && ((Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[playerIndex])].GameDefaults.AccelerateWithButtons) ? Input.stateRightTrigger(true, playerIndex) : Input.stateA(true, playerIndex)))
                    {
                        if (powerUp == 1)
                        {
                            speedBoost = 1.75f;
                        }
                        else if (powerUp == 2)
                        {
                            Race.addMine(carIndex);
                        }
                        else if (powerUp == 3)
                        {
                            Race.addQuestionMark(carIndex);
                        }
                        else if (powerUp == 4)
                        {
                            Race.addRocket(carIndex);
                        }
                        else if (powerUp == 5)
                        {
                            Race.createLightning(carIndex);
                        }
                        else if (powerUp == 6)
                        {
                            Race.activateShield(carIndex);
                        }
                        if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                        {
                            Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.powerUpsUsed++;
                            Game1.mainStorage.gameSaveData.powerUpsUsedHuman++;
                        }
                        powerUp = 0;
                        if (Tournament.tournamentType == Tournament.TournamentType.TestDrive && testDriveProgress == 1060)
                        {
                            testDriveProgress++;
                        }
                    }
                }
                else
                {
                    // Computer steering aims at the track direction from a point 0.25 ahead of the
                    // car and accelerates unless told otherwise below.
                    accelerating = true;
                    //Variables relating to the car at the front of the vehicle
                    Vector3 carPosition = carModel.getRelativePosition(0, 0, 0.25f);
                    int oldTrackCollisionIndex = trackCollisionIndex;
                    getTrackCollisionIndex(carPosition);
                    // If the point ahead is off the track, the previous quad index is restored,
                    // the car coasts, and the search is repeated from its centre.
                    if (trackCollisionIndex == -1)
                    {
                        trackCollisionIndex = oldTrackCollisionIndex;
                        accelerating = false;
                        carPosition = carModel.world.Translation;
                        getTrackCollisionIndex(carPosition);
                    }
                    setHeightAndDistanceFromCentreAndTrackAngle(carPosition, false);

                    // Only the first mine and the first question mark within 1.25 deflect the
                    // target, each by π/4 × distance/2.5 to the side given by the particle's tag3.
                    // A mine 1 unit away shifts it by about 0.31 rad.
                    if (playerIndex != -99)
                    {
                        for (int c = 0; c < Race.mines.Count; c++)
                        {
                            float minedist = Vector3.Distance(carPosition, Game1.particleEngine.particles[Race.mines[c]].position);
                            if (minedist < 1.25f)
                            {
                                trackAngleInterpolated += MathHelper.Pi / 4 * (minedist / 2.5f) * (Game1.particleEngine.particles[Race.mines[c]].tag3 ? 1 : -1);
                                break;
                            }
                        }
                        for (int c = 0; c < Race.questionMarks.Count; c++)
                        {
                            float minedist = Vector3.Distance(carPosition, Game1.particleEngine.particles[Race.questionMarks[c]].position);
                            if (minedist < 1.25f)
                            {
                                trackAngleInterpolated += MathHelper.Pi / 4 * (minedist / 2.5f) * (Game1.particleEngine.particles[Race.questionMarks[c]].tag3 ? 1 : -1);
                                break;
                            }
                        }
                    }

                    float targetAngle = trackAngleInterpolated;
                    // Beyond 0.2 from the centre the target bends toward the car's side by
                    // distance/8 × π/4. At 0.4 that is about 0.039 rad.
                    if (distanceFromCentre > 0.2)
                    {
                        targetAngle += (distanceFromCentre / 8) * (MathHelper.Pi / 4) * (onRightSideOfTrack ? 1 : -1);
                    }
                    float angleDiff = angleDifference(carModel.yaw, targetAngle);

                    // A heading error above 0.2 rad at more than 60% of top speed makes the car
                    // coast.
                    if (Math.Abs(angleDiff) > 0.2 && speed > terminalVelocity[Race.CC] * 0.6)
                    {
                        accelerating = false;
                    }
                    // Next(5) == 1 is true on about one frame in five, flipping the direction the
                    // car is turning.
                    if (questionMarkEffect > 0)
                    {
                        if (Game1.random.Next(5) == 1)
                        {
                            turningAmount = -turningAmount;
                        }
                    }

                    // Turn correction is the heading error divided by 40, capped at 0.006 per
                    // frame. An error of 0.1 rad adds 0.0025.
                    float turnAmount = Math.Min(0.006f, Math.Abs(angleDiff / 40));

                    if (angleDiff > 0)
                    {
                        turningAmount += turnAmount;
                    }
                    else
                    {
                        turningAmount -= turnAmount;
                    }

                    //Make the CPU cars drift when they have been turning hard for a while.
                    //To do this the cars must also meet a certain speed, otherwise the drifting
                    //stops being consistent and would be endless.
                    if (Math.Abs(turningAmount) > maximumTurningAmount * 0.75 && speed >= terminalVelocity[Race.CC] / 2)
                    {
                        if (framesAtMaximumTurning >= 15)
                        {
                            currentDrift = -Math.Sign(turningAmount);
                            // The drift weight eases toward the value that would produce the
                            // current turning in the human drift formula. turningAmount 0.015
                            // gives a target of about -32.4 with currentDrift -1.
                            driftAmount = (-turningAmount / 0.0004625f) * 0.1f + driftAmount * 0.9f;
                        }
                        else
                        {
                            framesAtMaximumTurning++;
                        }
                    }
                    else
                    {
                        driftAmount *= 0.9f;

                        currentDrift = 0;
                        framesAtMaximumTurning = 0;
                    }

                    // Set before the speed-share cap below, so a car held back by that cap coasts
                    // rather than brakes.
                    braking = !accelerating;

                    // Finished cars and the first second skip power-up use and the speed-share
                    // cap.
                    if (playerIndex != -99 && inFirstSecond == false)
                    {
                        //If logic for using the first power up that the CPU car has
                        if (powerUp == 1 && Math.Abs(turningAmount) < 0.0001)
                        {
                            // The star boost is used only when the car is running almost straight.
                            speedBoost = 1.75f;
                            powerUp = 0;
                            Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                        }
                        else if ((powerUp == 2 && ((Race.insanePowerups && Game1.random.Next(60) == 1) || Game1.random.Next(300) == 1)))
                        {
                            Race.addMine(carIndex);
                            powerUp = 0;
                            Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                        }
                        //If logic for using the third power up that the CPU car has
                        else if ((powerUp == 3 && ((Race.insanePowerups && Game1.random.Next(60) == 1) || Game1.random.Next(300) == 1)))
                        {
                            Race.addQuestionMark(carIndex);
                            powerUp = 0;
                            Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                        }
                        //If logic for using the fourth power up that the CPU car has
                        else if (powerUp == 4 && Game1.random.Next(60) == 1)
                        {
                            // A rocket needs a target ahead in race position (a lower racePosition
                            // number) within 4 units. This check runs on about one frame in 60,
                            // and a frame with no target uses nothing.
                            Vector3 carPosition2 = carModel.world.Translation;
                            for (int pcar = 0; pcar < activeCars; pcar++)
                            {
                                if (pcar != carIndex && racePosition > Game1.cars[pcar].racePosition && Vector3.Distance(carPosition2, Game1.cars[pcar].carModel.world.Translation) < 4)
                                {
                                    Race.addRocket(carIndex);
                                    powerUp = 0;
                                    Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                                    break;
                                }
                            }
                        }
                        //If logic for using the fifth power up that the CPU car has
                        else if (powerUp == 5 && Game1.random.Next(100) == 1)
                        {
                            // Lightning needs any other car within 0.8 units, checked on about one
                            // frame in 100.
                            Vector3 carPosition2 = carModel.world.Translation;
                            for (int pcar = 0; pcar < activeCars; pcar++)
                            {
                                if (pcar != carIndex && Vector3.Distance(carPosition2, Game1.cars[pcar].carModel.world.Translation) < 0.8)
                                {
                                    Race.createLightning(carIndex);
                                    powerUp = 0;
                                    Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                                    break;
                                }
                            }
                        }
                        //If logic for using the sixth power up that the CPU car has
                        else if ((powerUp == 6 && ((Race.insanePowerups && Game1.random.Next(25) == 1) || Game1.random.Next(125) == 1)))
                        {
                            Race.activateShield(carIndex);
                            powerUp = 0;
                            Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                        }
                        else if ((powerUp == 4 && ((Race.insanePowerups && Game1.random.Next(200) == 1) || Game1.random.Next(1000) == 1)))
                        {
                            // These fallbacks for rockets and lightning are reached only on frames
                            // where the targeted roll above failed, and they fire without checking
                            // for a target.
                            Race.addRocket(carIndex);
                            powerUp = 0;
                            Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                        }
                        else if ((powerUp == 5 && ((Race.insanePowerups && Game1.random.Next(200) == 1) || Game1.random.Next(1000) == 1)))
                        {
                            Race.createLightning(carIndex);
                            powerUp = 0;
                            Game1.mainStorage.gameSaveData.powerUpsUsedCPU++;
                        }
                        //Stops CPU cars accelerating beyond their own share of the terminal velocity
                        if (speed > getTerminalVelocityAfterDrift() * computerCarSpeed)
                        {
                            // A computer car stops accelerating above its share of the
                            // drift-adjusted top speed. With computerCarSpeed 0.9 in class 1 and
                            // no drift, that is about 0.0909.
                            accelerating = false;
                        }
                    }
                    else
                    {
                        // Without forced brake frames the car creeps: it coasts above 0.03125 and
                        // brakes above about 0.0417, the top class speed divided by 4 and by 3.
                        if (brakeFrames > 0)
                        {
                            braking = true;
                            brakeFrames--;
                        }
                        else
                        {
                            if (speed > terminalVelocity[2] / 4)
                            {
                                accelerating = false;
                            }
                            if (speed > terminalVelocity[2] / 3)
                            {
                                braking = true;
                            }
                        }
                    }
                }

                // A non-drifting car has its turning clamped, and any drift that just ended is
                // rewarded by its length.
                if (currentDrift == 0)
                {
                    if (turningAmount > maximumTurningAmount)
                    {
                        turningAmount = maximumTurningAmount;
                    }
                    else if (turningAmount < -maximumTurningAmount)
                    {
                        turningAmount = -maximumTurningAmount;
                    }
                    if (driftFrames >= 60)
                    {
                        // Integer division steps the boost every 10 frames past 60. A 60-frame
                        // drift gives 1.25, 85 frames give 1.25 + 2/8 = 1.5, and 100 frames or
                        // more give the cap of 1.75.
                        speedBoost = Math.Min((driftFrames - 60) / 10, 4) / 8f + 1.25f;
                        if (playerIndex >= 0 && Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                        {
                            Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.driftBoosts++;
                        }
                    }
                    driftFrames = 0;
                }
                else
                {
                    driftFrames++;
                }

                // Turning is scaled by speed until a quarter of top speed. In class 1, speed
                // 0.0125 gives about 0.0125 / 0.101 × 4 ≈ 0.5 of the turn, and a stopped car
                // cannot turn.
                turn(0, (turningAmount) * Math.Min(speed / terminalVelocity[Race.CC] * 4, 1), 0);
                turningAmount *= 0.95f;

                if (accelerating == true)
                {
                    // A boosted car gains acceleration twice over, by the boost factor and by the
                    // doubling, while start-line wheelspin halves the gain.
                    speed += acceleration * speedBoost * (speedBoost > 1 ? 2 : 1) / (startLineWheelspin > 0 ? 2 : 1);
                }

                if (braking == true && currentDrift == 0)
                {
                    speed -= brakingDeceleration;
                    if (playerIndex >= 0 && Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                    {
                        Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.brakeFrames++;
                    }
                }

                // Applied to forward and reverse speed alike, so speed decays toward zero without
                // input.
                speed *= deceleration + carModel.pitch / 50;

                // The cap grows with drift and boost. In class 1, drift weight 60 raises it from
                // 0.101 to 0.113, and a 1.5 boost lifts that to about 0.17.
                float terminalVelocityAfterDrift = getTerminalVelocityAfterDrift();

                if (speed > terminalVelocityAfterDrift)
                {
                    speed = terminalVelocityAfterDrift;
                }

                // Only a braking car is held at the reverse limit; a reversing car that releases
                // the brake decays instead.
                if ((braking == true) && speed < terminalReverseVelocity)
                {
                    speed = terminalReverseVelocity;
                }

                // When coasting, speeds under 0.005 either way snap to zero, and unboosted
                // reversing speed fades by 10% per frame.
                if (accelerating == false && braking == false)
                {
                    if (Math.Abs(speed) < .005f)
                    {
                        speed = 0;
                    }
                    else if (speed < 0 && speedBoost <= 1)
                    {
                        speed *= 0.9f;
                    }
                }

                // The boost fades by 0.01 per frame, so 1.75 returns to 1 in 75 frames.
                if (speedBoost > 1)
                {
                    speedBoost -= 0.01f;
                }
                if (speedBoost < 1)
                {
                    speedBoost = 1;
                }

                // Moves along the car's local Z, which is its true heading because the drift and
                // transition offsets were stripped at the start of Update.
                move(0, 0, speed);
            }

            if (inFirstSecond == false)
            {
                // Spin is four times speed, capped at 0.2 rad per frame once speed reaches 0.05.
                // Left and right wheels turn with opposite sign, and the back wheels copy the
                // fronts.
                float rotateWheels = Math.Min(speed * 4, 0.2f); //Prevent wheels from spinning too fast
                frontLeftWheel.offsetPitch += rotateWheels;
                frontRightWheel.offsetPitch -= rotateWheels;
                backLeftWheel.offsetPitch = frontLeftWheel.offsetPitch;
                backRightWheel.offsetPitch = frontRightWheel.offsetPitch;
                // The front wheels show the steering: at the clamp of 0.0185 they turn about 0.139
                // rad.
                frontLeftWheel.offsetYaw = turningAmount * 7.5f;
                frontRightWheel.offsetYaw = turningAmount * 7.5f;
            }

            if (lap <= Race.totalLaps)
            {
                for (int c = 0; c < 3; c++)
                {
                    // Quad index 0 is ignored until the car is beyond the line, at Z above 8 in
                    // forward mode or below 0 in reverse.
                    if (trackCollisionIndex != 0 || (Race.reverseMode == 1 && carModel.world.Translation.Z > 8) || (Race.reverseMode == -1 && carModel.world.Translation.Z < 0))
                    {
                        // In forward mode checkpoint c covers indices c × 50 to c × 50 + 49;
                        // checkpoint 1 is 50 to 99. In reverse mode the ranges count back from the
                        // array length, and index 0 counts as checkpoint 0.
                        if ((Race.reverseMode == 1 && trackCollisionIndex >= c * 50 && trackCollisionIndex < (c + 1) * 50) || (Race.reverseMode == -1 && trackCollisionIndex < TrackConstants.trackCollision[Race.track].Length - c * 50 && trackCollisionIndex >= TrackConstants.trackCollision[Race.track].Length - (c + 1) * 50) || (Race.reverseMode == -1 && trackCollisionIndex == 0))
                        {
                            // A lap counts only on entering checkpoint 0 from checkpoint 2, so
                            // reversing over the line does not score.
                            if (lastCheckpoint == 2 && c == 0)
                            {
                                if (lap > 0)
                                {
                                    long lapTime = 0;
                                    // Sums the earlier laps so the finished lap's time is its
                                    // share of the total.
                                    for (int l = 0; l < lap - 1; l++)
                                    {
                                        lapTime += lapTimes[l];
                                    }

                                    // Interpolates the crossing moment between the last two
                                    // frames. The line lies at Z 8 in forward mode and 0 in
                                    // reverse. With lastZ 7.9, Z 8.1, lastTime 1000 and time 1200,
                                    // the crossing comes at 1100.
                                    if (carModel.world.Translation.Z - lastZ != 0)
                                    {
                                        lapTimes[lap - 1] = (long)((time - lastTime) * (((Race.reverseMode == 1 ? 8 : 0) - lastZ) / (carModel.world.Translation.Z - lastZ))) + lastTime - lapTime;
                                    }
                                    else
                                    {
                                        // Without Z movement the fraction cannot be formed, so the
                                        // lap takes everything since the earlier laps.
                                        lapTimes[lap - 1] = time - lapTime;
                                    }

                                    if (Tournament.tournamentType != Tournament.TournamentType.TestDrive && playerIndex >= 0)
                                    {
                                        Game1.mainStorage.gameSaveData.lapsCompletedHumanPlayers[Race.CC][Race.orientation][Race.track]++;
                                        Game1.playerStorage[Input.playerControllers[playerIndex]].playerSaveData.completedLaps[Race.CC][Race.orientation][Race.track]++;
                                    }
                                }
                                // A test drive never advances the lap, so the car stays on lap 0
                                // and no lap time is recorded.
                                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                                {
                                    lap++;
                                }
                                framesOnThisLap = 0;
                                // Finishing replaces time with the sum of lap times. It also hands
                                // the car to the -99 creeping logic and removes its power-up and
                                // the particle above it.
                                if (lap > Race.totalLaps)
                                {
                                    time = 0;
                                    for (int l = 0; l < lapTimes.Length; l++)
                                    {
                                        time += lapTimes[l];
                                    }
                                    playerIndex = -99;
                                    powerUp = 0;
                                    Game1.particleEngine.killParticle(Race.particlesAboveCars[carIndex]);
                                }
                                else
                                {
                                    // The first counted lap shows no message; later laps show
                                    // their number, and the last one reads FINAL LAP.
                                    if (lap != 1)
                                    {
                                        inRaceMessage = (lap == Race.totalLaps) ? "FINAL LAP" : ("LAP " + lap);
                                        inRaceMessageCounter = 0;
                                    }
                                }
                            }
                            // Records the checkpoint the car is in and stops, since the ranges do
                            // not overlap.
                            lastCheckpoint = c;
                            break;
                        }
                    }
                }
            }

            // Shows the drift as a yaw offset on the body; Update strips it again at the start of
            // the next frame.
            turn(0, -driftAmount / 100, 0);

            // Vibration builds up over the probes: 0.25 per side from the centre and 0.125 from
            // each wheel on its own side.
            float leftVibration = 0;
            float rightVibration = 0;

            float frontLeftHeight = 0;
            float frontRightHeight = 0;
            float backLeftHeight = 0;
            float backRightHeight = 0;

            // Probe 0 is the car's centre and 1 to 4 are the wheels. In the first second only the
            // centre is probed.
            for (int wheel = 0; wheel < (inFirstSecond ? 1 : 5); wheel++)
            {
                Vector3 probePosition;
                if (wheel == 0)
                {
                    probePosition = carModel.world.Translation;
                }
                else if (wheel == 1)
                {
                    probePosition = frontLeftWheel.getWorld().Translation;
                }
                else if (wheel == 2)
                {
                    probePosition = frontRightWheel.getWorld().Translation;
                }
                else if (wheel == 3)
                {
                    probePosition = backLeftWheel.getWorld().Translation;
                }
                else
                {
                    probePosition = backRightWheel.getWorld().Translation;
                }

                // Each probe searches from the centre's quad. Wheel probes restore it afterwards,
                // so only the centre moves the car's index.
                int savedTrackCollisionIndex = trackCollisionIndex;
                getTrackCollisionIndex(probePosition);

                if (trackCollisionIndex != -1)
                {
                    // Wheel probes read height only, leaving track angles and side from the centre
                    // probe. They still overwrite height, distanceFromCentre and
                    // percentageThroughQuad.
                    setHeightAndDistanceFromCentreAndTrackAngle(probePosition, wheel != 0);

                    if (wheel == 0)
                    {
                        // A car still racing more than the margin after the winner is finished on
                        // the spot. The margin is 100000000 ticks (ten seconds) per lap, with laps
                        // clamped to 3 to 18, so 30 to 180 seconds. Its time is rounded down to a
                        // whole millisecond plus that margin plus racePosition, which keeps such
                        // cars ordered.
                        if (Race.winningRaceTime > 0 && endOfRaceCounter == 0 && lap <= Race.totalLaps && time > Race.winningRaceTime + (long)MathHelper.Clamp(Race.totalLaps, 3, 18) * 100000000)
                        {
                            //If a car is taking a long time to finish the race (e.g. if it had been hit with the Star Made of Energy near the end of the race)
                            //let them finish the race and return them 3 to 18 (time period varies by number of laps) seconds behind the first place car to reduce the amount of time
                            //spent on the final lap
                            time = ((Race.winningRaceTime / 10000) * 10000) + ((long)MathHelper.Clamp(Race.totalLaps, 3, 18) * 100000000) + racePosition;
                            endOfRaceCounter++;
                            playerIndex = -99;
                            powerUp = 0;
                            Game1.particleEngine.killParticle(Race.particlesAboveCars[carIndex]);
                            lap = Race.totalLaps + 1;
                        }

                        //Creates the race position code involving trackCollisionIndex and the percentage through that quad
                        if (lap <= Race.totalLaps && endOfRaceCounter == 0)
                        {
                            // A car in the first 100 entries of the lap but not yet past the line,
                            // with checkpoint 2 as its last, ranks as already on the next lap.
                            int rankingLap = lap;
                            if ((((Race.reverseMode == 1 && trackCollisionIndex < 100 && carModel.world.Translation.Z < 8) || (Race.reverseMode == -1 && (trackCollisionIndex > TrackConstants.trackCollision[Race.track].Length - 100 || trackCollisionIndex == 0) && carModel.world.Translation.Z > 0)) && lastCheckpoint == 2))
                            {
                                rankingLap++;
                            }
                            long lastRacePositionCode = racePositionCode;
                            // In reverse mode index 0 is read as the array length, placing it at
                            // the start of the reverse lap rather than the end.
                            int trackCollisionIndexFlip = (Race.reverseMode == -1 && trackCollisionIndex == 0) ? TrackConstants.trackCollision[Race.track].Length : trackCollisionIndex;
                            // Lap dominates, then quad index, then progress through the quad at
                            // four decimal places; reverse mode negates the in-lap part so
                            // progress still increases the code. Forward mode, lap 2, index 140,
                            // halfway through: 200000000000000 + 140000000000 + 5000.
                            racePositionCode = (rankingLap * 100000000000000) + ((((long)trackCollisionIndexFlip * 1000000000) + ((long)(percentageThroughQuad * 10000))) * Race.reverseMode);

                            // A human car counts as going the wrong way when the code moves
                            // against its speed while the car faces more than 90° from the track
                            // direction. The code moving with the speed clears it.
                            if (playerIndex >= 0)
                            {
                                if (((lastRacePositionCode > racePositionCode && speed > 0) || (lastRacePositionCode < racePositionCode && speed < 0)) && Math.Abs(angleDifference(trackAngleActual, carModel.yaw)) >= MathHelper.PiOver2)
                                {
                                    lastMovementDrivingWrongWay = true;
                                }
                                else if ((((lastRacePositionCode < racePositionCode && speed > 0) || (lastRacePositionCode > racePositionCode && speed < 0))))
                                {
                                    lastMovementDrivingWrongWay = false;
                                }

                                if (lastMovementDrivingWrongWay && drivingWrongWay < 20)
                                {
                                    drivingWrongWay++;
                                }
                                else if (!lastMovementDrivingWrongWay && drivingWrongWay > 0)
                                {
                                    drivingWrongWay--;
                                }
                            }
                        }
                        else
                        {
                            // A finished car sorts above every racing car, and an earlier finish
                            // gives a larger code. A time of 1200000000 ticks gives
                            // 9000000000000000 - 12000000000.
                            racePositionCode = (-time * 10) + 9000000000000000;
                        }

                        /*Controls when, if the car drives off the track, it will drive slower and further off track, whereas
                          if it drives to far off then it will be pushed back onto the track and a 'collision' is sounded*/
                        if (flyingThroughAirHeight <= 0)
                        {
                            // Interpolates the extra barrier distance for the car's side between
                            // the quad's start (entries 5 and 6) and end (entries 12 and 13). The
                            // side choice is inverted in reverse mode.
                            float sideBarrierOffset = (onRightSideOfTrack != (Race.reverseMode == -1) ? TrackConstants.trackCollision[Race.track][trackCollisionIndex + 5] : TrackConstants.trackCollision[Race.track][trackCollisionIndex + 6]) * (1 - percentageThroughQuad) + (onRightSideOfTrack != (Race.reverseMode == -1) ? TrackConstants.trackCollision[Race.track][trackCollisionIndex + 12] : TrackConstants.trackCollision[Race.track][trackCollisionIndex + 13]) * percentageThroughQuad;
                            if (distanceFromCentre > TrackConstants.trackRadius[Race.track] + sideBarrierOffset)
                            {
                                // Hitting the barrier ends any drift and boost.
                                currentDrift = 0;
                                speedBoost = 1;
                                // Undoes this frame's movement before the bounce or glance is
                                // applied.
                                move(0, 0, -speed);

                                // Folds the track and car directions into -π/2 to π/2. This makes
                                // the wall angle the same whichever way along the track the car is
                                // pointing.
                                float foldedTrackAngle = trackAngleActual;
                                while (foldedTrackAngle >= MathHelper.PiOver2)
                                {
                                    foldedTrackAngle -= MathHelper.Pi;
                                }
                                while (foldedTrackAngle < -MathHelper.PiOver2)
                                {
                                    foldedTrackAngle += MathHelper.Pi;
                                }
                                float foldedCarYaw = carModel.yaw + driftAmount / 100;
                                while (foldedCarYaw >= MathHelper.PiOver2)
                                {
                                    foldedCarYaw -= MathHelper.Pi;
                                }
                                while (foldedCarYaw < -MathHelper.PiOver2)
                                {
                                    foldedCarYaw += MathHelper.Pi;
                                }
                                float wallAngleDifference = foldedTrackAngle - foldedCarYaw;
                                while (wallAngleDifference >= MathHelper.PiOver2)
                                {
                                    wallAngleDifference -= MathHelper.Pi;
                                }
                                while (wallAngleDifference < -MathHelper.PiOver2)
                                {
                                    wallAngleDifference += MathHelper.Pi;
                                }

                                // A fast car hitting the wall at more than 45° bounces straight
                                // back at 90% speed.
                                if (currentDrift == 0 && speed > terminalVelocity[Race.CC] * 3 / 4 && Math.Abs(wallAngleDifference) > MathHelper.PiOver4)
                                {
                                    speed = -speed * 0.9f;
                                }
                                else
                                {
                                    // When the driver steers away from a steep wall hit (above 45°
                                    // toward the side being steered), the deflection is reversed
                                    // and speed is halved.
                                    if (driftAmount < 1 && wallAngleDifference >= MathHelper.PiOver4 && wallAngleDifference <= MathHelper.PiOver2 && desiredTurningAmount > 0.5 || wallAngleDifference <= -MathHelper.PiOver4 && wallAngleDifference >= -MathHelper.PiOver2 && desiredTurningAmount < -0.5)
                                    {
                                        wallAngleDifference = -wallAngleDifference;
                                        speed *= 0.5f;
                                    }
                                    // The glance angle is at least π/16, so a shallow scrape still
                                    // turns the car away.
                                    if (Math.Abs(wallAngleDifference) < MathHelper.PiOver2 / 8)
                                    {
                                        wallAngleDifference = Math.Sign(wallAngleDifference) * MathHelper.PiOver2 / 8;
                                    }

                                    // Speed falls with the glance angle. π/8 keeps 75% of the
                                    // speed and turns the heading by π/8 × 1.25.
                                    speed *= 1 - Math.Abs(wallAngleDifference) / MathHelper.PiOver2;
                                    // Turns the true heading but subtracts the same amount from
                                    // yawTransition, so the visible body eases round over
                                    // following frames instead of snapping.
                                    turn(0, (wallAngleDifference) * 1.25f, 0);
                                    yawTransition -= (wallAngleDifference) * 1.25f;
                                }

                                // If the car is still beyond the barrier after the glance, it is
                                // pushed sideways.
                                setHeightAndDistanceFromCentreAndTrackAngle(carModel.world.Translation, false);
                                if (distanceFromCentre > TrackConstants.trackRadius[Race.track] + sideBarrierOffset)
                                {
                                    float orgDistanceFromCentre = distanceFromCentre;
                                    float orgYaw = carModel.yaw;
                                    // Briefly aligns the car with the track so the local X move
                                    // pushes straight across it by 1.25 × the overshoot, then
                                    // restores the heading.
                                    rotate(null, trackAngleActual, null);
                                    move((distanceFromCentre - (TrackConstants.trackRadius[Race.track] + sideBarrierOffset)) * (onRightSideOfTrack ? 1.25f : -1.25f), 0, 0);
                                    rotate(null, orgYaw, null);
                                    setHeightAndDistanceFromCentreAndTrackAngle(carModel.world.Translation, false);
                                    if (distanceFromCentre > TrackConstants.trackRadius[Race.track] + sideBarrierOffset)
                                    {
                                        // If the first push made things worse the direction flips,
                                        // and each further push doubles in size until the car is
                                        // back inside.
                                        int pushMultiplier = Math.Abs(distanceFromCentre) > Math.Abs(orgDistanceFromCentre) ? -1 : 1;
                                        while (distanceFromCentre > TrackConstants.trackRadius[Race.track] + sideBarrierOffset)
                                        {
                                            rotate(null, trackAngleActual, null);
                                            move((distanceFromCentre - (TrackConstants.trackRadius[Race.track] + sideBarrierOffset)) * (onRightSideOfTrack ? 1.25f : -1.25f) * pushMultiplier, 0, 0);
                                            rotate(null, orgYaw, null);
                                            setHeightAndDistanceFromCentreAndTrackAngle(carModel.world.Translation, false);
                                            pushMultiplier *= 2;
                                        }
                                    }
                                }
                            }
                        }

                        //Controls the smoothing over of transition points where the track becomes smaller or wider as in the Small Circuit
                        if (extraFrameFallHeight >= 0 && lastHeight - height > maxFrameFallHeight + extraFrameFallHeight)
                        {
                            // Limits a sudden drop to a growing fall: 0.00375 on the first frame,
                            // 0.0075 on the next, and so on. A drop of 0.02 is covered in three
                            // frames: two limited steps, then landing on the true height.
                            height = Math.Min(lastHeight - maxFrameFallHeight - extraFrameFallHeight, height + 0.2f);
                            extraFrameFallHeight += maxFrameFallHeight;
                        }
                        else if (extraFrameFallHeight > 0 && height < lastHeight)
                        {
                            // The fall has caught up with the surface; -1 keeps limiting off while
                            // the height still goes down.
                            extraFrameFallHeight = -1;
                        }
                        else if (extraFrameFallHeight == -1 && height >= lastHeight)
                        {
                            // The height has levelled or risen, so the limiter can engage again on
                            // the next drop.
                            extraFrameFallHeight = 0;
                        }
                        lastHeight = height;

                        // While flying, the height counter runs down from π by π/64 per frame, so
                        // the sine lifts the car in an arc peaking 0.5 above the track after 32
                        // frames and landing after 64.
                        position(-9999, height + (float)(Math.Sin(flyingThroughAirHeight) * 0.5f), -9999);
                        if (flyingThroughAirHeight > 0)
                        {
                            flyingThroughAirHeight -= MathHelper.Pi / 64;
                            if (flyingThroughAirHeight <= 0)
                            {
                                flyingThroughAirHeight = 0;
                                flyingThroughAirRoll = 0;
                            }
                            else
                            {
                                // Roll grows by ±π/32 on each airborne frame, nearly a full turn
                                // over the flight, and is cleared on landing.
                                flyingThroughAirRoll += flyingThroughAirRollChange;
                            }
                        }

                        // Decays the transition offset by 7.5% and shows it on the body. After a
                        // 0.25 glance the body visibly turns only about 0.019 this frame.
                        turn(0, (yawTransition = yawTransition * 0.925f), 0);

                        //Vibration if the car is driving off the track
                        if (distanceFromCentre > TrackConstants.trackRadius[Race.track] - 0.1f)
                        {
                            // Within 0.1 of the track radius the controller rumbles.
                            leftVibration += 0.25f;
                            rightVibration += 0.25f;
                        }
                    }
                    else if (wheel == 1)
                    {
                        frontLeftHeight = height;
                        if (distanceFromCentre > TrackConstants.trackRadius[Race.track] - 0.1f)
                        {
                            leftVibration += 0.125f;
                        }
                    }
                    else if (wheel == 2)
                    {
                        frontRightHeight = height;
                        if (distanceFromCentre > TrackConstants.trackRadius[Race.track] - 0.1f)
                        {
                            rightVibration += 0.125f;
                        }
                    }
                    else if (wheel == 3)
                    {
                        backLeftHeight = height;
                        if (distanceFromCentre > TrackConstants.trackRadius[Race.track] - 0.1f)
                        {
                            leftVibration += 0.125f;
                        }
                    }
                    else if (wheel == 4)
                    {
                        backRightHeight = height;
                        if (distanceFromCentre > TrackConstants.trackRadius[Race.track] - 0.1f)
                        {
                            rightVibration += 0.125f;
                        }
                    }

                    //Controls the slowing down of the car when it is driving off the track near the wall
                    if (distanceFromCentre > 0.6)
                    {
                        // Near the wall the car loses 0.25% of its speed for each probe that is
                        // there, up to five times per frame.
                        speed *= 0.9975f;
                    }
                }

                if (wheel != 0)
                {
                    // Restores the centre's quad index after a wheel probe moved it.
                    trackCollisionIndex = savedTrackCollisionIndex;
                }

                // Vibration grows with speed relative to the top class speed and is only ever
                // raised here. This runs after each probe with the totals so far.
                if (playerIndex >= 0 && Game1.gameState == GameState.Race)
                {
                    if (Input.controllerVibrationLeft[Input.playerControllers[playerIndex]] < leftVibration * (speed / terminalVelocity[2]))
                    {
                        Input.controllerVibrationLeft[Input.playerControllers[playerIndex]] = (leftVibration * (speed / terminalVelocity[2]));
                    }
                    if (Input.controllerVibrationRight[Input.playerControllers[playerIndex]] < rightVibration * (speed / terminalVelocity[2]))
                    {
                        Input.controllerVibrationRight[Input.playerControllers[playerIndex]] = (rightVibration * (speed / terminalVelocity[2]));
                    }
                }
            }

            if (inFirstSecond == false)
            {
                if (Race.raceStarted)
                {
                    // Just after the start (frames 1 to 344), pitch blends from revs to speed
                    // using (345 - frame) / 20 as the revs weight. At frame 335 the pitch is half
                    // revs and half speed.
                    if (Game1.animationLoopCounter < (115 * 3) && Game1.animationLoopCounter > 0)
                    {
                        carEngineSound.Pitch = Math.Max(revving * ((345 - Game1.animationLoopCounter) / 20f) + Math.Min(speed / terminalVelocity[2], 2) * (1 - (345 - Game1.animationLoopCounter) / 20f), 0) - 1;
                    }
                    else
                    {
                        // Pitch follows speed relative to the top class speed, capped at 2, so the
                        // -1 offset keeps it between -1 and 1.
                        carEngineSound.Pitch = Math.Max(Math.Min(speed / terminalVelocity[2], 2), 0) - 1;
                    }
                }
                else
                {
                    carEngineSound.Pitch = revving - 1;
                }
            }

            if (inFirstSecond == false)
            {
                // Averages the wheel probe heights for the front, back, left and right of the car.
                float frontHeight = (frontLeftHeight + frontRightHeight) / 2;
                float backHeight = (backLeftHeight + backRightHeight) / 2;
                float leftHeight = (frontLeftHeight + backLeftHeight) / 2;
                float rightHeight = (frontRightHeight + backRightHeight) / 2;
                // Pitch and roll come from the height differences front to back and left to right.
                // 0.1879588842391968 is close to 1.6 x halfWheelBase.
                rotate((float)Math.Atan((backHeight - frontHeight) / 0.1879588842391968), null, (float)Math.Atan((leftHeight - rightHeight) / (2 * halfAxleTrackBack)));

                // On the ground and outside a limited fall, each wheel is moved vertically onto
                // its own probed height.
                if (flyingThroughAirHeight == 0 && extraFrameFallHeight <= 0)
                {
                    frontLeftWheel.move(0, (frontLeftHeight - (frontLeftWheel.getWorld().Translation.Y)), 0);
                    frontRightWheel.move(0, (frontRightHeight - (frontRightWheel.getWorld().Translation.Y)), 0);
                    backLeftWheel.move(0, (backLeftHeight - (backLeftWheel.getWorld().Translation.Y)), 0);
                    backRightWheel.move(0, (backRightHeight - (backRightWheel.getWorld().Translation.Y)), 0);
                }
            }
            // Adds the flight roll last, after tilt and wheels are set.
            turn(0, 0, flyingThroughAirRoll);


            if (inFirstSecond == false)
            {
                // Skids show during heavy drifts (weight 12 or more either way) and during
                // start-line wheelspin.
                if (Math.Abs(driftAmount) >= 12 || startLineWheelspin > 0)
                {
                    skid(false);
                }
            }

            // Exhaust smoke appears every other frame in the intro and every fourth frame in a
            // race. In qualifying only cars with a camera emit it.
            if ((inFirstSecond == false && Game1.gameState == GameState.Intro && Game1.globalAnimationLoopCounter % 2 == 0) || (Game1.gameState == GameState.Race && Game1.animationLoopCounter % 4 == 0 && (!Race.qualifyingLap || carIndex < Camera.activeCameras)))
            {
                Vector3 smokePosition = carModel.getRelativePosition(-0.041f, 1.6f / 1000, -0.236f);
                // Before the start, smoke is pushed backwards at revving/16, mirrored in reverse
                // mode. A boosted car emits thick smoke.
                Game1.particleEngine.addParticle((speedBoost > 1) ? Particle.ParticleType.ThickSmoke : Particle.ParticleType.Smoke, smokePosition, !Race.raceStarted ? new Vector3(0, 0, Race.reverseMode * revving / -16) : Vector3.Zero, carIndex);
            }
            // A boosted car moving forwards throws three sparks per frame carrying its frame
            // movement.
            if (speedBoost > 1)
            {
                if (!Race.qualifyingLap || carIndex < Camera.activeCameras)
                {
                    if (speed > 0)
                    {
                        Vector3 sparkPosition = carModel.getRelativePosition(-0.041f, 2.0f / 100, -0.216f);
                        Vector3 carMovement = new Vector3(carModel.world.Translation.X - lastX, carModel.world.Translation.Y - lastY, carModel.world.Translation.Z - lastZ);

                        for (int c = 0; c < 3; c++)
                        {
                            Game1.particleEngine.addParticle(Particle.ParticleType.Spark, sparkPosition, carMovement, carIndex);
                        }
                    }
                }
            }

            if (Game1.gameState == GameState.Intro && Race.raceStarted)
            {
                // In the intro a started car draws doubled skids until it passes Z 9.
                if (lastZ < 9)
                {
                    skid(true);
                }
            }

            // Keeps the avatar seated in the car's new pose.
            if (inFirstSecond == false)
            {
                avatar.avatarWorldTranslation = carModel.world.Translation;
                avatar.pitch = carModel.pitch;
                avatar.yaw = carModel.yaw;
                avatar.roll = carModel.roll;
            }

            if ((inFirstSecond == false && flyingThroughAirHeight <= 0))
            {
                if (endOfRaceCounter > 0)
                {
                    if (!Race.qualifyingLap)
                    {
                        if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                        {
                            // Time trial reactions compare car 0's time with the stored target
                            // time for the class, orientation and track.
                            if (Game1.cars[0].time <= Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track])
                            {
                                // Celebrate at frame 60 and wave at frame 540 of every 960-frame
                                // cycle after the finish.
                                if (endOfRaceCounter % 960 == 60)
                                {
                                    avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
                                }
                                else if (endOfRaceCounter % 960 == 540)
                                {
                                    avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Wave, true);
                                }
                            }
                            else
                            {
                                if (endOfRaceCounter % 480 == 60)
                                {
                                    avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Annoyed, true);
                                }
                            }
                        }
                        else if (avatarRaceReaction[activeCars - 1][racePosition - 1] == 1)
                        {
                            // A position reaction repeats on a 960-frame cycle, except annoyed,
                            // which repeats every 480 frames.
                            if (endOfRaceCounter % 960 == 60)
                            {
                                avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
                            }
                            else if (endOfRaceCounter % 960 == 540)
                            {
                                avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Wave, true);
                            }
                        }
                        else if (avatarRaceReaction[activeCars - 1][racePosition - 1] == 2)
                        {
                            if (endOfRaceCounter % 960 == 60)
                            {
                                avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Disgruntled, true);
                            }
                            else if (endOfRaceCounter % 960 == 540)
                            {
                                avatar.performCustomAnimation(Avatar.CustomAnimationTypes.SlightlyUnhappy, true);
                            }
                        }
                        else if (avatarRaceReaction[activeCars - 1][racePosition - 1] == 3)
                        {
                            if (endOfRaceCounter % 480 == 60)
                            {
                                avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Annoyed, true);
                            }
                        }
                    }
                }

                // After 300 idle frames there is a 1-in-200 chance per frame of a single yawn per
                // race; resetCar re-arms it.
                if (framesSinceLastButtonPress >= 300 && !avatarYawned && endOfRaceCounter == 0)
                {
                    if (Game1.random.Next(200) == 1)
                    {
                        avatarYawned = true;
                        avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Yawn, true);
                    }
                }

                // In a multi-car race from lap 2, holding the same position for over 600 frames
                // allows one arm stretch, at 1 in 800 per frame.
                if (!Race.qualifyingLap && activeCars > 1 && !avatarStretchedArm && lap > 1 && framesInThisRacePosition > 600 && endOfRaceCounter == 0)
                {
                    if (Game1.random.Next(800) == 1)
                    {
                        avatar.performCustomAnimation(Avatar.CustomAnimationTypes.StretchArm, true);
                        avatarStretchedArm = true;
                    }
                }

                // Every 60 global frames one of five idle animations is requested with false,
                // unlike the reactions above, which pass true.
                if (Game1.globalAnimationLoopCounter % 60 == 0)
                {
                    switch (Game1.random.Next(5))
                    {
                        case 0:
                            avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Idle1, false);
                            break;
                        case 1:
                            avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Idle2, false);
                            break;
                        case 2:
                            avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Idle3, false);
                            break;
                        case 3:
                            avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Idle4, false);
                            break;
                        case 4:
                            avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Idle5, false);
                            break;
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Tests whether a point lies in a quad by splitting it along the diagonal from vertex 2 to
        /// vertex 3. Each sign is a cross product giving the point's side of one edge. The point is
        /// inside when it is on the same side of all three edges of triangle 1-2-3, or failing
        /// that, of triangle 2-3-4.
        /// </summary>
        private static bool pointInQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, float xPos, float yPos)
        {
            float sign1 = (x1 - xPos) * (y2 - yPos) - (x2 - xPos) * (y1 - yPos);
            float sign2 = (x2 - xPos) * (y3 - yPos) - (x3 - xPos) * (y2 - yPos);
            float sign3 = (x3 - xPos) * (y1 - yPos) - (x1 - xPos) * (y3 - yPos);
            float sign4 = (x3 - xPos) * (y4 - yPos) - (x4 - xPos) * (y3 - yPos);
            float sign5 = (x4 - xPos) * (y2 - yPos) - (x2 - xPos) * (y4 - yPos);
            // A zero sign2 is replaced by the sign it is compared with, so a point on the shared
            // diagonal passes the test for triangle 1-2-3.
            if (Math.Sign(sign1) != (Math.Sign(sign2) == 0 ? Math.Sign(sign1) : Math.Sign(sign2)) ||
                Math.Sign(sign3) != (Math.Sign(sign2) == 0 ? Math.Sign(sign3) : Math.Sign(sign2)))
            {
                // Triangle 2-3-4 uses sign2, sign4 and sign5, with a zero sign4 treated as
                // matching in the same way.
                if (Math.Sign(sign2) == (Math.Sign(sign4) == 0 ? Math.Sign(sign2) : Math.Sign(sign4)))
                {
                    return Math.Sign(sign5) == (Math.Sign(sign4) == 0 ? Math.Sign(sign5) : Math.Sign(sign4));
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the car's own trackCollisionIndex as the quad. When heightOnly is true, track
        /// angles and side are left untouched.
        /// </summary>
        public void setHeightAndDistanceFromCentreAndTrackAngle(Vector3 carPosition, bool heightOnly)
        {
            setHeightAndDistanceFromCentreAndTrackAngle(carPosition, trackCollisionIndex, heightOnly);
        }

        /// <summary>
        /// Locates a point within one quad: progress through it, distance from its centre line,
        /// surface height and, unless heightOnly, track direction and side. Entries from
        /// localTrackCollisionIndex hold two corners (+0 to +3) and a height (+4) for the start
        /// edge, and the next section 7 entries on holds the end edge.
        /// </summary>
        public void setHeightAndDistanceFromCentreAndTrackAngle(Vector3 carPosition, int localTrackCollisionIndex, bool heightOnly)
        {
            // Centre points of the start and end edges, each the midpoint of that edge's two
            // corners.
            centrePoint1.X = (TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 0] + TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 2]) / 2;
            centrePoint1.Y = (TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 1] + TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 3]) / 2;
            centrePoint2.X = (TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 7] + TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 9]) / 2;
            centrePoint2.Y = (TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 8] + TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 10]) / 2;

            //Get the straight line on which we can find if we are between the two points that are the width apart of the track
            trackStraightLineVector.X = centrePoint2.X - centrePoint1.X;
            // The centre line's direction, used to draw a line through the car parallel to the
            // track.
            trackStraightLineVector.Y = centrePoint2.Y - centrePoint1.Y;

            // Intersects that parallel line with the start edge and the end edge, giving the car's
            // projection onto each.
            getLineIntersection(carPosition.X, carPosition.Z, carPosition.X - trackStraightLineVector.X, carPosition.Z - trackStraightLineVector.Y, TrackConstants.trackCollision[Race.track][localTrackCollisionIndex], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 1], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 2], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 3], out collisionBehind);
            getLineIntersection(carPosition.X, carPosition.Z, carPosition.X + trackStraightLineVector.X, carPosition.Z + trackStraightLineVector.Y, TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 7], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 8], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 9], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 10], out collisionInFront);

            carPositionVector2.X = carPosition.X;
            carPositionVector2.Y = carPosition.Z;

            float distanceBehind, distanceInFront;
            Vector2.Distance(ref collisionBehind, ref carPositionVector2, out distanceBehind);
            Vector2.Distance(ref collisionInFront, ref carPositionVector2, out distanceInFront);
            // Distance to the start edge over the sum of both distances. 0.3 behind and 0.9 in
            // front gives 0.25. Parallel lines give NaN, which falls back to halfway.
            percentageThroughQuad = distanceBehind / (distanceBehind + distanceInFront);
            if (float.IsNaN(percentageThroughQuad))
            {
                percentageThroughQuad = 0.5f;
            }

            float centreDistanceBehind, centreDistanceInFront;
            Vector2.Distance(ref collisionBehind, ref centrePoint1, out centreDistanceBehind);
            Vector2.Distance(ref collisionInFront, ref centrePoint2, out centreDistanceInFront);
            // Blends the offsets from each edge's centre point, weighting the start edge by
            // percentageThroughQuad and the end edge by the remainder.
            distanceFromCentre = (centreDistanceBehind * percentageThroughQuad + centreDistanceInFront * (1 - percentageThroughQuad));

            // Height blends the start (+4) and end (+11) heights by progress and adds carYOffset.
            // It also adds a lift of up to 0.025 over the last 0.1 before the track radius, so at
            // radius - 0.05 the lift is 0.0125.
            height = percentageThroughQuad * TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 11] + (1 - percentageThroughQuad) * TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 4] + carYOffset + MathHelper.Clamp(distanceFromCentre - (TrackConstants.trackRadius[Race.track] - 0.1f), 0, 0.1f) * 0.25f;

            if (heightOnly)
            {
                return;
            }

            // Angles are stored one per section, so the index is divided by 7. Reverse mode adds
            // π, and the sum is wrapped back below 2π.
            trackAngleActual = TrackConstants.trackAnglesActual[Race.track][localTrackCollisionIndex / 7] + (Race.reverseMode == 1 ? 0 : MathHelper.Pi);
            if (trackAngleActual >= MathHelper.TwoPi)
            {
                trackAngleActual -= MathHelper.TwoPi;
            }
            trackAngleInterpolated = TrackConstants.trackAnglesInterpolated[Race.track][localTrackCollisionIndex / 7] + (Race.reverseMode == 1 ? 0 : MathHelper.Pi);
            if (trackAngleInterpolated >= MathHelper.TwoPi)
            {
                trackAngleInterpolated -= MathHelper.TwoPi;
            }

            // True when the point is in the half of the quad between the centre line and the
            // corners at +0/+1 and +7/+8. Reverse mode swaps the sides.
            onRightSideOfTrack = pointInQuad(TrackConstants.trackCollision[Race.track][localTrackCollisionIndex], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 1], centrePoint1.X, centrePoint1.Y, TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 7], TrackConstants.trackCollision[Race.track][localTrackCollisionIndex + 8], centrePoint2.X, centrePoint2.Y, carPosition.X, carPosition.Z);
            if (Race.reverseMode == -1)
            {
                onRightSideOfTrack = !onRightSideOfTrack;
            }
        }

        /// <summary>
        /// Searches from startTrackCollisionIndex without changing the car's own index, returning
        /// the found quad or -1. A start of -1 returns -1 immediately.
        /// </summary>
        public int getTrackCollisionIndex(Vector3 carPosition, int startTrackCollisionIndex)
        {
            if (startTrackCollisionIndex == -1)
            {
                return -1;
            }
            int oldTrackCollisionIndex = trackCollisionIndex;
            trackCollisionIndex = startTrackCollisionIndex;
            getTrackCollisionIndex(carPosition);
            int returnValue = trackCollisionIndex;
            trackCollisionIndex = oldTrackCollisionIndex;
            return returnValue;
        }

        /// <summary>
        /// Finds the quad containing the point by searching outward from the current index. It
        /// checks up to 20 quads each way, trying the direction of travel first at each distance,
        /// and sets trackCollisionIndex to -1 when nothing matches.
        /// </summary>
        public void getTrackCollisionIndex(Vector3 carPosition)
        {
            for (int quadOffset = 0; quadOffset <= 20; quadOffset++)
            {
                // direction takes +reverseMode then -reverseMode. On the first pass the end value is
                // -reverseMode, so only the first direction runs.
                for (int direction = Race.reverseMode; direction != (quadOffset == 0 ? -Race.reverseMode : -Race.reverseMode * 3); direction -= Race.reverseMode * 2)
                {
                    // Steps 7 entries per quad. Indices wrap by Length - 7, so stepping back from
                    // 0 lands on the final quad.
                    int calcScanTrackCollisionIndex = trackCollisionIndex + quadOffset * direction * 7;
                    if (calcScanTrackCollisionIndex < 0)
                    {
                        calcScanTrackCollisionIndex += TrackConstants.trackCollision[Race.track].Length - 7;
                    }
                    else if (calcScanTrackCollisionIndex >= TrackConstants.trackCollision[Race.track].Length - 7)
                    {
                        calcScanTrackCollisionIndex -= TrackConstants.trackCollision[Race.track].Length - 7;
                    }

                    // Tests the quad from this section's corners (+0 to +3) to the next section's
                    // corners (+7 to +10), in the XZ plane.
                    if (pointInQuad(TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 1], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 2], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 3], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 7], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 8], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 9], TrackConstants.trackCollision[Race.track][calcScanTrackCollisionIndex + 10], carPosition.X, carPosition.Z))
                    {
                        trackCollisionIndex = calcScanTrackCollisionIndex;
                        return;
                    }
                }
            }
            // With no match within 20 quads the index is -1. Callers restore a saved index or take
            // a fallback path.
            trackCollisionIndex = -1;
        }

        /// <summary>
        /// Signed turn from angle1 to angle2 wrapped into -π to π. From 3.0 to -3.0 the raw
        /// difference is -6.0, which wraps to about 0.283.
        /// </summary>
        public static float angleDifference(float angle1, float angle2)
        {
            float difference = angle2 - angle1;
            while (difference > MathHelper.Pi)
            {
                difference -= MathHelper.TwoPi;
            }
            while (difference < -MathHelper.Pi)
            {
                difference += MathHelper.TwoPi;
            }
            return difference;
        }

        /// <summary>
        /// Moves the body, then copies its world matrix to the wheels, whose offsetPositionMatrix
        /// places each one at its corner.
        /// </summary>
        public void position(float X, float Y, float Z)
        {
            carModel.position(X, Y, Z);
            setWheelPositions();
        }

        /// <summary>
        /// Relative move of the body, after which the wheels copy its world matrix.
        /// </summary>
        public void move(float X, float Y, float Z)
        {
            carModel.move(X, Y, Z);
            setWheelPositions();
        }

        /// <summary>
        /// Translates the body and resyncs the wheels the same way.
        /// </summary>
        public void translate(float X, float Y, float Z)
        {
            carModel.translate(X, Y, Z);
            setWheelPositions();
        }

        /// <summary>
        /// Each wheel takes the body's world matrix, and its own offset matrix supplies the corner
        /// position.
        /// </summary>
        private void setWheelPositions()
        {
            frontLeftWheel.world = carModel.world;
            frontRightWheel.world = carModel.world;
            backLeftWheel.world = carModel.world;
            backRightWheel.world = carModel.world;
        }

        /// <summary>
        /// A null argument is passed through to carModel.rotate. The wheels then copy all three
        /// resulting angles.
        /// </summary>
        public void rotate(float? pitch, float? yaw, float? roll)
        {
            carModel.rotate(pitch, yaw, roll);
            frontLeftWheel.pitch = carModel.pitch; frontLeftWheel.yaw = carModel.yaw; frontLeftWheel.roll = carModel.roll;
            frontRightWheel.pitch = carModel.pitch; frontRightWheel.yaw = carModel.yaw; frontRightWheel.roll = carModel.roll;
            backLeftWheel.pitch = carModel.pitch; backLeftWheel.yaw = carModel.yaw; backLeftWheel.roll = carModel.roll;
            backRightWheel.pitch = carModel.pitch; backRightWheel.yaw = carModel.yaw; backRightWheel.roll = carModel.roll;
        }

        /// <summary>
        /// Applies the same angle change to the body and each wheel. The wheels' own spin and
        /// steering live in their offsetPitch and offsetYaw.
        /// </summary>
        public void turn(float pitch, float yaw, float roll)
        {
            carModel.turn(pitch, yaw, roll);
            frontLeftWheel.turn(pitch, yaw, roll);
            frontRightWheel.turn(pitch, yaw, roll);
            backLeftWheel.turn(pitch, yaw, roll);
            backRightWheel.turn(pitch, yaw, roll);
        }

        private void getLineIntersection(float line1X1, float line1Y1, float line1X2, float line1Y2, float line2X1, float line2Y1, float line2X2, float line2Y2, out Vector2 lineIntersectionPoint)
        {
            float uA = ((line2X2 - line2X1) * (line1Y1 - line2Y1) - (line2Y2 - line2Y1) * (line1X1 - line2X1)) /
                       ((line2Y2 - line2Y1) * (line1X2 - line1X1) - (line2X2 - line2X1) * (line1Y2 - line1Y1));
            lineIntersectionPoint.X = uA * (line1X2 - line1X1) + line1X1;
            lineIntersectionPoint.Y = uA * (line1Y2 - line1Y1) + line1Y1;
        }

        /// <summary>
        /// Class top speed plus |driftAmount|/5000, times the boost. Class 2 with drift weight 50
        /// and no boost gives 0.135.
        /// </summary>
        private float getTerminalVelocityAfterDrift()
        {
            return (terminalVelocity[Race.CC] + Math.Abs(driftAmount) / 5000) * speedBoost;
        }

        /// <summary>
        /// Draws skid marks and smoke at every wheel, plus sparks for long drifts or doubled skids.
        /// It is skipped in the air and, in qualifying, for cars without a camera.
        /// </summary>
        private void skid(bool doubleSmoke)
        {
            if (Race.qualifyingLap && carIndex >= Camera.activeCameras)
            {
                return;
            }
            if (flyingThroughAirHeight > 0)
            {
                return;
            }

            for (int c = 0; c < 4; c++)
            {
                // Wheels 0 and 1 are the front pair, 2 and 3 the back pair, and even numbers are
                // on the left.
                GameModel wheel = c <= 1 ? (c == 0 ? frontLeftWheel : frontRightWheel) : (c == 2 ? backLeftWheel : backRightWheel);
                Vector3 wheelWorldTranslation = wheel.getWorld().Translation;
                if (c % 2 == 0)
                {
                    // Each wheel adds a mark 0.025 long across its yaw, drawn skidY below the
                    // wheel. Left wheels extend it one way and right wheels the other, and slot
                    // carIndex × 4 + c keeps each wheel's trail separate.
                    Race.addSkidVertices(new Vector3(wheelWorldTranslation.X, wheelWorldTranslation.Y - skidY, wheelWorldTranslation.Z), new Vector3(wheelWorldTranslation.X - (float)(Math.Cos(wheel.yaw) * 0.25f / 10), wheelWorldTranslation.Y - skidY, wheelWorldTranslation.Z + (float)(Math.Sin(wheel.yaw) * 0.25f / 10)), carIndex * 4 + c, carIndex);
                }
                else
                {
                    Race.addSkidVertices(new Vector3(wheelWorldTranslation.X - (float)(Math.Cos(wheel.yaw) * -0.25f / 10), wheelWorldTranslation.Y - skidY, wheelWorldTranslation.Z + (float)(Math.Sin(wheel.yaw) * -0.25f / 10)), new Vector3(wheelWorldTranslation.X, wheelWorldTranslation.Y - skidY, wheelWorldTranslation.Z), carIndex * 4 + c, carIndex);
                }

                // Wheel smoke comes every other global frame, thick when skids are doubled.
                if (Game1.globalAnimationLoopCounter % 2 == 0)
                {
                    Game1.particleEngine.addParticle(doubleSmoke ? Particle.ParticleType.ThickSmoke : Particle.ParticleType.Smoke, wheelWorldTranslation, Vector3.Zero, carIndex);
                }
                // Back wheels add a puff scattered up to 0.04 either side and up to 0.08 below.
                if (c >= 2)
                {
                    Game1.particleEngine.addParticle((driftFrames >= 60 || doubleSmoke) ? Particle.ParticleType.ThickSmoke : Particle.ParticleType.Smoke, new Vector3(wheelWorldTranslation.X + (float)(Game1.random.NextDouble() * 0.8f / 10 - 0.4f / 10), wheelWorldTranslation.Y - (float)(Game1.random.NextDouble() * 0.8f / 10), wheelWorldTranslation.Z + (float)(Game1.random.NextDouble() * 0.8f / 10 - 0.4f / 10)), Vector3.Zero, carIndex);
                }
                if (driftFrames >= 60 || doubleSmoke)
                {
                    Vector3 carMovement = new Vector3(carModel.world.Translation.X - lastX, carModel.world.Translation.Y - lastY, carModel.world.Translation.Z - lastZ);
                    Vector3 leftWheelPosition = carModel.getRelativePosition(-halfAxleTrackBack, -2.2f / 100, -halfWheelBase);
                    // This runs on every wheel pass, so the spark counts repeat four times per
                    // call. Doubled skids give 2 per side. Otherwise the count is (driftFrames -
                    // 50) / 15 capped at 3: none at 60 frames, 1 at 65, 2 at 80 and 3 from 95.
                    for (int c2 = 0; c2 < (doubleSmoke ? 2 : Math.Min((driftFrames - 50) / 15, 3)); c2++)
                    {
                        Game1.particleEngine.addParticle(Particle.ParticleType.Spark, leftWheelPosition, carMovement, carIndex);
                    }

                    Vector3 rightWheelPosition = carModel.getRelativePosition(halfAxleTrackBack, -2.2f / 100, -halfWheelBase);
                    for (int c2 = 0; c2 < (doubleSmoke ? 2 : Math.Min((driftFrames - 50) / 15, 3)); c2++)
                    {
                        Game1.particleEngine.addParticle(Particle.ParticleType.Spark, rightWheelPosition, carMovement, carIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Launches the car into the air once; a call while it is already airborne does nothing.
        /// Speed, drift and boost are cleared, the flight arc starts at π, and a human player's
        /// controller rumbles fully.
        /// </summary>
        public void makeCarFlyThroughAir()
        {
            if (flyingThroughAirHeight == 0)
            {
                avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Annoyed, true);
                speed = 0;
                flyingThroughAirHeight = MathHelper.Pi;
                // Random.Next(2) × 2 - 1 picks -1 or 1, so the car rolls one way or the other at
                // π/32 per frame.
                flyingThroughAirRollChange = MathHelper.Pi / 32 * (Game1.random.Next(2) * 2 - 1);
                currentDrift = 0;
                speedBoost = 1;
                if (playerIndex >= 0)
                {
                    Input.controllerVibrationLeft[Input.playerControllers[playerIndex]] = 1;
                    Input.controllerVibrationRight[Input.playerControllers[playerIndex]] = 1;
                }
            }
        }
    }
}
