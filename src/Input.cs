/*
 * Turns the four gamepads into game input and keeps track of which physical controller belongs to
 * which player seat. Once per frame, setKeyboardAndGamePadStates polls every pad into currentGP
 * and moves the old reading into previousGP; every state and amount query then reads those
 * snapshots. A query's singlePress flag turns a held input into a one-frame press by comparing the
 * two snapshots. The playerControllers array maps player slots to controller numbers. The join and
 * remove methods edit it and flag the matching avatar and Game1.playerStorage entries active or
 * inactive. Sign-in and sign-out events refresh the per-controller gamer picture and avatar.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarGrandPrix
{
    /// <summary>
    /// Two index spaces meet here: a player slot is a position in playerControllers, and a
    /// controller index is a physical pad 0 to 3; methods taking playerIndex translate slot to
    /// controller through playerControllers before touching any per-controller array.
    /// </summary>
    sealed class Input
    {
        /// <summary>
        /// Stick axes are compared against plus or minus this value, so a stick must be pushed
        /// about two thirds of the way in one direction before it counts as a directional press.
        /// </summary>
        private const float leftThumbstickCutOffPoint = 0.65f;
        private const float rightThumbstickCutOffPoint = 0.65f;
        /// <summary>
        /// Triggers report 0 to 1, so half pull is the point at which a trigger counts as pressed.
        /// </summary>
        private const float leftTriggerCutOffPoint = 0.5f;
        private const float rightTriggerCutOffPoint = 0.5f;
      
        /// <summary>
        /// Indexed by controller. Before the first poll both arrays hold default states, so nothing
        /// reads as pressed; since GamePadState is a struct, copying current into previous keeps an
        /// independent snapshot.
        /// </summary>
        private static GamePadState[] currentGP = new GamePadState[4];
        private static GamePadState[] previousGP = new GamePadState[4];
        /// <summary>
        /// Per-controller rumble strengths that callers raise; each poll sends them to the pad and
        /// then lets them fade.
        /// </summary>
        public static float[] controllerVibrationLeft = new float[4];
        public static float[] controllerVibrationRight = new float[4];
        /// <summary>
        /// Slot to controller map; -1 marks an empty slot. Filled slots stay packed at the front
        /// because joins take the first empty slot and removals shift later slots down.
        /// </summary>
        public static int[] playerControllers = { -1, -1, -1, -1 };
        /// <summary>
        /// Indexed by controller; a null picture makes getGamerPicture fall back to the silhouette.
        /// </summary>
        private static Texture2D[] gamerPictures = new Texture2D[4];
        /// <summary>
        /// One avatar per controller, not per slot, created once in the static constructor and only
        /// toggled active and reassigned afterwards.
        /// </summary>
        public static Avatar[] avatars = new Avatar[4];
        private static bool[] hasAvatar = new bool[4];
        /// <summary>
        /// Fallback picture for a controller with no gamer picture stored.
        /// </summary>
        private static Texture2D silhouette;

        /// <summary>
        /// Runs on the first use of Input, so Program.game and its content manager must already
        /// exist by then.
        /// </summary>
        static Input()
        {
            for (int i = 0; i < 4; i++)
            {
                // Each avatar starts inactive and stays registered as a game component; joining
                // flips active on instead of creating a new one.
                avatars[i] = new Avatar(Program.game, 0, null);
                avatars[i].active = false;
                Program.game.Components.Add(avatars[i]);
            }

            silhouette = Program.game.Content.Load<Texture2D>("images\\silhouette");

            // The handlers below keep pictures, avatars and storage in step with profile changes
            // for the life of the program.
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedIn += new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedInEventArgs>(gamerSignedIn);
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs>(gamerSignedOut);
        } 

        /// <summary>
        /// Accepts only 0 to 3; anything else, including the -1 of an empty slot, throws, so
        /// callers passing playerControllers[slot] need that slot to be filled.
        /// </summary>
        public static PlayerIndex intToPlayerIndex(int controller)
        {
            switch (controller)
            {
                case 0:
                    return PlayerIndex.One;
                case 1:
                    return PlayerIndex.Two;
                case 2:
                    return PlayerIndex.Three;
                case 3:
                    return PlayerIndex.Four;
                default:
                    throw new Exception("BS: Attempted to read player index of primary controller before it was assigned.");
            }
        }

        /// <summary>
        /// Inverse of intToPlayerIndex, used to turn a signed-in gamer's PlayerIndex into an index
        /// for the per-controller arrays.
        /// </summary>
        public static int playerIndexToInt(PlayerIndex playerIndex)
        {
            switch (playerIndex)
            {
                case PlayerIndex.One:
                    return 0;
                case PlayerIndex.Two:
                    return 1;
                case PlayerIndex.Three:
                    return 2;
                case PlayerIndex.Four:
                    return 3;
                default:
                    throw new Exception("BS: Attempted to read player index of primary controller before it was assigned.");
            }
        }

        /// <summary>
        /// Returns the controller in slot 0 and throws while slot 0 is empty.
        /// </summary>
        public static PlayerIndex getPrimaryController()
        {
            return intToPlayerIndex(playerControllers[0]);
        }

        /// <summary>
        /// Keyed by the controller the gamer signed in on, whether or not that controller holds a
        /// player slot.
        /// </summary>
        private static void gamerSignedIn(object sender, Microsoft.Xna.Framework.GamerServices.SignedInEventArgs e)
        {
            gamerPictures[playerIndexToInt(e.Gamer.PlayerIndex)] = e.Gamer.GetProfile().GamerPicture;
            hasAvatar[playerIndexToInt(e.Gamer.PlayerIndex)] = e.Gamer.Avatar.IsValid;

            // A valid profile avatar is loaded from its description; otherwise the controller gets
            // a random avatar, and hasAvatar records which case applied.
            if (hasAvatar[playerIndexToInt(e.Gamer.PlayerIndex)])
            {
                avatars[playerIndexToInt(e.Gamer.PlayerIndex)].setAvatar(e.Gamer.Avatar.Description);
            }
            else
            {
                avatars[playerIndexToInt(e.Gamer.PlayerIndex)].newRandom();
            }

            //refresh storage for other active players of this controller
            for (int i = 0; i < 4; i++)
            {
                // Storage is reset only when the signing-in controller currently sits in a player
                // slot, so signing in on an idle pad leaves storage alone.
                if (playerControllers[i] == playerIndexToInt(e.Gamer.PlayerIndex))
                {
                    Game1.playerStorage[playerIndexToInt(e.Gamer.PlayerIndex)].resetStorage();
                }
            }
        }

        /// <summary>
        /// Undoes gamerSignedIn for that controller: the picture falls back to the silhouette, the
        /// avatar becomes random and storage stops being active.
        /// </summary>
        private static void gamerSignedOut(object sender, Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs e)
        {
            gamerPictures[playerIndexToInt(e.Gamer.PlayerIndex)] = null;
            avatars[playerIndexToInt(e.Gamer.PlayerIndex)].newRandom();
            hasAvatar[playerIndexToInt(e.Gamer.PlayerIndex)] = false;
            Game1.playerStorage[playerIndexToInt(e.Gamer.PlayerIndex)].active = false;
        }

        /// <summary>
        /// Takes a player slot. If no gamer is signed in on that slot's controller it returns a
        /// numbered default, for example slot 0 gives "Player 1". An empty slot throws inside
        /// intToPlayerIndex.
        /// </summary>
        public static string getGamerTag(int playerIndex)
        {
            Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[intToPlayerIndex(playerControllers[playerIndex])];

            if (gamer == null)
            {
                return "Player " + (playerIndex + 1);
            }
            else
            {
                return gamer.Gamertag;
            }
        }

        /// <summary>
        /// Takes a player slot and resolves it to its controller; the silhouette is returned
        /// whenever no picture is stored for that controller.
        /// </summary>
        public static Texture2D getGamerPicture(int playerIndex)
        {
            if (gamerPictures[playerControllers[playerIndex]] != null)
            {
                return gamerPictures[playerControllers[playerIndex]];
            }
            else
            {
                return silhouette;
            }
        }

        /// <summary>
        /// Slot-based lookup; the slot must hold a controller, since -1 is not a valid array index.
        /// </summary>
        public static Avatar getAvatar(int playerIndex)
        {
            return avatars[playerControllers[playerIndex]];
        }

        /// <summary>
        /// Returns the raw description bytes of the avatar currently on the slot's controller,
        /// whether it came from a profile or was randomly generated.
        /// </summary>
        public static byte[] getAvatarDescription(int playerIndex)
        {
            return avatars[playerControllers[playerIndex]].avatarDescription.Description;
        }

        /// <summary>
        /// True only if the slot's controller signed in with a valid profile avatar; random avatars
        /// report false.
        /// </summary>
        public static bool playerHasAvatar(int playerIndex)
        {
            return hasAvatar[playerControllers[playerIndex]];
        }

        /// <summary>
        /// Called while players may join. It picks at most one controller per call, the
        /// lowest-numbered pad that pressed Start this frame and is not already seated, and puts it
        /// in the first empty slot. It returns true only when a slot was filled; when all four
        /// slots are full, nothing changes.
        /// </summary>
        public static bool detectControllerJoiningGame()
        {
            int controllerID = -1;

            // Each branch needs a fresh Start press (singlePress true) so that holding Start does
            // not retrigger, and needs the controller to be absent from all four slots so that a
            // seated pad cannot take a second slot.
            if (stateStartController(true, 0) &&
                playerControllers[0] != 0 &&
                playerControllers[1] != 0 &&
                playerControllers[2] != 0 &&
                playerControllers[3] != 0)
            {
                controllerID = 0;
            }
            else if (stateStartController(true, 1) &&
                playerControllers[0] != 1 &&
                playerControllers[1] != 1 &&
                playerControllers[2] != 1 &&
                playerControllers[3] != 1)
            {
                controllerID = 1;
            }
            else if (stateStartController(true, 2) &&
                playerControllers[0] != 2 &&
                playerControllers[1] != 2 &&
                playerControllers[2] != 2 &&
                playerControllers[3] != 2)
            {
                controllerID = 2;
            }
            else if (stateStartController(true, 3) &&
                playerControllers[0] != 3 &&
                playerControllers[1] != 3 &&
                playerControllers[2] != 3 &&
                playerControllers[3] != 3)
            {
                controllerID = 3;
            }

            if (controllerID != -1)
            {
                // Scanning from slot 0 means the new player takes the lowest free seat, for
                // example [1, -1, -1, -1] plus controller 3 gives [1, 3, -1, -1].
                for (int i = 0; i < Input.playerControllers.Length; i++)
                {
                    if (Input.playerControllers[i] == -1)
                    {
                        Input.playerControllers[i] = controllerID;
                        Input.avatars[controllerID].active = true;
                        // The avatar's camera is the slot number, tying the controller's avatar to
                        // that player's seat.
                        Input.avatars[controllerID].camera = i;

                        // Without a signed-in profile, only a notice is shown to the new slot and
                        // storage is not reset; with one, that controller's storage is reset for
                        // the new session.
                        if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Input.intToPlayerIndex(controllerID)] == null)
                        {
                            Game1.message.setMessage("You are not Signed In!", "The controller you are using does not have a profile signed in so", "your personal data will not be saved. You can sign in at any time to", "activate saving.", "OK", "", i, true, true);
                        }
                        else
                        {
                            Game1.playerStorage[controllerID].resetStorage();
                        }

                        // Returning right after the first empty slot is filled stops the same
                        // controller from being placed in several slots.
                        return true;
                    }
                }
            }

            // Reached when no controller newly pressed Start or when every slot is taken.
            return false;
        }

        /// <summary>
        /// Empties slots and deactivates their controller's storage and avatar without packing the
        /// array, so with exceptFirst true slot 0 keeps its controller and the rest become -1.
        /// </summary>
        public static void clearControllersInGame(bool exceptFirst)
        {
            // Starting at 1 skips slot 0, which preserves the primary controller that
            // getPrimaryController reads.
            for (int i = exceptFirst ? 1 : 0; i < playerControllers.Length; i++)
            {
                if (playerControllers[i] != -1)
                {
                    Game1.playerStorage[playerControllers[i]].active = false;
                    avatars[playerControllers[i]].active = false;
                    playerControllers[i] = -1;
                }
            }
        }

        /// <summary>
        /// The slot must hold a controller. Its storage and avatar are deactivated first, while
        /// playerControllers still points at it, and then later slots shift down to keep the array
        /// packed.
        /// </summary>
        public static void removeControllerFromGame(int playerIndex)
        {
            Game1.playerStorage[playerControllers[playerIndex]].active = false;
            avatars[playerControllers[playerIndex]].active = false;

            // Example: [2, 0, 3, -1] with slot 1 removed becomes [2, 3, -1, -1] after the shift
            // and the clear below.
            for (int i = playerIndex; i < 3; i++)
            {
                playerControllers[i] = playerControllers[i + 1];
            }

            // The last slot has nothing after it to copy from, so it is emptied directly.
            playerControllers[3] = -1;

            // Shifted players change slot number, so every seated avatar's camera is reassigned to
            // match its new slot; in the example, controller 3's avatar moves from camera 2 to 1.
            for (int i = 0; i < playerControllers.Length; i++)
            {
                if (playerControllers[i] != -1)
                {
                    Input.avatars[playerControllers[i]].camera = i;
                }
            }
        }

        /// <summary>
        /// Must run once per frame before any state or amount query. Running it twice in a frame
        /// would make previous equal current and hide single presses, and each call also fades
        /// vibration one step.
        /// </summary>
        public static void setKeyboardAndGamePadStates()
        {
            for (int i = 0; i < 4; i++)
            {
                // Saving the old snapshot before polling is what lets singlePress spot the frame a
                // button goes down.
                previousGP[i] = currentGP[i];
            }

            currentGP[0] = GamePad.GetState(PlayerIndex.One);
            currentGP[1] = GamePad.GetState(PlayerIndex.Two);
            currentGP[2] = GamePad.GetState(PlayerIndex.Three);
            currentGP[3] = GamePad.GetState(PlayerIndex.Four);

            int controllerIndex = 0;

            for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
            {
                // The current strength goes out before the fade, so a value set this frame rumbles
                // at full strength once; from then on it drops by 0.02 per call and stops at 0,
                // for example 0.5 reaches 0 after 25 calls.
                GamePad.SetVibration(playerIndex, controllerVibrationLeft[controllerIndex], controllerVibrationRight[controllerIndex]);

                if (controllerVibrationLeft[controllerIndex] > 0)
                {
                    controllerVibrationLeft[controllerIndex] = Math.Max(controllerVibrationLeft[controllerIndex] - 0.02f, 0);
                }
                if (controllerVibrationRight[controllerIndex] > 0)
                {
                    controllerVibrationRight[controllerIndex] = Math.Max(controllerVibrationRight[controllerIndex] - 0.02f, 0);
                }

                controllerIndex++;
            }
        }

        /// <summary>
        /// Shorthand for the any-controller form, passing -1.
        /// </summary>
        public static bool stateA(bool singlePress)
        {
            return stateA(singlePress, -1);
        }

        /// <summary>
        /// With -1 it checks all four pads, seated or not, and is true if any qualifies; otherwise
        /// playerIndex is a slot and only that slot's controller is checked.
        /// </summary>
        public static bool stateA(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.A))
                    {
                        // With singlePress true, a button held over from the previous frame does
                        // not count, so only the first frame of a press is true; with false, every
                        // held frame is true.
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.A))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                // Same test as the loop for one controller; the slot must hold a controller.
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.A) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.A));
            }
        }

        /// <summary>
        /// Same slot or -1 rules and press test as stateA, for the B button.
        /// </summary>
        public static bool stateB(bool singlePress)
        {
            return stateB(singlePress, -1);
        }

        public static bool stateB(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.B))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.B))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.B) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.B));
            }
        }

        /// <summary>
        /// Same rules as stateA, for the X button.
        /// </summary>
        public static bool stateX(bool singlePress)
        {
            return stateX(singlePress, -1);
        }

        public static bool stateX(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.X))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.X))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.X) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.X));
            }
        }

        /// <summary>
        /// Same rules as stateA, for the Y button.
        /// </summary>
        public static bool stateY(bool singlePress)
        {
            return stateY(singlePress, -1);
        }

        public static bool stateY(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Y))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.Y))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Y) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Y));
            }
        }

        /// <summary>
        /// Same rules as stateA, for the left bumper.
        /// </summary>
        public static bool stateLeftShoulder(bool singlePress)
        {
            return stateLeftShoulder(singlePress, -1);
        }

        public static bool stateLeftShoulder(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.LeftShoulder))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.LeftShoulder))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftShoulder) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftShoulder));
            }
        }

        /// <summary>
        /// Same rules as stateA, for the right bumper.
        /// </summary>
        public static bool stateRightShoulder(bool singlePress)
        {
            return stateRightShoulder(singlePress, -1);
        }

        public static bool stateRightShoulder(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.RightShoulder))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.RightShoulder))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightShoulder) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightShoulder));
            }
        }

        /// <summary>
        /// Any-controller check. A trigger is pressed once its value reaches
        /// leftTriggerCutOffPoint.
        /// </summary>
        public static bool stateLeftTrigger(bool singlePress)
        {
           for (int i = 0; i < 4; i++)
            {
                if (amountLeftTriggerController(i) >= leftTriggerCutOffPoint)
                {
                    // A single press needs the previous value below the cutoff, for example 0.3
                    // then 0.6 fires once and 0.6 then 0.8 does not.
                    if (!singlePress || amountLeftTriggerController(i, true) < leftTriggerCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slot-only form: unlike the button overloads there is no -1 case here, so use the
        /// single-argument overload to check all pads.
        /// </summary>
        public static bool stateLeftTrigger(bool singlePress, int playerIndex)
        {
            return (amountLeftTriggerPlayer(playerIndex) >= leftTriggerCutOffPoint && (!singlePress || amountLeftTriggerPlayer(playerIndex, true) < leftTriggerCutOffPoint));
        }

        /// <summary>
        /// Any-controller right trigger check using rightTriggerCutOffPoint, with the same
        /// single-press rule as the left trigger.
        /// </summary>
        public static bool stateRightTrigger(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightTriggerController(i) >= rightTriggerCutOffPoint)
                {
                    if (!singlePress || amountRightTriggerController(i, true) < rightTriggerCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slot-only form for the right trigger; pass a filled slot, not -1.
        /// </summary>
        public static bool stateRightTrigger(bool singlePress, int playerIndex)
        {
            return (amountRightTriggerPlayer(playerIndex) >= rightTriggerCutOffPoint && (!singlePress || amountRightTriggerPlayer(playerIndex, true) < rightTriggerCutOffPoint));
        }

        /// <summary>
        /// Shorthand for the any-controller Start check.
        /// </summary>
        public static bool stateStart(bool singlePress)
        {
            return stateStart(singlePress, -1);
        }

        /// <summary>
        /// Same rules as stateA, for Start.
        /// </summary>
        public static bool stateStart(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Start))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.Start))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Start) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Start));
            }
        }

        /// <summary>
        /// Addresses a physical controller directly rather than a slot, which is what lets
        /// detectControllerJoiningGame test pads that have no slot yet.
        /// </summary>
        public static bool stateStartController(bool singlePress, int controllerIndex)
        {
            return currentGP[controllerIndex].IsButtonDown(Buttons.Start) && (!singlePress || !previousGP[controllerIndex].IsButtonDown(Buttons.Start));
        }

        /// <summary>
        /// Shorthand for the any-controller Back check.
        /// </summary>
        public static bool stateBack(bool singlePress)
        {
            return stateBack(singlePress, -1);
        }

        /// <summary>
        /// Same rules as stateA, for Back.
        /// </summary>
        public static bool stateBack(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.Back))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.Back))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Back) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.Back));
            }
        }

        /// <summary>
        /// Shorthand for the any-controller D-pad up check.
        /// </summary>
        public static bool stateDPadUp(bool singlePress)
        {
            return stateDPadUp(singlePress, -1);
        }

        /// <summary>
        /// Same rules as stateA, for D-pad up.
        /// </summary>
        public static bool stateDPadUp(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadUp))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadUp))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadUp) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadUp));
            }
        }

        public static bool stateDPadDown(bool singlePress)
        {
            return stateDPadDown(singlePress, -1);
        }

        /// <summary>
        /// Same rules as stateA, for D-pad down.
        /// </summary>
        public static bool stateDPadDown(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadDown))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadDown))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadDown) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadDown));
            }
        }

        public static bool stateDPadLeft(bool singlePress)
        {
            return stateDPadLeft(singlePress, -1);
        }

        /// <summary>
        /// Same rules as stateA, for D-pad left.
        /// </summary>
        public static bool stateDPadLeft(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadLeft))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadLeft))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadLeft) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadLeft));
            }
        }

        public static bool stateDPadRight(bool singlePress)
        {
            return stateDPadRight(singlePress, -1);
        }

        /// <summary>
        /// Same rules as stateA, for D-pad right.
        /// </summary>
        public static bool stateDPadRight(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.DPadRight))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.DPadRight))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadRight) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.DPadRight));
            }
        }

        /// <summary>
        /// Up is a positive Y reading at or beyond the cutoff; a single press needs the previous Y
        /// below it, for example 0.4 then 0.7 fires once.
        /// </summary>
        public static bool stateLeftThumbstickUp(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickYController(i) >= leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickYController(i, true) < leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slot-only form for stick up; there is no -1 case here.
        /// </summary>
        public static bool stateLeftThumbstickUp(bool singlePress, int playerIndex)
        {
            return (amountLeftThumbstickYPlayer(playerIndex) >= leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickYPlayer(playerIndex, true) < leftThumbstickCutOffPoint));
        }

        /// <summary>
        /// Down mirrors up with negative values: Y must reach -0.65 or lower, and a single press
        /// needs the previous Y above -0.65.
        /// </summary>
        public static bool stateLeftThumbstickDown(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickYController(i) <= -leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickYController(i, true) > -leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool stateLeftThumbstickDown(bool singlePress, int playerIndex)
        {
            return (amountLeftThumbstickYPlayer(playerIndex) <= -leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickYPlayer(playerIndex, true) > -leftThumbstickCutOffPoint));
        }

        /// <summary>
        /// Left is a negative X reading, using the same mirrored threshold as down.
        /// </summary>
        public static bool stateLeftThumbstickLeft(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickXController(i) <= -leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickXController(i, true) > -leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool stateLeftThumbstickLeft(bool singlePress, int playerIndex)
        {
            return (amountLeftThumbstickXPlayer(playerIndex) <= -leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickXPlayer(playerIndex, true) > -leftThumbstickCutOffPoint));
        }

        /// <summary>
        /// Right is a positive X reading at or beyond the cutoff.
        /// </summary>
        public static bool stateLeftThumbstickRight(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountLeftThumbstickXController(i) >= leftThumbstickCutOffPoint)
                {
                    if (!singlePress || amountLeftThumbstickXController(i, true) < leftThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool stateLeftThumbstickRight(bool singlePress, int playerIndex)
        {
            return (amountLeftThumbstickXPlayer(playerIndex) >= leftThumbstickCutOffPoint && (!singlePress || amountLeftThumbstickXPlayer(playerIndex, true) < leftThumbstickCutOffPoint));
        }

        /// <summary>
        /// Clicking the left stick in, not tilting it; follows the same slot or -1 rules as stateA.
        /// </summary>
        private static bool stateLeftThumbstick(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.LeftStick))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.LeftStick))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftStick) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.LeftStick));
            }
        }

        /// <summary>
        /// Merges D-pad and left stick so either can drive menu movement; with singlePress, a fresh
        /// press on either source is enough.
        /// </summary>
        public static bool movingUp(bool singlePress, int playerIndex)
        {
            //if the player pressed any of the up buttons
            return (stateDPadUp(singlePress, playerIndex) || stateLeftThumbstickUp(singlePress, playerIndex));
        }

        /// <summary>
        /// Same merge of D-pad and left stick as movingUp, for the down direction.
        /// </summary>
        public static bool movingDown(bool singlePress, int playerIndex)
        {
            //if the player pressed any of the down buttons
            return (stateDPadDown(singlePress, playerIndex) || stateLeftThumbstickDown(singlePress, playerIndex));
        }

        /// <summary>
        /// Same merge of D-pad and left stick as movingUp, for the left direction.
        /// </summary>
        public static bool movingLeft(bool singlePress, int playerIndex)
        {
            //if the player pressed any of the left buttons
            return (stateDPadLeft(singlePress, playerIndex) || stateLeftThumbstickLeft(singlePress, playerIndex));
        }

        /// <summary>
        /// Same merge of D-pad and left stick as movingUp, for the right direction.
        /// </summary>
        public static bool movingRight(bool singlePress, int playerIndex)
        {
            //if the player pressed any of the right buttons
            return (stateDPadRight(singlePress, playerIndex) || stateLeftThumbstickRight(singlePress, playerIndex));
        }

        /// <summary>
        /// Right stick versions repeat the left stick logic with rightThumbstickCutOffPoint; the
        /// single-argument forms check all four pads.
        /// </summary>
        public static bool stateRightThumbstickUp(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickYController(i) >= rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickYController(i, true) < rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool stateRightThumbstickUp(bool singlePress, int playerIndex)
        {
            return (amountRightThumbstickYPlayer(playerIndex) >= rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickYPlayer(playerIndex, true) < rightThumbstickCutOffPoint));
        }

        public static bool stateRightThumbstickDown(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickYController(i) <= -rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickYController(i, true) > -rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slot-only form; down is Y at or below -0.65 with the mirrored single-press test.
        /// </summary>
        public static bool stateRightThumbstickDown(bool singlePress, int playerIndex)
        {
            return (amountRightThumbstickYPlayer(playerIndex) <= -rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickYPlayer(playerIndex, true) > -rightThumbstickCutOffPoint));
        }

        public static bool stateRightThumbstickLeft(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickXController(i) <= -rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickXController(i, true) > -rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slot-only form; left is X at or below -0.65.
        /// </summary>
        public static bool stateRightThumbstickLeft(bool singlePress, int playerIndex)
        {
            return (amountRightThumbstickXPlayer(playerIndex) <= -rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickXPlayer(playerIndex, true) > -rightThumbstickCutOffPoint));
        }

        public static bool stateRightThumbstickRight(bool singlePress)
        {
            for (int i = 0; i < 4; i++)
            {
                if (amountRightThumbstickXController(i) >= rightThumbstickCutOffPoint)
                {
                    if (!singlePress || amountRightThumbstickXController(i, true) < rightThumbstickCutOffPoint)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool stateRightThumbstickRight(bool singlePress, int playerIndex)
        {
            return (amountRightThumbstickXPlayer(playerIndex) >= rightThumbstickCutOffPoint && (!singlePress || amountRightThumbstickXPlayer(playerIndex, true) < rightThumbstickCutOffPoint));
        }

        /// <summary>
        /// Right stick click, with the same slot or -1 rules as stateA.
        /// </summary>
        public static bool stateRightThumbstick(bool singlePress, int playerIndex)
        {
            if (playerIndex == -1)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (currentGP[i].IsButtonDown(Buttons.RightStick))
                    {
                        if (!singlePress || !previousGP[i].IsButtonDown(Buttons.RightStick))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightStick) && (!singlePress || !previousGP[playerControllers[playerIndex]].IsButtonDown(Buttons.RightStick));
            }
        }

        /// <summary>
        /// Raw stick value from -1 to 1 for a slot's controller, read from the current snapshot.
        /// </summary>
        public static float amountLeftThumbstickXPlayer(int playerIndex)
        {
            return amountLeftThumbstickXPlayer(playerIndex, false);
        }

        /// <summary>
        /// The previous flag picks the snapshot from before the last poll; comparing the two gives
        /// the single-press tests. The slot must hold a controller.
        /// </summary>
        private static float amountLeftThumbstickXPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Left.X;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].ThumbSticks.Left.X;
            }
        }

        private static float amountLeftThumbstickXController(int controllerIndex)
        {
            return amountLeftThumbstickXController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed twin of the slot reader, used by the any-controller loops so that
        /// unseated pads can be read too.
        /// </summary>
        private static float amountLeftThumbstickXController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[controllerIndex].ThumbSticks.Left.X;
            }
            else
            {
                return currentGP[controllerIndex].ThumbSticks.Left.X;
            }
        }

        private static float amountLeftThumbstickYPlayer(int playerIndex)
        {
            return amountLeftThumbstickYPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-based Y reader; positive values mean up, as the stick-up checks assume.
        /// </summary>
        private static float amountLeftThumbstickYPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Left.Y;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].ThumbSticks.Left.Y;
            }
        }

        private static float amountLeftThumbstickYController(int controllerIndex)
        {
            return amountLeftThumbstickYController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed Y reader used by the any-controller stick loops.
        /// </summary>
        private static float amountLeftThumbstickYController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[controllerIndex].ThumbSticks.Left.Y;
            }
            else
            {
                return currentGP[controllerIndex].ThumbSticks.Left.Y;
            }
        }

        /// <summary>
        /// Raw right stick X from -1 to 1 for a slot's controller.
        /// </summary>
        public static float amountRightThumbstickXPlayer(int playerIndex)
        {
            return amountRightThumbstickXPlayer(playerIndex, false);
        }

        private static float amountRightThumbstickXPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Right.X;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].ThumbSticks.Right.X;
            }
        }

        private static float amountRightThumbstickXController(int controllerIndex)
        {
            return amountRightThumbstickXController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed right stick X reader.
        /// </summary>
        private static float amountRightThumbstickXController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[controllerIndex].ThumbSticks.Right.X;
            }
            else
            {
                return currentGP[controllerIndex].ThumbSticks.Right.X;
            }
        }

        private static float amountRightThumbstickYPlayer(int playerIndex)
        {
            return amountRightThumbstickYPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-based right stick Y reader.
        /// </summary>
        private static float amountRightThumbstickYPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[playerControllers[playerIndex]].ThumbSticks.Right.Y;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].ThumbSticks.Right.Y;
            }
        }

        private static float amountRightThumbstickYController(int controllerIndex)
        {
            return amountRightThumbstickYController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed right stick Y reader.
        /// </summary>
        private static float amountRightThumbstickYController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[controllerIndex].ThumbSticks.Right.Y;
            }
            else
            {
                return currentGP[controllerIndex].ThumbSticks.Right.Y;
            }
        }

        /// <summary>
        /// Raw left trigger pull from 0 to 1 for a slot's controller, current frame.
        /// </summary>
        public static float amountLeftTriggerPlayer(int playerIndex)
        {
            return amountLeftTriggerPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-based left trigger reader with optional previous snapshot.
        /// </summary>
        private static float amountLeftTriggerPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[playerControllers[playerIndex]].Triggers.Left;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].Triggers.Left;
            }
        }

        private static float amountLeftTriggerController(int controllerIndex)
        {
            return amountLeftTriggerController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed left trigger reader used by the any-controller trigger loop.
        /// </summary>
        private static float amountLeftTriggerController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[controllerIndex].Triggers.Left;
            }
            else
            {
                return currentGP[controllerIndex].Triggers.Left;
            }
        }

        /// <summary>
        /// Raw right trigger pull from 0 to 1 for a slot's controller, current frame.
        /// </summary>
        public static float amountRightTriggerPlayer(int playerIndex)
        {
            return amountRightTriggerPlayer(playerIndex, false);
        }

        /// <summary>
        /// Slot-based right trigger reader with optional previous snapshot.
        /// </summary>
        private static float amountRightTriggerPlayer(int playerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[playerControllers[playerIndex]].Triggers.Right;
            }
            else
            {
                return currentGP[playerControllers[playerIndex]].Triggers.Right;
            }
        }

        private static float amountRightTriggerController(int controllerIndex)
        {
            return amountRightTriggerController(controllerIndex, false);
        }

        /// <summary>
        /// Controller-indexed right trigger reader used by the any-controller trigger loop.
        /// </summary>
        private static float amountRightTriggerController(int controllerIndex, bool previous)
        {
            if (previous)
            {
                return previousGP[controllerIndex].Triggers.Right;
            }
            else
            {
                return currentGP[controllerIndex].Triggers.Right;
            }
        }
    }
}
