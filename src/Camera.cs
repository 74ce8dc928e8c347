/*
 * Builds the view matrix for each player's camera every frame from the game state, and keeps the
 * shared projection matrices and split-screen viewports that the renderer selects from. The static
 * constructor builds every projection and viewport once: normal and mirrored versions, and full,
 * half and quarter screen layouts, each with a title-safe variant. Update runs on each Camera
 * instance and writes its view and rotation only when its index is below the shared activeCameras
 * count. During a race the camera follows followingCar, and the user's saved cameraAngle picks one
 * of three chase offsets. getProjection and getViewport choose from the static sets using
 * activeCameras, the game state and the verticalSplitScreen save setting.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
#endregion
namespace AvatarGrandPrix
{
    public class Camera : GameComponent
    {
        /// <summary>
        /// The three intro views sit on the Z axis at z = -2, 2 and 6, each looking one unit
        /// further along +Z; the Intro branch of Update blends between them.
        /// </summary>
        static readonly Matrix introCamera1 = Matrix.CreateLookAt(new Vector3(0, 0.25f, -2), new Vector3(0, 0, -1), Vector3.Up);
        static readonly Matrix introCamera2 = Matrix.CreateLookAt(new Vector3(0, 0.5f, 2), new Vector3(0, 0, 3), Vector3.Up);
        static readonly Matrix introCamera3 = Matrix.CreateLookAt(new Vector3(0, 0.25f, 6), new Vector3(0, 0, 7), Vector3.Up);
        /// <summary>
        /// Used by Update for any game state that no other branch handles.
        /// </summary>
        static readonly Matrix lookStraightForward = Matrix.CreateLookAt(Vector3.Zero, Vector3.Forward, Vector3.Up);
        static readonly Matrix podiumView = Matrix.CreateLookAt(new Vector3(0, 0.25f, 0), new Vector3(0, 0, 7), Vector3.Up);
        Game game;

        /// <summary>
        /// Shared by all instances. Update skips cameras whose index is not below it. The selectors
        /// treat 1 as full screen, 2 as a two-way split and any other value as quarters.
        /// </summary>
        public static int activeCameras = 0;
        /// <summary>
        /// Same as wideScreenProjection except for a near plane of 1 instead of 0.1; getProjection
        /// returns it for the track overview states.
        /// </summary>
        public static Matrix wideScreenProjectionFromADistance;
        public static Matrix wideScreenProjection;
        public static Matrix wideScreenProjectionMirror;
        public static Matrix twoPlayerSplitScreenVerticalProjection;
        public static Matrix twoPlayerSplitScreenVerticalProjectionMirror;
        public static Matrix twoPlayerSplitScreenHorizontalProjection;
        public static Matrix twoPlayerSplitScreenHorizontalProjectionMirror;

        int index;

        public Matrix view;
        public Car followingCar;

        /// <summary>
        /// The plain viewports are cut from Game1.SW by Game1.SH in the static constructor; halves
        /// and quarters come from integer division by 2.
        /// </summary>
        public static Viewport fullScreenViewport;
        public static Viewport leftViewport;
        public static Viewport rightViewport;
        public static Viewport topViewport;
        public static Viewport bottomViewport;
        public static Viewport topLeftViewport;
        public static Viewport topRightViewport;
        public static Viewport bottomLeftViewport;
        public static Viewport bottomRightViewport;
        /// <summary>
        /// The title-safe set starts from a fixed 1024x576 rectangle at (128, 72), which is
        /// centered in a 1280x720 area whatever Game1.SW and SH hold.
        /// </summary>
        public static Viewport fullScreenViewportSafe;
        public static Viewport leftViewportSafe;
        public static Viewport rightViewportSafe;
        public static Viewport topViewportSafe;
        public static Viewport bottomViewportSafe;
        public static Viewport topLeftViewportSafe;
        public static Viewport topRightViewportSafe;
        public static Viewport bottomLeftViewportSafe;
        public static Viewport bottomRightViewportSafe;

        /// <summary>
        /// Written together with view in Update; every branch that sets it adds a pitch of PiOver2.
        /// </summary>
        public Matrix rotation;

        /// <summary>
        /// 120 up vectors, each turned 3 degrees further around Z: index 0 is (0,1,0), index 30 is
        /// (1,0,0) at 90 degrees, and index 119 is at 357 degrees. Update indexes it with the car's
        /// questionMarkEffect, clamped to 119.
        /// </summary>
        private static Vector3[] questionMarkEffectUpVector = new Vector3[40 * 3];

        static Camera()
        {
            // A negative aspect ratio flips the image horizontally for mirror mode. 8/9 fits one
            // half of a 16:9 screen split side by side, and 16/4.5 fits one half split top and
            // bottom.
            wideScreenProjectionFromADistance = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 16.0f / 9.0f, 1f, 1000f);
            wideScreenProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 16.0f / 9.0f, 0.1f, 1000f);
            wideScreenProjectionMirror = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), -16.0f / 9.0f, 0.1f, 1000f);
            twoPlayerSplitScreenVerticalProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 8f / 9, 0.1f, 1000f);
            twoPlayerSplitScreenVerticalProjectionMirror = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), -8f / 9, 0.1f, 1000f);
            twoPlayerSplitScreenHorizontalProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), 16f / 4.5f, 0.1f, 1000f);
            twoPlayerSplitScreenHorizontalProjectionMirror = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), -16f / 4.5f, 0.1f, 1000f);

            // Example with SW = 1280 and SH = 720: the left and right halves are 640x720 at X = 0
            // and X = 640. The top and bottom halves are 1280x360. Each quarter is 640x360.
            fullScreenViewport.X = 0;
            fullScreenViewport.Y = 0;
            fullScreenViewport.Width = Game1.SW;
            fullScreenViewport.Height = Game1.SH;
            fullScreenViewport.MinDepth = 0.0f;
            fullScreenViewport.MaxDepth = 1.0f;
            leftViewport = fullScreenViewport;
            leftViewport.Width /= 2;
            rightViewport = leftViewport;
            // Setting X to the half width starts the right half where the left half ends.
            rightViewport.X = rightViewport.Width;
            topViewport = fullScreenViewport;
            topViewport.Height /= 2;
            bottomViewport = topViewport;
            bottomViewport.Y = topViewport.Height;
            topLeftViewport = leftViewport;
            topLeftViewport.Height /= 2;
            topRightViewport = rightViewport;
            topRightViewport.Height /= 2;
            bottomLeftViewport = topLeftViewport;
            // The quarter height equals the top half's height, so the bottom row starts directly
            // under the top row.
            bottomLeftViewport.Y = bottomLeftViewport.Height;
            bottomRightViewport = topRightViewport;
            bottomRightViewport.Y = bottomRightViewport.Height;

            fullScreenViewportSafe.X = 128;
            fullScreenViewportSafe.Y = 72;
            fullScreenViewportSafe.Width = 1024;
            fullScreenViewportSafe.Height = 576;
            fullScreenViewportSafe.MinDepth = 0.0f;
            fullScreenViewportSafe.MaxDepth = 1.0f;
            leftViewportSafe = fullScreenViewportSafe;
            leftViewportSafe.Width /= 2;
            rightViewportSafe = leftViewportSafe;
            // 640 = 128 + 1024 / 2, the horizontal midpoint of the safe rectangle.
            rightViewportSafe.X = 1024 / 2 + 128;
            topViewportSafe = fullScreenViewportSafe;
            topViewportSafe.Height /= 2;
            bottomViewportSafe = topViewportSafe;
            // 360 = 72 + 576 / 2, the vertical midpoint of the safe rectangle; the bottom quarters
            // reuse it.
            bottomViewportSafe.Y = 360;
            topLeftViewportSafe = leftViewportSafe;
            topLeftViewportSafe.Height /= 2;
            topRightViewportSafe = rightViewportSafe;
            topRightViewportSafe.Height /= 2;
            bottomLeftViewportSafe = topLeftViewportSafe;
            bottomLeftViewportSafe.Y = 360;
            bottomRightViewportSafe = topRightViewportSafe;
            bottomRightViewportSafe.Y = 360;

            // The angle is i * 3 degrees, so the 120 entries cover 0 to 357 degrees.
            for (int i = 0; i < 40 * 3; i++)
                questionMarkEffectUpVector[i] = new Vector3((float)Math.Sin(MathHelper.ToRadians(i * 3)), (float)Math.Cos(MathHelper.ToRadians(i * 3)), 0);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Camera(Game game, Vector3 position, Vector3 target, int index) : base(game)
        {
            this.game = game;
            this.index = index;
        }

        /// <summary>
        /// Each frame, picks the branch from Game1.gameState. Cameras at or above activeCameras
        /// keep their last view and rotation; base.Update still runs for them.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (index < activeCameras)
            {
                if (Game1.gameState == GameState.Race && followingCar != null)
                {
                    // True only after the race has started, for a player-driven car (playerIndex
                    // >= 0), while unpaused (paused == -1), and while the look-back input is held.
                    // That input is the left trigger if a signed-in gamer has BrakeWithButtons
                    // set, and B otherwise, including when no gamer is signed in.
                    bool lookingBack = Race.raceStarted && followingCar.playerIndex >= 0 && Game1.paused == -1 && (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[followingCar.playerIndex])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[followingCar.playerIndex])].GameDefaults.BrakeWithButtons ? Input.stateLeftTrigger(false, followingCar.playerIndex) : Input.stateB(false, followingCar.playerIndex));
                    // In test drive mode, the step at progress 1302 advances once the player looks
                    // back while no message is showing (counter 0).
                    if (Tournament.tournamentType == Tournament.TournamentType.TestDrive && followingCar.testDriveProgress == 1302 && Game1.message.counter == 0)
                        if (lookingBack)
                            followingCar.testDriveProgress++;
                    float dWidth;
                    // For the first 200 loop ticks, dWidth rises from -3 to 0 along
                    // sin(c*pi/400)*3 - 3, so the chase offset starts wider and settles. At c =
                    // 100 it is about -0.88; outside that range it is 0.
                    if (Game1.animationLoopCounter >= 0 && Game1.animationLoopCounter < 200)
                        dWidth = (float)(Math.Sin(Game1.animationLoopCounter * Math.PI / 400) * 3) - 3;
                    else
                        dWidth = 0;
                    // Applies the drift (divided by 150 for cameraAngle 0, else 100) and the
                    // negated air roll to the car before its model is read. The call after
                    // rotation passes the opposite arguments, so both must change together.
                    followingCar.turn(0f, followingCar.driftAmount / (Game1.playerStorage[Input.playerControllers[index]].playerSaveData.cameraAngle == 0 ? 150 : 100), -followingCar.flyingThroughAirRoll);
                    Vector3 currentModelTranslation = followingCar.carModel.world.Translation;
                    float angle = 0;
                    // Ramps from 0 to 1 over 50 ticks after the race ends; for example, a counter
                    // of 25 gives 0.5. It lowers and pulls in the offsets below.
                    if (followingCar.endOfRaceCounter > 0)
                        angle = Math.Min(followingCar.endOfRaceCounter / 50f, 1);
                    if (Game1.playerStorage[Input.playerControllers[index]].playerSaveData.cameraAngle == 0)
                    {
                        // While airborne before the finish, angle reuses the roll as sin(roll)/2
                        // to shift the camera height and distance.
                        if (followingCar.endOfRaceCounter == 0 && followingCar.flyingThroughAirRoll != 0)
                            angle = (float)Math.Sin(followingCar.flyingThroughAirRoll) / 2;
                        // After the finish the offset circles the car: x = sin(t/80)*0.7 and z =
                        // cos(t/80) times the chase distance. At t = 0 this is straight behind,
                        // with -0.4, or +0.4 while looking back.
                        Vector3 cameraPosition = followingCar.carModel.getRelativePosition((float)Math.Sin(followingCar.endOfRaceCounter / 80f) * 0.7f, 0.25f - dWidth / 2 - angle * 0.07f, (float)Math.Cos(followingCar.endOfRaceCounter / 80f) * ((lookingBack ? 0.4f : -0.4f) + dWidth - angle * 0.3f));
                        currentModelTranslation.Y += 0.25f - angle * 0.25f;
                        if (followingCar.endOfRaceCounter == 0)
                        {
                            // Before the finish, the camera height is held between 0.08 below and
                            // 0.12 above the raised target point.
                            if (cameraPosition.Y - currentModelTranslation.Y < -0.08)
                                cameraPosition.Y = currentModelTranslation.Y - 0.08f;
                            else if (cameraPosition.Y - currentModelTranslation.Y > 0.12)
                                cameraPosition.Y = currentModelTranslation.Y + 0.12f;
                        }
                        // The up vector comes from the table, so a nonzero questionMarkEffect
                        // rolls the view.
                        view = Matrix.CreateLookAt(cameraPosition, currentModelTranslation, questionMarkEffectUpVector[Math.Min(followingCar.questionMarkEffect, questionMarkEffectUpVector.Length - 1)]);
                    }
                    else if (Game1.playerStorage[Input.playerControllers[index]].playerSaveData.cameraAngle == 1)
                    {
                        // cameraAngle 1 uses a chase distance of 0.7 and a height of 0.18; any
                        // other value falls through to a distance of 2 and a height of 0.6.
                        currentModelTranslation.Y += 0.14f - angle * 0.14f;
                        view = Matrix.CreateLookAt(followingCar.carModel.getRelativePosition((float)Math.Sin(followingCar.endOfRaceCounter / 80f) * 0.7f, 0.18f - dWidth / 2, (float)Math.Cos(followingCar.endOfRaceCounter / 80f) * ((lookingBack ? 0.7f : -0.7f) + dWidth)), currentModelTranslation, questionMarkEffectUpVector[Math.Min(followingCar.questionMarkEffect, questionMarkEffectUpVector.Length - 1)]);
                    }
                    else
                    {
                        currentModelTranslation.Y += 0.5f - angle * 0.5f;
                        view = Matrix.CreateLookAt(followingCar.carModel.getRelativePosition((float)Math.Sin(followingCar.endOfRaceCounter / 80f) * 0.7f, 0.6f - dWidth / 2 - angle * 0.42f, (float)Math.Cos(followingCar.endOfRaceCounter / 80f) * ((lookingBack ? 2 : -2) + dWidth + angle * 1.3f)), currentModelTranslation, questionMarkEffectUpVector[Math.Min(followingCar.questionMarkEffect, questionMarkEffectUpVector.Length - 1)]);
                    }
                    // Yaw adds Pi when looking back and subtracts the orbit angle. Pitch and roll
                    // are scaled by (|t%80 - 40| - 20)/20, which is 1 at t = 0 and -1 at t = 40,
                    // and they are negated while looking back.
                    rotation = Matrix.CreateFromYawPitchRoll(followingCar.carModel.yaw + (lookingBack ? MathHelper.Pi : 0) - followingCar.endOfRaceCounter / 80f, followingCar.carModel.pitch * (lookingBack ? -1 : 1) * ((Math.Abs(followingCar.endOfRaceCounter % 80 - 40) - 20) / 20) + MathHelper.PiOver2, -followingCar.carModel.roll * (lookingBack ? -1 : 1) * ((Math.Abs(followingCar.endOfRaceCounter % 80 - 40) - 20) / 20));
                    followingCar.turn(0f, -followingCar.driftAmount / (Game1.playerStorage[Input.playerControllers[index]].playerSaveData.cameraAngle == 0 ? 150 : 100), followingCar.flyingThroughAirRoll);
                }
                else if (Game1.gameState == GameState.Intro)
                {
                    if (Game1.animationLoopCounter < 450)
                    {
                        // The weights (450-c)/150 and (c-300)/150 always sum to 1. At c = 375 each
                        // is 0.5, and at c = 450 the view is fully introCamera2. The matrices are
                        // blended element by element.
                        view = introCamera1 * (float)(450 - Game1.animationLoopCounter) / 150f + introCamera2 * (float)(Game1.animationLoopCounter - 300) / 150f;
                        rotation = Matrix.CreateFromYawPitchRoll(0f, MathHelper.PiOver2, 0f);
                    }
                    else if (Game1.animationLoopCounter < 600)
                    {
                        view = introCamera2 * (float)(600 - Game1.animationLoopCounter) / 150f + introCamera3 * (float)(Game1.animationLoopCounter - 450) / 150f;
                        rotation = Matrix.CreateFromYawPitchRoll(0f, MathHelper.PiOver2, 0f);
                    }
                    else if (Game1.animationLoopCounter < 750)
                    {
                        // From tick 600 to 750 the camera moves from z = 6 by (c-600)/65, about
                        // 2.3 in total. Its target swings in x along a sine that peaks at 1 at
                        // tick 675. From tick 750 on the view is left unchanged.
                        view = Matrix.CreateLookAt(new Vector3(0, 0.25f, (float)(Game1.animationLoopCounter - 600) / 65 + 6), new Vector3((float)Math.Sin((Game1.animationLoopCounter - 600) * Math.PI / 150), 0, 7), Vector3.Up);
                        // The yaw turns from 0 to Pi across the same 150 ticks.
                        rotation = Matrix.CreateFromYawPitchRoll((Game1.animationLoopCounter - 600) * MathHelper.Pi / 150, MathHelper.PiOver2, 0f);
                    }
                }
                else if (Game1.gameState == 1 || Game1.gameState == GameState.RaceResults || Game1.gameState == 6)
                {
                    // Bobs the overview camera by at most 1/3 unit, completing one cycle every 720
                    // global ticks.
                    float dHeight = (float)(Math.Sin(MathHelper.ToRadians(Game1.globalAnimationLoopCounter / 2)) / 3);
                    // The first active track model in order 0 to 7 picks the fixed overview shot;
                    // if none is active, the view is left unchanged.
                    if (Game1.trackModels[0].active)
                        view = Matrix.CreateLookAt(new Vector3(34.22f, 31.45f + dHeight, 35), new Vector3(-50.93f, -23.85f + dHeight, 11.23f), Vector3.Up);
                    else if (Game1.trackModels[1].active)
                        view = Matrix.CreateLookAt(new Vector3(10.25f, 16.4f + dHeight, -28.35f), new Vector3(-9.2f, 0.35f + dHeight, -3.2f), Vector3.Up);
                    else if (Game1.trackModels[2].active)
                        view = Matrix.CreateLookAt(new Vector3(65, 12.1f + dHeight, 13.2f), new Vector3(16.7f, -1 + dHeight, 0), Vector3.Up);
                    else if (Game1.trackModels[3].active)
                        view = Matrix.CreateLookAt(new Vector3(22.75f, 15.7f + dHeight, 23.65f), new Vector3(-10.25f, -22.5f + dHeight, 1.6f), Vector3.Up);
                    else if (Game1.trackModels[4].active)
                        view = Matrix.CreateLookAt(new Vector3(-30.3f, 4.95f + dHeight, 48.4f), new Vector3(23.8f, -6.25f + dHeight, 17.55f), Vector3.Up);
                    else if (Game1.trackModels[5].active)
                        view = Matrix.CreateLookAt(new Vector3(30.06f, 20.62f + dHeight, -20.75f), new Vector3(-2.0f, 4.37f + dHeight, -2.32f), Vector3.Up);
                    else if (Game1.trackModels[6].active)
                        view = Matrix.CreateLookAt(new Vector3(35.45f, 13.9f + dHeight, 44.05f), new Vector3(-27.4f, -29.35f + dHeight, -1.1f), Vector3.Up);
                    else if (Game1.trackModels[7].active)
                        view = Matrix.CreateLookAt(new Vector3(-48.05f, 50.9f + dHeight, -9.8f), new Vector3(-15.45f, 9.6f + dHeight, 1.35f), Vector3.Up);
                }
                else if (Game1.gameState == 7)
                    view = podiumView;
                else
                    view = lookStraightForward;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Same as getProjection(false), so mirror mode is applied.
        /// </summary>
        public static Matrix getProjection()
        {
            return getProjection(false);
        }

        /// <summary>
        /// The overview states take precedence and ignore mirror mode. The mirrored matrices are
        /// used only during a race with Race.mirrorMode set and doNotFlipProjection false.
        /// </summary>
        public static Matrix getProjection(bool doNotFlipProjection)
        {
            if (Game1.gameState == 1 || Game1.gameState == GameState.RaceResults || Game1.gameState == 6)
                return wideScreenProjectionFromADistance;
            else if (Game1.gameState == GameState.Race && Race.mirrorMode && !doNotFlipProjection)
            {
                if (activeCameras == 2)
                {
                    if (!Game1.mainStorage.gameSaveData.verticalSplitScreen)
                        return twoPlayerSplitScreenHorizontalProjectionMirror;
                    else
                        return twoPlayerSplitScreenVerticalProjectionMirror;
                }
                else
                    return wideScreenProjectionMirror;
            }
            else
            {
                if (activeCameras == 2)
                {
                    if (!Game1.mainStorage.gameSaveData.verticalSplitScreen)
                        return twoPlayerSplitScreenHorizontalProjection;
                    else
                        return twoPlayerSplitScreenVerticalProjection;
                }
                else
                    return wideScreenProjection;
            }
        }

        /// <summary>
        /// Any activeCameras value other than 1 or 2, including 0, uses the quarters. With two
        /// cameras every index except 0 gets the second half, and with quarters every index above 2
        /// gets the bottom right.
        /// </summary>
        public static Viewport getViewport(int index, bool useTitleSafe)
        {
            if (!useTitleSafe)
            {
                if (activeCameras == 1)
                    return fullScreenViewport;
                else if (activeCameras == 2)
                {
                    if (Game1.mainStorage.gameSaveData.verticalSplitScreen)
                        return index == 0 ? leftViewport : rightViewport;
                    else
                        return index == 0 ? topViewport : bottomViewport;
                }
                else
                {
                    if (index == 0)
                        return topLeftViewport;
                    else if (index == 1)
                        return topRightViewport;
                    else if (index == 2)
                        return bottomLeftViewport;
                    else
                        return bottomRightViewport;
                }
            }
            else
            {
                if (activeCameras == 1)
                    return fullScreenViewportSafe;
                else if (activeCameras == 2)
                {
                    if (Game1.mainStorage.gameSaveData.verticalSplitScreen)
                        return index == 0 ? leftViewportSafe : rightViewportSafe;
                    else
                        return index == 0 ? topViewportSafe : bottomViewportSafe;
                }
                else
                {
                    if (index == 0)
                        return topLeftViewportSafe;
                    else if (index == 1)
                        return topRightViewportSafe;
                    else if (index == 2)
                        return bottomLeftViewportSafe;
                    else
                        return bottomRightViewportSafe;
                }
            }
        }
    }
}
