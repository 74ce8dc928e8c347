/*
 * Holds the game's static lookup tables and shared global state (text for tracks, menus and CPU
 * cars, car colour shades, storage, cameras, models, counters), and runs the end-of-tournament
 * podium screen. goToPodium switches gameState to 7, shows only the track-7 and podium models,
 * places avatars by final standing, records wins, best times and best grand prix finishes,
 * advances the orientation unlock, saves, and starts the idle animations and podium music.
 * updatePodium then runs each frame: it triggers timed celebration animations and, once Start or A
 * is pressed, counts through a 128-frame fade before returning to the title screen. drawPodium
 * uses a second counter to cycle the captions while the first one drives the fade-out, and the
 * small helpers at the end format values for the statistics screens.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Static field initializers run in textual order, so this array must stay above menuItems,
        /// which reads trackNames[0] to trackNames[7] while it is built; moved below, those reads
        /// would fail inside the type initializer.
        /// </summary>
        public static readonly string[] trackNames = new string[] { "Mountain Mile", "Retro Run", "Desert Dash", "Speedway Circuit", "Sandy Straights", "Rocky Road", "Racecourse Challenge", "Rainbow Raceway" };
        /// <summary>
        /// Indexed by car slot 0 to 7. drawPodium uses these labels for any podium racer in slot 4
        /// or above, or in a slot with no controller assigned.
        /// </summary>
        private static readonly string[] CPUCarColours = new string[8] { "CPU Red", "CPU Blue", "CPU Green", "CPU Yellow", "CPU Purple", "CPU Orange", "CPU Aqua", "CPU White" };
        /// <summary>
        /// Menu titles indexed by menu number, with empty strings where a number has no title;
        /// index 14 is STATISTICS, the number goToStatisticsMenu passes to backToTitleScreen.
        /// </summary>
        private static readonly string[] menuNames = new string[] { "MAIN MENU", "SELECT TRACK", "SELECT RACE TYPE", "", "QUICK RACE SETTINGS", "", "OPTIONS", "SELECT GRAND PRIX TYPE", "", "SELECT TIME TRIAL TYPE", "", "CONTROLS", "SELECT GRAND PRIX RACE SPEED", "SELECT TIME TRIAL RACE SPEED", "STATISTICS" };
        /// <summary>
        /// One flat array of menu labels and their help lines, grouped per menu and padded with
        /// empty strings so each group lines up at fixed offsets (the first group is nine labels
        /// followed by nine descriptions). Inserting or deleting a non-empty entry shifts every
        /// entry after it, so any change must keep the padding counts the same.
        /// </summary>
        private static readonly string[] menuItems = new string[] { "Quick Race (1 - 4 Players)", "Grand Prix (1 - 4 Players)", "Time Trial (1 Player)", "Test Drive", "Options", "Controls", "Statistics", "", "",

        "Start a single or multiplayer quick race", "Start a single or multiplayer grand prix tournament", "Start a single player time trial tournament", "Start a short tutorial on how to play the game", "Change audio settings and screen layout", "View the in-race controls", "View tons of statistics for your racing career", "", "",

        "1 - " + trackNames[0], "2 - " + trackNames[1], "3 - " + trackNames[2], "4 - " + trackNames[3], "5 - " + trackNames[4], "6 - " + trackNames[5], "7 - " + trackNames[6], "8 - " + trackNames[7], "Return to Main Menu", "", "", "", "", "", "", "", "",

        "Return to the main menu",

        "Normal", "Mirror", "Reverse", "Reverse Mirror", "Return to Main Menu", "", "", "", "", "", "", "", "", "Return to the main menu",

        "", "", "", "", "Race Again", "Change Track", "Return to Main Menu", "", "", "", "", "", "", "Race the same track with the same players again", "Race a different track with the same players", "Return to the main menu",

        "", "", "", "", "", "",

        "Next", "CPU cars", "Power Ups", "Starting Grid", "No. of Laps", "Speed", "Return to Main Menu", "", "", "Proceed to track selection", "Change the quality of the CPU cars", "Turn power ups on or off", "Set the positions of the cars on the starting grid", "Set the number of laps in the race", "Set the speed of the race", "Return to the main menu", "", "", "Start Race", "Return to Main Menu",

        "", "", "", "", "", "", "", "Start the race from the qualifying grid positions", "Return to the main menu.",

        "", "", "", "", "", "", "", "Music Volume", "Sound FX Volume", "In-Race Music", "2 Player Splitscreen", "Recalibrate Screen", "Return to Main Menu", "", "", "", "Set the volume of the music", "Set the volume of the sound effects", "Whether music is played during a race", "Whether the screen is split horizontally or vertically in 2 player mode", "Recalibrate the screen area that is visible on your TV", "Return to the main menu",

        "", "", "", "Normal Grand Prix", "Mirror Grand Prix", "Reverse Grand Prix", "Reverse Mirror Grand Prix", "Return to Main Menu", "", "", "", "", "", "", "", "", "Return to the main menu",

        "", "", "", "", "Next Race", "Return to Main Menu", "", "", "", "", "", "", "", "Move onto the next race in the tournament", "Return to the main menu",

        "", "", "", "", "", "", "", "Normal Time Trial", "Mirror Time Trial", "Reverse Time Trial", "Reverse Mirror Time Trial", "Return to Main Menu", "", "", "", "", "", "", "", "", "Return to the main menu",

        "", "", "", "", "Retry Race", "Return to Main Menu", "", "", "", "", "", "", "", "Retry the last race", "Return to the main menu",

        "", "", "", "", "", "", "", "Return to Main Menu", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",

        "50cc", "100cc", "150cc", "Return to Main Menu", "", "", "", "", "", "", "", "", "Return to the main menu",

        "", "", "", "", "", "50cc", "100cc", "150cc", "Return to Main Menu", "", "", "", "", "", "", "", "", "Return to the main menu",

        "", "", "", "", "", "Type", "Player", "Orientation", "Speed", "Return to Main Menu", "", "", "", "", "", "", "", "", "", "", "", "", "" };
        /// <summary>
        /// Nine names: the whole screen, the four halves used in two-player split screen, and the
        /// four quadrants.
        /// </summary>
        private static readonly string[] splitScreenAreas = new string[] { "Whole Screen", "Left Splitscreen", "Right Splitscreen", "Top Splitscreen", "Bottom Splitscreen", "Top-Left Splitscreen", "Top-Right Splitscreen", "Bottom-Left Splitscreen", "Bottom-Right Splitscreen" };
        /// <summary>
        /// Full-strength colour per car slot. carColours and lightCarColours below are the same
        /// hues blended about halfway and three quarters of the way towards white; for example slot
        /// 0 goes 255,0,0 then 255,128,128 then 255,192,192. Slot 7 is white in all three tables.
        /// </summary>
        private static readonly Color[] darkCarColours = new Color[8] { new Color(255, 0, 0), new Color(0, 0, 255), new Color(0, 255, 0), new Color(255, 255, 0), new Color(255, 0, 255), new Color(255, 128, 0), new Color(0, 255, 255), Color.White };
        private static readonly Color[] carColours = new Color[8] { new Color(255, 128, 128), new Color(128, 128, 255), new Color(128, 255, 128), new Color(255, 255, 128), new Color(255, 128, 255), new Color(255, 192, 128), new Color(128, 255, 255), Color.White };
        private static readonly Color[] lightCarColours = new Color[8] { new Color(255, 192, 192), new Color(192, 192, 255), new Color(192, 255, 192), new Color(255, 255, 192), new Color(255, 192, 255), new Color(255, 224, 192), new Color(192, 255, 255), Color.White };
        /// <summary>
        /// Gold, silver and bronze for places 1 to 3, then white. drawPodium indexes this by a
        /// zero-based place from 0 to 2.
        /// </summary>
        private static readonly Color[] racePositionColours = new Color[8] { new Color(239, 241, 26), new Color(208, 208, 208), new Color(206, 103, 41), Color.White, Color.White, Color.White, Color.White, Color.White };
        private static readonly Vector2 mapIconCentre = new Vector2(6, 6);

        ///BEGIN STORAGE///

        public static Storage[] playerStorage = new Storage[4]; //player storage for up to 4 players

        ///END STORAGE///

        ///BEGIN COLOURS///

        //colours based on controller buttons
        public static Color buttonAColour = new Color(192, 255, 128);
        public static Color buttonBColour = new Color(255, 128, 128);
        public static Color buttonXColour = new Color(128, 192, 255);
        public static Color buttonYColour = new Color(255, 255, 128);

        ///END COLOURS///

        ///BEGIN CAMERAS///

        public static Camera[] cameras = new Camera[4]; //cameras for up to 4 players (used in multiplayer)

        ///END CAMERAS///

        ///BEGIN GAME WORLD MODELS///

        public static GameModel[] trackModels = new GameModel[TrackConstants.totalTracks]; //track models for each track
        public static GameModel[] trackModelSkies = new GameModel[TrackConstants.totalTracks]; //track sky models for each track
        public static GameModel[] trackModelShadows = new GameModel[TrackConstants.totalTracks]; //track shadow models for each track
        /// <summary>
        /// Indexed by car slot. drawPodium treats slots 0 to 3 as possible human players and slots
        /// 4 to 7 as always CPU.
        /// </summary>
        public static Car[] cars = new Car[8]; //kart racers

        ///END GAME WORLD MODELS///

        ///BEGIN MAP RELATED TEXTURES///

        public static Texture2D[] raceMaps = new Texture2D[TrackConstants.totalTracks]; //map textures based on each track's outline
        private static Texture2D[] overheadTrackImages = new Texture2D[TrackConstants.totalTracks]; //overhead track images for displaying in the menu

        ///END MAP RELATED TEXTURES///

        ///BEGIN MENU RELATED VARIABLES///

        private static int previousTitleScreenMenu = 0;
        /// <summary>
        /// goToPodium sets this to 7 for the podium screen.
        /// </summary>
        public static int gameState = -10; //variable storing the current game state
        public static int paused = -1; //stores the controller number of the player paused. '-1' indicates unpaused.

        ///END MENU RELATED VARIABLES///

        ///BEGIN MARKETPLACE TEXTURES///

        public static Texture2D[] raceNotOfferedTextures = new Texture2D[8];
        public static Texture2D[] raceTrialOfferedTextures = new Texture2D[8];
        public static Texture2D[] raceFullOfferedTextures = new Texture2D[8];

        ///END MARKETPLACE TEXTURES///

        ///BEGIN GENERAL GAME FUNCTION RELATED VARIABLES///

        public static long globalAnimationLoopCounter = 0;
        /// <summary>
        /// On the podium this counts frames for the animation timeline and doubles as the exit
        /// timer: updatePodium jumps it to 1000000000 when the player leaves, and values above that
        /// drive the fade.
        /// </summary>
        public static long animationLoopCounter = 0;
        /// <summary>
        /// Never jumped like animationLoopCounter, so the caption cycle in drawPodium keeps running
        /// smoothly through the exit fade.
        /// </summary>
        private static long animationLoopCounter2 = 0;

        ///END GENERAL GAME FUNCTION RELATED VARIABLES///

        ///BEGIN OTHER VARIABLES///

        private static int[] readyToRace = new int[4]; //stores the ready status of up to 4 players
        /// <summary>
        /// One shared generator; updatePodium draws from it every frame to vary the avatars' idle
        /// gestures.
        /// </summary>
        public static Random random = new Random();

        ///END OTHER VARIABLES///


        public static void goToPodium()
        {
            gameState = 7;
            // Resets both counters so the timed events in updatePodium (frame 10, frames 20 to 60,
            // then beyond) start from the beginning.
            animationLoopCounter = animationLoopCounter2 = 0;

            // Everything is switched off first, so only the models of track index 7 and the podium
            // stay visible.
            GameModel.deactivateAllModels();
            trackModels[7].active = true;
            trackModelSkies[7].active = true;
            trackModelShadows[7].active = true;
            podium.active = true;

            // Forces a single full-screen view even if the race before used split screen.
            Camera.activeCameras = 1;

            //position and orientate cars
            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                // Inverts tournamentPositions, which holds a 1-based place per car slot, into
                // slot-per-place: if tournamentPositions[2] is 1 then orderedRacers[0] becomes 2.
                // The positions must form a permutation of 1 to 8, otherwise a place would keep
                // the default slot 0 or the index would fall outside the array.
                int[] orderedRacers = new int[8];
                for (int a = 0; a < 8; a++)
                {
                    orderedRacers[Tournament.tournamentPositions[a] - 1] = a;
                }
                for (int a = 0; a < 8; a++)
                {
                    cars[a].avatar.active = true;
                }
                // Places 1, 2 and 3 stand on podium steps at falling heights (y 0.316, 0.249,
                // 0.182), with second to one side of the winner and third to the other.
                cars[orderedRacers[0]].avatar.avatarWorldTranslation = new Vector3(0f, 0.316f, 1.03f);
                cars[orderedRacers[1]].avatar.avatarWorldTranslation = new Vector3(0.18f, 0.249f, 1.03f);
                cars[orderedRacers[2]].avatar.avatarWorldTranslation = new Vector3(-0.18f, 0.182f, 1.03f);
                // Places 4 to 8 stand at ground height nearer the camera side, spread left and
                // right.
                cars[orderedRacers[3]].avatar.avatarWorldTranslation = new Vector3(-0.02f, -0.025f, 0.32f);
                cars[orderedRacers[4]].avatar.avatarWorldTranslation = new Vector3(-0.16f, -0.025f, 0.39f);
                cars[orderedRacers[5]].avatar.avatarWorldTranslation = new Vector3(-0.26f, -0.025f, 0.44f);
                cars[orderedRacers[6]].avatar.avatarWorldTranslation = new Vector3(0.11f, -0.025f, 0.36f);
                cars[orderedRacers[7]].avatar.avatarWorldTranslation = new Vector3(0.22f, -0.025f, 0.38f);
                // The three podium finishers are turned half a turn (yaw pi) relative to the five
                // standing below, who keep yaw 0.
                for (int a = 0; a < 3; a++)
                {
                    cars[orderedRacers[a]].avatar.pitch = 0f;
                    cars[orderedRacers[a]].avatar.yaw = (float)Math.PI;
                    cars[orderedRacers[a]].avatar.roll = 0f;
                }
                for (int a = 3; a < 8; a++)
                {
                    cars[orderedRacers[a]].avatar.pitch = 0f;
                    cars[orderedRacers[a]].avatar.yaw = 0f;
                    cars[orderedRacers[a]].avatar.roll = 0f;
                }
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
            {
                // A time trial has a single racer, so only slot 0's avatar is shown, on the
                // winner's step.
                for (int a = 0; a < 8; a++)
                {
                    cars[a].avatar.active = a == 0;
                }
                cars[0].avatar.avatarWorldTranslation = new Vector3(0f, 0.316f, 1.03f);
                cars[0].avatar.pitch = 0f;
                cars[0].avatar.yaw = (float)Math.PI;
                cars[0].avatar.roll = 0f;
            }

            // Counts assigned controllers. Later loops treat players as slots 0 to numPlayers-1,
            // so they rely on assigned controllers filling the first entries of playerControllers
            // without gaps.
            int numPlayers = 0;
            for (int a = 0; a < 4; a++)
            {
                if (Input.playerControllers[a] != -1)
                    numPlayers++;
            }
            if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
            {
                // Reaching the podium in a time trial always counts as a win: once globally and
                // once for each signed-in player, under the current speed class and orientation.
                mainStorage.gameSaveData.TTTournamentsWonByPlayer[Race.CC][Race.orientation]++;
                for (int a = 0; a < numPlayers; a++)
                {
                    playerStorage[Input.playerControllers[a]].playerSaveData.TTTournamentsWon[Race.CC][Race.orientation]++;
                }
            }
            else if (Tournament.tournamentPositions[0] == 1 || (numPlayers >= 2 && Tournament.tournamentPositions[1] == 1) || (numPlayers >= 3 && Tournament.tournamentPositions[2] == 1) || (numPlayers >= 4 && Tournament.tournamentPositions[3] == 1))
            {
                mainStorage.gameSaveData.GPTournamentsWonByPlayer[Race.CC][Race.orientation]++;
            }
            // Each human slot that finished first also gets the win added to its own player
            // record.
            for (int a = 0; a < numPlayers; a++)
            {
                if (Tournament.tournamentPositions[a] == 1)
                {
                    playerStorage[Input.playerControllers[a]].playerSaveData.GPTournamentsWon[Race.CC][Race.orientation]++;
                }
            }

            if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
            {
                // A lower total time is better. The strict comparison leaves an equal existing
                // record and its holder in place. The global record is credited to the gamer tag
                // of slot 0.
                if (Tournament.totalTimeTrialTime < mainStorage.gameSaveData.TTBestTotalTime[Race.CC][Race.orientation])
                {
                    mainStorage.gameSaveData.TTBestTotalTime[Race.CC][Race.orientation] = Tournament.totalTimeTrialTime;
                    mainStorage.gameSaveData.TTBestTotalTimeWhen[Race.CC][Race.orientation] = DateTime.Now;
                    mainStorage.gameSaveData.TTBestTotalTimeWho[Race.CC][Race.orientation] = Input.getGamerTag(0);
                }
                for (int a = 0; a < numPlayers; a++)
                {
                    // Every player in a time trial shares the one total time, so each player
                    // record is compared against that same value.
                    if (Tournament.totalTimeTrialTime < playerStorage[Input.playerControllers[a]].playerSaveData.TTBestTotalTime[Race.CC][Race.orientation])
                    {
                        playerStorage[Input.playerControllers[a]].playerSaveData.TTBestTotalTime[Race.CC][Race.orientation] = Tournament.totalTimeTrialTime;
                        playerStorage[Input.playerControllers[a]].playerSaveData.TTBestTotalTimeWhen[Race.CC][Race.orientation] = DateTime.Now;
                    }
                }
            }
            else
            {
                for (int a = 0; a < numPlayers; a++)
                {
                    // A lower place is better, and an equal place is broken by higher points.
                    // Since every human is checked in turn, the global record ends up with the
                    // best of them, and on an exact tie the earlier slot keeps it.
                    if (Tournament.tournamentPositions[a] < mainStorage.gameSaveData.GPBestPosition[Race.CC][Race.orientation]
                        || (Tournament.tournamentPositions[a] == mainStorage.gameSaveData.GPBestPosition[Race.CC][Race.orientation]
                            && Tournament.tournamentPoints[a] > mainStorage.gameSaveData.GPBestPositionPoints[Race.CC][Race.orientation]))
                    {
                        mainStorage.gameSaveData.GPBestPosition[Race.CC][Race.orientation] = Tournament.tournamentPositions[a];
                        mainStorage.gameSaveData.GPBestPositionPoints[Race.CC][Race.orientation] = Tournament.tournamentPoints[a];
                        mainStorage.gameSaveData.GPBestPositionWhen[Race.CC][Race.orientation] = DateTime.Now;
                        mainStorage.gameSaveData.GPBestPositionWho[Race.CC][Race.orientation] = Input.getGamerTag(a);
                    }
                }
                for (int a = 0; a < numPlayers; a++)
                {
                    if (Tournament.tournamentPositions[a] < playerStorage[Input.playerControllers[a]].playerSaveData.GPBestPosition[Race.CC][Race.orientation]
                        || (Tournament.tournamentPositions[a] == playerStorage[Input.playerControllers[a]].playerSaveData.GPBestPosition[Race.CC][Race.orientation]
                            && Tournament.tournamentPoints[a] > playerStorage[Input.playerControllers[a]].playerSaveData.GPBestPositionPoints[Race.CC][Race.orientation]))
                    {
                        playerStorage[Input.playerControllers[a]].playerSaveData.GPBestPosition[Race.CC][Race.orientation] = Tournament.tournamentPositions[a];
                        playerStorage[Input.playerControllers[a]].playerSaveData.GPBestPositionPoints[Race.CC][Race.orientation] = Tournament.tournamentPoints[a];
                        playerStorage[Input.playerControllers[a]].playerSaveData.GPBestPositionWhen[Race.CC][Race.orientation] = DateTime.Now;
                    }
                }
            }

            // mirrorAndReverseUnlocked holds the orientation that must be won next. It only
            // advances when the current race uses that exact orientation, so orientations unlock
            // in sequence and winning an earlier one again shows no message. After Reverse Mirror
            // none of the message branches match, but the value still moves to orientation + 1.
            if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial && mainStorage.gameSaveData.mirrorAndReverseUnlocked == Race.orientation)
            {
                if (Race.orientation == (int)Race.RaceOrientations.Normal)
                {
                    message.setMessage("Mirror Unlocked!", "Well done!", "You have won the time trial and unlocked", "mirror mode!", "OK", "", 0, true, true);
                }
                else if (Race.orientation == (int)Race.RaceOrientations.Mirror)
                {
                    message.setMessage("Reverse Unlocked!", "Well done!", "You have won the mirror time trial and unlocked", "reverse mode!", "OK", "", 0, true, true);
                }
                else if (Race.orientation == (int)Race.RaceOrientations.Reverse)
                {
                    message.setMessage("Reverse Mirror Unlocked!", "Well done!", "You have won the reverse time trial and unlocked", "reverse mirror mode!", "OK", "", 0, true, true);
                }
                mainStorage.gameSaveData.mirrorAndReverseUnlocked = Race.orientation + 1;
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix && mainStorage.gameSaveData.mirrorAndReverseUnlocked == Race.orientation)
            {
                // In a grand prix the unlock needs any human slot to finish in the top three;
                // otherwise nothing changes.
                if (Tournament.tournamentPositions[0] <= 3 || (numPlayers >= 2 && Tournament.tournamentPositions[1] <= 3) || (numPlayers >= 3 && Tournament.tournamentPositions[2] <= 3) || (numPlayers >= 4 && Tournament.tournamentPositions[3] <= 3))
                {
                    if (Race.orientation == (int)Race.RaceOrientations.Normal)
                    {
                        message.setMessage("Mirror Unlocked!", "Well done!", "You have come in the top three of the grand prix", "and unlocked mirror mode!", "OK", "", 0, true, true);
                    }
                    else if (Race.orientation == (int)Race.RaceOrientations.Mirror)
                    {
                        message.setMessage("Reverse Unlocked!", "Well done!", "You have come in the top three of the mirror grand prix", "and unlocked reverse mode!", "OK", "", 0, true, true);
                    }
                    else if (Race.orientation == (int)Race.RaceOrientations.Reverse)
                    {
                        message.setMessage("Reverse Mirror Unlocked!", "Well done!", "You have come in the top three of the reverse grand prix", "and unlocked reverse mirror mode!", "OK", "", 0, true, true);
                    }
                    mainStorage.gameSaveData.mirrorAndReverseUnlocked = Race.orientation + 1;
                }
            }

            // Runs after every statistic and unlock above has been updated, so a single save
            // captures all of them.
            Storage.performSave(false);

            // All eight avatars get the idle loop, including the seven hidden in a time trial.
            for (int a = 0; a < cars.Length; a++)
            {
                cars[a].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Idle1, true);
            }
            Audio.playSong(podiumSong, true);
        }

        private static void updatePodium()
        {
            animationLoopCounter++;
            animationLoopCounter2++;
            // Rebuilt every frame from tournamentPositions. In a time trial only entry 0 is
            // filled, and only entry 0 is read below.
            int[] orderedRacers = new int[8];
            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                for (int a = 0; a < 8; a++)
                {
                    orderedRacers[Tournament.tournamentPositions[a] - 1] = a;
                }
            }
            else
            {
                orderedRacers[0] = 0;
            }
            // At frame 10 the winner celebrates; in a grand prix second place also waves and third
            // claps.
            if (animationLoopCounter == 10)
            {
                cars[orderedRacers[0]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.CelebrateFull, true);
                if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    cars[orderedRacers[1]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.WaveFull, true);
                    cars[orderedRacers[2]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Clap, true);
                }
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix && animationLoopCounter > 10 && animationLoopCounter <= 60 && animationLoopCounter % 10 == 0)
            {
                cars[orderedRacers[animationLoopCounter / 10 + 1]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Clap, true);
            }
            else if (animationLoopCounter > 60)
            {
                for (int a = 0; a < (Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 8 : 1); a++)
                {
                    if (random.Next(2) == 0)
                    {
                        cars[orderedRacers[a]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.WaveFull, false);
                    }
                    else
                    {
                        if (a == 0)
                            cars[orderedRacers[a]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.CelebrateFull, false);
                        else
                            cars[orderedRacers[a]].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Clap, false);
                    }
                }
            }

            // Start or A (the calls are made with argument 0) jumps the counter to the 1000000000
            // sentinel and begins the exit. The guard stops further presses during the fade from
            // restarting it.
            if (animationLoopCounter < 1000000000)
            {
                if (Input.stateStart(true, 0) || Input.stateA(true, 0))
                {
                    animationLoopCounter = 1000000000;
                }
            }

            // 128 frames after the sentinel, the fade is complete and control returns to the title
            // screen.
            if (animationLoopCounter == 1000000128)
            {
                backToTitleScreen(false, 0);
            }

            if (animationLoopCounter > 1000000000)
            {
                // Music volume falls linearly from about 100 to 0 across the 128-frame fade: at
                // sentinel + 1 it is (127)/1.28, giving 99; at + 64 it is 50; at + 128 it is 0.
                Audio.setMediaPlayerVolumeRelativeToGameVolume((int)((1000000128 - animationLoopCounter) / 1.28));
            }
        }

        private static void drawPodium()
        {
            // Triangle wave over each 180-frame caption slot: 90 - |x - 90| rises from 0 to 90 and
            // back, and multiplying by 10 and clamping to 255 gives a fade-in over roughly the
            // first 26 frames, a hold, then a fade-out. For example x = 10 gives alpha 100, x = 30
            // gives 255, and x = 170 gives 100.
            byte alpha = (byte)MathHelper.Clamp((90 - Math.Abs(animationLoopCounter2 % 180 - 90)) * 10, 0, 255);
            string textString;
            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                int[] orderedRacers = new int[8];
                for (int a = 0; a < 8; a++)
                {
                    orderedRacers[Tournament.tournamentPositions[a] - 1] = a;
                }
                // A 720-frame cycle: a 180-frame heading, then 180 frames each for 1st, 2nd and
                // 3rd. Here place = (x - 180)/180, so x = 400 gives place 1, which is 2nd.
                if (animationLoopCounter2 % 720 < 180)
                {
                    textString = "Grand Prix Result";
                    Text.drawText(textString, (byte)1, -999999, 513, new Color(Color.White, alpha), new Color(Color.Black, alpha));
                }
                else
                {
                    int place = (int)(animationLoopCounter2 % 720 - 180) / 180;
                    // Shows the CPU colour name for slots 4 and up or for slots without a
                    // controller, and the gamer tag otherwise. The slot test comes first, so
                    // playerControllers, which has four entries, is never indexed with a CPU-only
                    // slot.
                    textString = (place == 0 ? "1st" : place == 1 ? "2nd" : "3rd")
                        + " - " + (orderedRacers[place] >= 4 || Input.playerControllers[orderedRacers[place]] == -1 ? CPUCarColours[orderedRacers[place]] : Input.getGamerTag(orderedRacers[place]))
                            + " - " + Tournament.tournamentPoints[orderedRacers[place]] + " Points";
                    Text.drawText(textString, (byte)1, -999999, 513, new Color(racePositionColours[place], alpha), new Color(Color.Black, alpha));
                }
            }
            else
            {
                // A 540-frame cycle of three 180-frame captions: heading, winner's tag, total
                // time.
                if (animationLoopCounter2 % 540 < 180)
                {
                    textString = "Time Trial Winner";
                }
                else if (animationLoopCounter2 % 540 < 360)
                {
                    textString = Input.getGamerTag(0);
                }
                else
                {
                    textString = "Total Race Time: " + getTime(Tournament.totalTimeTrialTime, false);
                }
                Text.drawText(textString, (byte)1, -999999, 513, new Color(Color.White, alpha), new Color(Color.Black, alpha));
            }
            int buttonX = 427, buttonY = 568;
            // The source rectangle picks an 80-pixel-wide frame of guideButtonImage by controller
            // number + 1, so each controller shows its own guide-button image.
            spriteBatch.Draw(guideButtonImage, new Vector2(buttonX, buttonY), new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), Color.White);
            spriteBatch.Draw(buttonAImage, new Vector2(buttonX + 80, buttonY), Color.White);
            Text.drawText("Main Menu", (byte)1, buttonX + 175, buttonY + 10, buttonAColour);
            if (animationLoopCounter > 1000000000)
            {
                // The black overlay grows darker across the exit fade, in step with the volume
                // ramp in updatePodium.
                spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color((byte)0, (byte)0, (byte)0, (byte)((animationLoopCounter - 1000000000) * 2)));
            }
        }

        private static void showMarketplace()
        {
            try
            {
                // The marketplace call throws when the controller cannot purchase. The catch turns
                // any exception into the sign-in message instead of letting it propagate.
                Guide.ShowMarketplace(Input.intToPlayerIndex(Input.playerControllers[0]));
            }
            catch
            {
                message.setMessage("Incorrect Profile", "You cannot purchase the game using this controller because it is not", "signed in to XBox Live. Return to the start screen and use a controller", "that is signed into XBox Live to purchase the game.", "OK", "", 0, true, true);
            }
        }

        private static void goToStatisticsMenu()
        {
            // Clears every statistics selection so the screen always opens on its first entry for
            // the first player, speed and orientation.
            statisticsSelected = 0; statisticsPlayerSelected = 0; statisticsSpeedSelected = 0; statisticsOrientationSelected = 0;
            backToTitleScreen(false, 14);
        }

        /// <summary>
        /// Places 1 to 8 become ordinals; anything else, such as 0 for no place, shows "-".
        /// </summary>
        private static string positionSuffix(int position)
        {
            switch (position)
            {
                case 1: return "1st";
                case 2: return "2nd";
                case 3: return "3rd";
                case 4: case 5: case 6: case 7: case 8: return position + "th";
                default: return "-";
            }
        }

        private static string percentage(int value1, int value2)
        {
            if (value2 == 0)
                return "N/A";
            // Integer arithmetic truncates to two decimals instead of rounding: 2 of 3 gives
            // 20000/3 = 6666, shown as 66.66%. The long multiply lets value1 exceed
            // int.MaxValue/10000 without overflow. A zero denominator returns N/A instead of
            // dividing.
            return String.Format("{0:0.00}", (decimal)((value1 * 10000L) / value2) / 100M) + "%";
        }

        private static string getDate(DateTime DT)
        {
            // Day, short month name, four-digit year and 24-hour time. The month name follows the
            // current culture.
            return DT.ToString("dd-MMM-yyyy HH:mm");
        }

        private static string numberToWord(int number)
        {
            // Values 1 to 4 map to words; every other value, including 0 and negatives, falls to
            // FIVE.
            switch (number)
            {
                case 1: return "ONE";
                case 2: return "TWO";
                case 3: return "THREE";
                case 4: return "FOUR";
                default: return "FIVE";
            }
        }

        /// <summary>
        /// Index 0 holds an empty string, so a lookup of entry 0 produces no visible text.
        /// </summary>
        private static readonly string[] powerUpNames = new string[7] { "", "Speed Boost", "Mine", "Rainbow", "Rocket", "Lightning", "Shield" };

    }
}
