/*
 * Runs one race at a time through static state that the rest of the game reads and writes
 * directly. resetRace sets the laps, orientation, power-up mode, start lights and hazard lists.
 * updateRace then runs once per frame: it drives the start-light countdown, re-ranks the cars,
 * changes the music, and detects the finish. After that it either runs the end-of-race bookkeeping
 * and save, or handles car-to-car pushes, pickups, hazard hits and sound mixing. addMine,
 * addQuestionMark, addRocket and activateShield each use up the particle that updateRace placed
 * above a car when it picked up a power-up. resetRace has to run before updateRace, because
 * updateRace indexes lights and powerUpsOuter, which resetRace allocates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix
{
    /// <summary>
    /// Every member is static, so all callers share a single race session and nothing is ever
    /// instantiated.
    /// </summary>
    public sealed class Race
    {
        /// <summary>
        /// Indexes the per-track save arrays as [CC][orientation][track] and
        /// TrackConstants.powerUpPositions. A beaten time trial increments it to move on to the
        /// next track.
        /// </summary>
        public static int track;
        /// <summary>
        /// Combined with reverseMode in resetRace to produce orientation.
        /// </summary>
        public static bool mirrorMode = false;
        /// <summary>
        /// Holds 1 or -1. A value of -1 adds 2 to orientation. It also picks the Z position of the
        /// start lights and is passed to each light particle.
        /// </summary>
        public static int reverseMode = 1;
        /// <summary>
        /// When true, resetRace forces one lap and no power-ups, and gives each camera its own skid
        /// surface. updateRace then skips car pushing, overtake counting, win counting and
        /// positional volume.
        /// </summary>
        public static bool qualifyingLap = false;
        /// <summary>
        /// Takes values 0 to 3 in the same order as RaceOrientations. For example, reverse plus
        /// mirror gives 2 + 1 = 3, which is ReverseMirror.
        /// </summary>
        public static int orientation;
        public enum RaceOrientations { Normal, Mirror, Reverse, ReverseMirror };
        /// <summary>
        /// Set in resetRace for single-lap runs without power-ups. Only when it is true does a
        /// finish time get compared with the stored track records.
        /// </summary>
        public static bool trackRecordAttempt;
        public static bool ghostCarExists;
        /// <summary>
        /// First index into every per-track save array, and also the index into
        /// Car.terminalVelocity.
        /// </summary>
        public static int CC;
        public static int totalLaps;
        public static bool raceStarted;
        public static bool raceFinished;
        public static bool humanPlayerFinished;
        /// <summary>
        /// These three flags step the music from the normal song to the last-lap song and then to
        /// the looping fast song. For a one-lap race, resetRace sets all three to true up front.
        /// </summary>
        static bool humanPlayerOnLastLap;
        static bool startedLastLapSong;
        static bool startedFastSong;
        public static long winningRaceTime;
        /// <summary>
        /// Holds -1 when nobody has set a record. Otherwise it holds the index of the camera car
        /// whose finish time beat the stored global record; that record and its ghost are written
        /// when the race ends.
        /// </summary>
        public static int newTrackRecordHolder;

        static CarAndWheelsModels carsAndWheels;
        /// <summary>
        /// skid receives all skid vertices in ordinary races. skids holds one surface per camera
        /// and is used only on qualifying laps; addSkidVertices chooses between them.
        /// </summary>
        static Skid skid;
        static Skid[] skids;
        /// <summary>
        /// Particle indices of the five start lights. They are created in resetRace, switched on
        /// one at a time during the countdown and tagged 16 when the race starts.
        /// </summary>
        static int[] lights;
        /// <summary>
        /// Particle indices of the pickup points on the track. A tag of 0 means a point can still
        /// be collected; collecting it sets the tag to 1.
        /// </summary>
        public static int[] powerUpsOuter;
        /// <summary>
        /// For each car, the particle index of the power-up it is carrying. The add methods and
        /// activateShield read this index and then kill or convert that particle.
        /// </summary>
        public static int[] particlesAboveCars;
        /// <summary>
        /// Particle indices of mines that have been dropped. Each particle's tag2 holds the index
        /// of the car that dropped it, and rockets can remove entries here.
        /// </summary>
        public static IList<int> mines;
        public static IList<int> questionMarks;
        public static IList<RocketData> rockets;
        /// <summary>
        /// For each car, -1 means no shield. Otherwise the entry is the shield particle index, and
        /// it is cleared once that particle's tag2 goes above 600.
        /// </summary>
        public static int[] activeShields;
        public static bool insanePowerups;
        /// <summary>
        /// Car translations copied at the start of each in-race frame. The collision pushes,
        /// pickups, hazard checks and createLightning all measure distances against this copy, not
        /// against the cars' live positions.
        /// </summary>
        static Vector3[] carPositions;
        /// <summary>
        /// Scratch space used by calculateRacePositions to spot which cars changed place this
        /// frame.
        /// </summary>
        static int[] previousRacePositions;
        /// <summary>
        /// Per-car loudness, rebuilt every in-race frame. Sounds tied to a car are played only when
        /// its entry is above zero. In a race, the sum over all cars is scaled down to at most 1.4.
        /// </summary>
        public static float[] volumes;
        /// <summary>
        /// Starting slots per car, 1-based. -1 means unset, and cycleGridPositions checks entry 0
        /// for that. The initializer fixes the length at eight.
        /// </summary>
        public static int[] gridPositions;

        /// <summary>
        /// Links a rocket's particle to its looping flight sound and to the loudness that
        /// updateRace recomputes each frame.
        /// </summary>
        public class RocketData
        {
            public int particleIndex;
            public SoundEffectInstance sound;
            public float volume;

            /// <summary>
            /// Plays the launch sound at the firing car's current volume, then starts the loop at
            /// zero volume. updateRace sets the loop's real volume on the next frame, and
            /// killRocket stops it.
            /// </summary>
            public RocketData(int particleIndex, int parentCar)
            {
                this.particleIndex = particleIndex;
                Audio.playSoundEffect(Game1.fireRocketSound, volumes[parentCar]);
                sound = Audio.getSoundEffectInstance(Game1.rocketSound);
                sound.IsLooped = true;
                sound.Volume = 0.0f;
                sound.Play();
                volume = 0.0f;
            }
        }

        /// <summary>
        /// Runs once, before Race is first used, and sizes its per-car arrays from
        /// Game1.cars.Length. For that reason Game1.cars and Program.game must already exist when
        /// any Race member is first touched.
        /// </summary>
        static Race()
        {
            skids = new Skid[4];
            particlesAboveCars = new int[Game1.cars.Length];
            mines = new List<int>(100);
            questionMarks = new List<int>(100);
            rockets = new List<RocketData>(100);
            activeShields = new int[Game1.cars.Length];
            carPositions = new Vector3[Game1.cars.Length];
            previousRacePositions = new int[Game1.cars.Length];
            volumes = new float[Game1.cars.Length];
            gridPositions = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
            
            carsAndWheels = new CarAndWheelsModels(Program.game);
            Program.game.Components.Add(carsAndWheels);
            // A DrawOrder of -1 draws the car and wheel models before components that keep the
            // default order of 0.
            carsAndWheels.DrawOrder = -1;

            skid = new Skid(Program.game, 10000, -1);
            Program.game.Components.Add(skid);
            // Creates one skid surface per possible camera, numbered 0 to 3, and registers each
            // with the game.
            for (int a = 0; a < 4; a++)
            {
                skids[a] = new Skid(Program.game, 2500, a);
                Program.game.Components.Add(skids[a]);
            }
        }

        /// <summary>
        /// Ranks the active cars by racePositionCode, where a higher code means further ahead. Each
        /// car starts at the last place and loses one place number for every car it beats; equal
        /// codes go to the lower index. For example, codes 5, 9, 5 for three cars give car 0
        /// position 2 (it beats car 2 on the tie), car 1 position 1, and car 2 position 3.
        /// </summary>
        static void calculateRacePositions()
        {
            for (int a = 0; a < Car.activeCars; a++)
            {
                previousRacePositions[a] = Game1.cars[a].racePosition; //store previous race positions
                Game1.cars[a].racePosition = Car.activeCars;
            }

            for (int a = 0; a < Car.activeCars; a++)
            {
                for (int b = 0; b < Car.activeCars; b++)
                {
                    if (a != b &&
                        (Game1.cars[a].racePositionCode > Game1.cars[b].racePositionCode ||
                         Game1.cars[a].racePositionCode == Game1.cars[b].racePositionCode && a < b))
                    {
                        Game1.cars[a].racePosition--;
                    }
                }
            }

            // A car whose position changed restarts its frame count here, and a human car also
            // gets an overtake or overtaken count. A smaller position number means the car moved
            // up.
            for (int a = 0; a < Car.activeCars; a++)
            {
                if (previousRacePositions[a] != Game1.cars[a].racePosition)
                {
                    // Counts only outside qualifying, and only for cars with a non-negative
                    // playerIndex, which is then used to find the save slot.
                    if (!qualifyingLap && Game1.cars[a].playerIndex >= 0)
                    {
                        if (previousRacePositions[a] > Game1.cars[a].racePosition)
                        {
                            Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.overtakes++;
                        }
                        else
                        {
                            Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.timesOvertaken++;
                        }
                    }

                    // The frames spent in the old place are kept before the counter restarts from
                    // zero.
                    Game1.cars[a].framesInPreviousRacePosition = Game1.cars[a].framesInThisRacePosition;
                    Game1.cars[a].framesInThisRacePosition = 0;
                }
            }
        }

        /// <summary>
        /// Advances the race by one frame. The order is: start countdown, re-ranking, music, finish
        /// detection, and then either the end-of-race step or the in-race interactions. Re-ranking
        /// runs before the finish checks so that the songs and records see this frame's positions.
        /// </summary>
        public static void updateRace()
        {
            if (!raceStarted && Game1.gameState == GameState.Race)
            {
                // Game1.animationLoopCounter drives the countdown. One light comes on every 50
                // frames up to 250, and the race starts at 325.
                if (Game1.animationLoopCounter == 325)
                {
                    // In a test drive the lights are not tagged to disappear when the race starts.
                    if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                    {
                        for (int a = 0; a < lights.Length; a++)
                            Game1.particleEngine.particles[lights[a]].tag = 16; //red lights to disappear
                    }
                    raceStarted = true;

                    if (Game1.mainStorage.gameSaveData.inGameMusic)
                    {
                        // A one-lap race starts straight on the fast song, which matches resetRace
                        // marking the last-lap music as already done.
                        Audio.playSong((totalLaps == 1 ? Game1.inRaceFastSong : Game1.inRaceSong), true);
                    }
                    Audio.playSoundEffect(Game1.lightOffSound);

                    // The start boost depends on how far maxRevsFrame is from frame 260: less than
                    // 8 frames away gives 1.75, less than 16 gives 1.5, and less than 24 gives
                    // 1.25. For example, 250 is 10 away and gives 1.5. A car that revved early and
                    // missed those windows gets start-line wheelspin of 260 minus its frame,
                    // clamped to 30–80 (200 gives 60, 150 gives 80). A frame of -1, or a late
                    // frame, gives neither.
                    for (int a = 0; a < Car.activeCars; a++)
                    {
                        if (Math.Abs(260 - Game1.cars[a].maxRevsFrame) < 8)
                            Game1.cars[a].speedBoost = 1.75f; //perfect start. Frame 260 of revving
                        else if (Math.Abs(260 - Game1.cars[a].maxRevsFrame) < 16)
                            Game1.cars[a].speedBoost = 1.5f; //great start
                        else if (Math.Abs(260 - Game1.cars[a].maxRevsFrame) < 24)
                            Game1.cars[a].speedBoost = 1.25f; //good start
                        else if (Game1.cars[a].maxRevsFrame != -1 && Game1.cars[a].maxRevsFrame < 260)
                            Game1.cars[a].startLineWheelspin = (int)MathHelper.Clamp(260 - Game1.cars[a].maxRevsFrame, 30, 80);

                        // A turbo start is counted only for car indices below the number of
                        // cameras. The car index itself is used to look up the controller.
                        if (Game1.cars[a].speedBoost > 1.0f && a < Camera.activeCameras)
                            Game1.playerStorage[Input.playerControllers[a]].playerSaveData.turboStarts[CC][orientation][track]++;
                    }
                }
                else if (Game1.animationLoopCounter <= 250)
                {
                    if (Game1.animationLoopCounter % 50 == 0)
                    {
                        // At counter 50 the index is 0, and at 250 it is 4. For example, counter
                        // 150 switches on lights[2].
                        Game1.particleEngine.particles[lights[Game1.animationLoopCounter / 50 - 1]].tag = 1;
                        Audio.playSoundEffect(Game1.lightOnSound);
                    }
                }
            }

            calculateRacePositions();

            // When the first camera car reaches lap totalLaps, the last-lap song starts once, not
            // looped.
            if (!humanPlayerOnLastLap)
            {
                for (int a = 0; a < Camera.activeCameras; a++)
                {
                    if (Game1.cars[a].lap == totalLaps)
                    {
                        Audio.playSong(Game1.lastLapSong, false);
                        humanPlayerOnLastLap = true;
                        break;
                    }
                }
            }
            else
            {
                // This is a two-step check. The code first waits for the player to report Playing
                // and only then treats Stopped as the end of the last-lap song, so a Stopped state
                // seen before the song starts does not trigger the fast song early.
                if (!startedLastLapSong && MediaPlayer.State == MediaState.Playing)
                {
                    startedLastLapSong = true;
                }
                else if (startedLastLapSong && !startedFastSong && MediaPlayer.State == MediaState.Stopped)
                {
                    startedFastSong = true;
                    if (Game1.mainStorage.gameSaveData.inGameMusic)
                    {
                        Audio.playSong(Game1.inRaceFastSong, true);
                    }
                }
            }

            // Looks for a camera car with playerIndex -99 and picks the closing song. Qualifying
            // gets the neutral song. A time trial gets the good song if car 0 met the target time.
            // Any other race gets the good song for positions 1 to 3.
            if (!humanPlayerFinished)
            {
                for (int a = 0; a < Camera.activeCameras; a++)
                {
                    if (Game1.cars[a].playerIndex == -99) //player completed race
                    {
                        if (qualifyingLap)
                        {
                            Audio.playSong(Game1.raceEndNeutralSong, false);
                        }
                        else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                        {
                            Audio.playSong((Game1.cars[0].time <= Tournament.timeTrialTimes[CC, orientation, track] ? Game1.raceEndGoodSong : Game1.raceEndBadSong), false);
                        }
                        else
                        {
                            Audio.playSong((Game1.cars[a].racePosition <= 3 ? Game1.raceEndGoodSong : Game1.raceEndBadSong), false);
                        }

                        humanPlayerFinished = true;

                        // Only remembers which car beat the stored global record. The record and
                        // ghost are written in the end-of-race step below.
                        if (trackRecordAttempt && Game1.cars[a].time < Game1.mainStorage.gameSaveData.trackRecords[CC][orientation][track])
                        {
                            newTrackRecordHolder = a;
                        }
                    }
                }
            }

            // The race counts as finished once every camera car's endOfRaceCounter has reached
            // 200. If any camera car is below 200, the flag is set back to false.
            if (!raceFinished)
            {
                raceFinished = true;
                for (int a = 0; a < Camera.activeCameras; a++)
                {
                    if (Game1.cars[a].endOfRaceCounter < 200)
                    {
                        raceFinished = false;
                        break;
                    }
                }
            }
            else
            {
                // After the finish, pressing Start while the counter is positive jumps it to
                // -1000, which begins the fade-out handled just below.
                if (Input.stateStart(true) && Game1.animationLoopCounter > 0)
                    Game1.animationLoopCounter = -1000;
            }

            if (Game1.animationLoopCounter < -872)
            {
                // Fades effects in step with the counter: -1000 gives 100, -950 gives 50, and -900
                // or above gives 0. Music is faded as well only when a single car is racing.
                Audio.setSoundEffectVolumeRelativeToGameVolume(100 - (int)Math.Min(((Game1.animationLoopCounter) + 1000), 100));
                if (Car.activeCars == 1)
                    Audio.setMediaPlayerVolumeRelativeToGameVolume(100 - (int)Math.Min(((Game1.animationLoopCounter) + 1000), 100));
            }
            else if (Game1.animationLoopCounter == -872)
            {
                // This block runs on the one frame where the counter equals -872. It silences the
                // cars and then settles the results.
                for (int a = 0; a < Car.activeCars; a++)
                {
                    Game1.cars[a].carEngineSound.Stop();
                    Game1.cars[a].carSkidSound.Stop();
                }

                Audio.setSoundEffectVolume();

                if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
                {
                    // A test drive records nothing and leaves here, before any stats or saving.
                    Game1.backToTitleScreen(false, 0); //goes to MainMenu* because tournamentType is not GrandPrix or TimeTrial
                    return;
                }

                // A fixed step of 166667 ticks, about 1/60 s, lets the remaining cars be driven to
                // the line without real time passing.
                GameTime gameTime = new GameTime(TimeSpan.Zero, new TimeSpan(166667));
                bool allCarsFinished = false;

                while (!allCarsFinished) //when reach target laps. Move other cars on until they reach finish line
                {
                    allCarsFinished = true;

                    // The loop runs until every active car carries playerIndex -99. Cars are
                    // stepped and re-ranked on each pass, so the final racePosition values reflect
                    // the simulated finishing order.
                    for (int a = 0; a < Car.activeCars; a++)
                    {
                        if (Game1.cars[a].playerIndex != -99)
                        {
                            allCarsFinished = false;
                            break;
                        }
                    }

                    if (!allCarsFinished)
                    {
                        for (int a = 0; a < Car.activeCars; a++)
                            Game1.cars[a].Update(gameTime);

                        calculateRacePositions();
                    }
                }

                // maxRaceTime becomes the longest time among the camera cars, and that value is
                // added to the track's total time.
                long maxRaceTime = 0;

                for (int a = 0; a < Camera.activeCameras; a++)
                {
                    // A multiplayer win needs more than one camera and is never counted on a
                    // qualifying lap.
                    if (!qualifyingLap && Camera.activeCameras > 1 && Game1.cars[a].racePosition == 1)
                        Game1.playerStorage[Input.playerControllers[a]].playerSaveData.multiplayerRaceWins[CC][orientation][track]++;
                    Game1.playerStorage[Input.playerControllers[a]].playerSaveData.totalRacingTime[CC][orientation][track] += Game1.cars[a].time;

                    // Each camera player's personal record is updated separately from the global
                    // record handled further down.
                    if (trackRecordAttempt && Game1.cars[a].time < Game1.playerStorage[Input.playerControllers[a]].playerSaveData.trackRecords[CC][orientation][track])
                    {
                        Game1.playerStorage[Input.playerControllers[a]].playerSaveData.trackRecords[CC][orientation][track] = Game1.cars[a].time;
                        Game1.playerStorage[Input.playerControllers[a]].playerSaveData.trackRecordDTs[CC][orientation][track] = DateTime.Now;
                    }

                    if (!qualifyingLap && Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                    {
                        if (Game1.cars[a].racePosition == 1)
                        {
                            Game1.playerStorage[Input.playerControllers[a]].playerSaveData.GPRacesWon[CC][orientation]++;
                            Game1.mainStorage.gameSaveData.GPRacesWonByPlayer[CC][orientation]++;
                        }
                    }
                    
                    if (Game1.cars[a].time > maxRaceTime) maxRaceTime = Game1.cars[a].time;
                }

                Game1.mainStorage.gameSaveData.totalTrackTime[CC][orientation][track] += maxRaceTime;

                // Meeting the time-trial target unlocks the track behind track6Unlocked. Winning a
                // Grand Prix race with a camera car in first place unlocks the one behind
                // track7Unlocked. Each unlock happens once.
                if (!Game1.mainStorage.gameSaveData.track6Unlocked && Tournament.tournamentType == Tournament.TournamentType.TimeTrial && Game1.cars[0].time <= Tournament.timeTrialTimes[CC, orientation, track])
                {
                    Game1.mainStorage.gameSaveData.track6Unlocked = true;
                    Game1.message.setMessage("Track Unlocked!", "You have unlocked track 7 - " + Game1.trackNames[6] + "!", "", "", "OK", "", 0, true, true);
                }
                else if (!qualifyingLap && !Game1.mainStorage.gameSaveData.track7Unlocked && Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    bool humanInFirstPlace = false;

                    // Finds the car in position 1 and checks whether its index is a camera (human)
                    // index.
                    for (int a = 0; a < 8; a++)
                    {
                        if (Game1.cars[a].racePosition == 1)
                        {
                            humanInFirstPlace = (a < Camera.activeCameras);
                            break;
                        }
                    }
                    if (humanInFirstPlace)
                    {
                        Game1.mainStorage.gameSaveData.track7Unlocked = true;
                        Game1.message.setMessage("Track Unlocked!", "You have unlocked track 8 - " + Game1.trackNames[7] + "!", "", "", "OK", "", 0, true, true);
                    }
                }

                // Writes the new global record, its time stamp and the holder's gamer tag, then
                // copies the holder's ghost data.
                if (newTrackRecordHolder != -1)
                {
                    Game1.mainStorage.gameSaveData.trackRecords[CC][orientation][track] = Game1.cars[newTrackRecordHolder].time;
                    Game1.mainStorage.gameSaveData.trackRecordDTs[CC][orientation][track] = DateTime.Now;
                    Game1.mainStorage.gameSaveData.trackRecordHolders[CC][orientation][track] = Input.getGamerTag(newTrackRecordHolder);

                    int ghostCarLength = 0;

                    // The ghost buffer ends at the first -1, so only the entries before it are
                    // kept. For example, 10, 20, 30, -1 gives a stored array of three entries.
                    for (int a = 0; a < Game1.cars[newTrackRecordHolder].ghostCar.Length; a++)
                    {
                        if (Game1.cars[newTrackRecordHolder].ghostCar[a] == -1)
                        {
                            ghostCarLength = a;
                            break;
                        }
                    }

                    Game1.mainStorage.gameSaveDataGhostCar[track].changed = true;
                    Game1.mainStorage.gameSaveDataGhostCar[track].ghostCar[CC][orientation] = new long[ghostCarLength];

                    for (int a = 0; a < ghostCarLength; a++)
                    {
                        Game1.mainStorage.gameSaveDataGhostCar[track].ghostCar[CC][orientation][a] = Game1.cars[newTrackRecordHolder].ghostCar[a];
                    }
                }

                // Only the podium path clears performSave. Every other path runs
                // Storage.performSave(false) after its screen change.
                bool performSave = true;

                if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                {
                    if (Game1.cars[0].time <= Tournament.timeTrialTimes[CC, orientation, track])
                    {
                        Tournament.totalTimeTrialTime += Game1.cars[0].time;
                        // Counted before the podium's own save below, which is the last one.
                        Game1.mainStorage.gameSaveData.TTRacesBeatenTime[CC][orientation]++;
                        Game1.playerStorage[Input.playerControllers[0]].playerSaveData.TTRacesBeatenTime[CC][orientation]++;
                        // A beaten time trial moves on to the next track. Reaching
                        // TrackConstants.totalTracks puts track back on the last index and shows
                        // the podium.
                        track++;

                        if (track == TrackConstants.totalTracks)
                        {
                            track = TrackConstants.totalTracks - 1;
                            Game1.goToPodium(); //performs save
                            performSave = false;
                        }
                        else
                        {
                            Game1.backToTitleScreen(false, 8); //performs save
                        }
                    }
                    else
                    {
                        // A missed target time goes to the life-lost screen instead.
                        Game1.goToLifeLost(); //performs save
                    }
                }
                else if (Car.activeCars == 1)
                {
                    // The 5 and 3 are passed to backToTitleScreen as they are; qualifyingLap
                    // selects between them.
                    Game1.backToTitleScreen(false, qualifyingLap ? 5 : 3); //qualifying times / race progress is saved
                }
                else
                {
                    Game1.goToRaceResults(); //performs save
                }

                if (performSave) Storage.performSave(false);
            }
            else
            {
                // The in-race branch takes the position snapshot first. Everything below reads
                // carPositions.
                for (int a = 0; a < Car.activeCars; a++)
                {
                    carPositions[a] = Game1.cars[a].carModel.world.Translation;
                }

                // Car pushing runs only outside qualifying. It applies to pairs where both cars
                // are below a flying height of π/4 and lie within 0.5 of each other on every axis.
                if (!qualifyingLap)
                {
                    for (int a = 0; a < Car.activeCars; a++)
                    {
                        if (Game1.cars[a].flyingThroughAirHeight < MathHelper.PiOver4)
                        {
                            for (int b = 0; b < Car.activeCars; b++)
                            {
                                if (Game1.cars[b].flyingThroughAirHeight < MathHelper.PiOver4 &&
                                    a != b &&
                                    Math.Abs(carPositions[a].X - carPositions[b].X) < 0.5f &&
                                    Math.Abs(carPositions[a].Y - carPositions[b].Y) < 0.5f &&
                                    Math.Abs(carPositions[a].Z - carPositions[b].Z) < 0.5f)
                                {
                                    // Repeats until no corner of car b lies inside car a's
                                    // footprint. That footprint is 0.2 wide and 0.452 long in the
                                    // XZ plane, built from one corner and two side vectors. Only
                                    // b's corners are tested against a, not a's corners against b.
                                    bool carRectanglesIntersect = true;

                                    while (carRectanglesIntersect)
                                    {
                                        Vector3 rectCorner3 = Game1.cars[a].carModel.getRelativePosition(-0.1f, 0f, -0.226f);
                                        Vector2 rectCorner2 = new Vector2(rectCorner3.X, rectCorner3.Z);

                                        Vector3 rectSide3 = Game1.cars[a].carModel.getRelativePosition(0.1f, 0f, -0.226f);
                                        Vector2 rectSide1 = new Vector2(rectSide3.X, rectSide3.Z) - rectCorner2;

                                        Vector3 rectSide4 = Game1.cars[a].carModel.getRelativePosition(-0.1f, 0f, 0.226f);
                                        Vector2 rectSide2 = new Vector2(rectSide4.X, rectSide4.Z) - rectCorner2;

                                        for (int c = 0; c < 4; c++)
                                        {
                                            // For c = 0 to 3 the corner signs are (-,-), (+,-),
                                            // (-,+), (+,+). They come from c % 2 for the width and
                                            // c / 2 for the length.
                                            Vector3 carBCorner3 = Game1.cars[b].carModel.getRelativePosition(0.1f * ((c % 2 * 2) - 1), 0f, 0.226f * ((c / 2 * 2) - 1));
                                            Vector2 carBCorner2 = new Vector2(carBCorner3.X, carBCorner3.Z);
                                            carRectanglesIntersect = pointInRectangle(carBCorner2 - rectCorner2, rectSide1, rectSide2);

                                            if (carRectanglesIntersect) break;
                                        }

                                        // When exactly one car's speedBoost is above 1.01, that
                                        // car is pushed with a divisor of 400 and the other with
                                        // 100. For example, a boosted car a moves 0.0025 per axis
                                        // per pass while car b moves 0.01.
                                        int carAPushDivisor, carBPushDivisor;

                                        if (Game1.cars[a].speedBoost > 1.01 && Game1.cars[b].speedBoost < 1.01)
                                        {
                                            carAPushDivisor = 400;
                                            carBPushDivisor = 100;
                                        }
                                        else if (Game1.cars[b].speedBoost > 1.01 && Game1.cars[a].speedBoost < 1.01)
                                        {
                                            carAPushDivisor = 100;
                                            carBPushDivisor = 400;
                                        }
                                        else
                                        {
                                            carAPushDivisor = 100;
                                            carBPushDivisor = 100;
                                        }

                                        if (carRectanglesIntersect)
                                        {
                                            //Bounce carA off carB
                                            Game1.cars[a].translate(Math.Sign(carPositions[a].X - carPositions[b].X) / (float)carAPushDivisor, 0.0f, Math.Sign(carPositions[a].Z - carPositions[b].Z) / (float)carAPushDivisor);
                                            Game1.cars[b].translate(Math.Sign(carPositions[b].X - carPositions[a].X) / (float)carBPushDivisor, 0.0f, Math.Sign(carPositions[b].Z - carPositions[a].Z) / (float)carBPushDivisor);

                                            //angles more extreme, but not simplified here for readability
                                            Game1.cars[a].yawTransition -= (Math.Sign(carPositions[a].X - carPositions[b].X) / (float)(carAPushDivisor / 4.0) * (float)Math.Cos(Game1.cars[a].carModel.yaw) - Math.Sign(carPositions[a].Z - carPositions[b].Z) / (float)(carAPushDivisor / 4.0) * (float)Math.Sin(Game1.cars[a].carModel.yaw));
                                            Game1.cars[b].yawTransition -= (Math.Sign(carPositions[b].X - carPositions[a].X) / (float)(carBPushDivisor / 4.0) * (float)Math.Cos(Game1.cars[b].carModel.yaw) - Math.Sign(carPositions[b].Z - carPositions[a].Z) / (float)(carBPushDivisor / 4.0) * (float)Math.Sin(Game1.cars[b].carModel.yaw));

                                            //Slow down lower-placed (hindering car)
                                            if (Game1.cars[a].playerIndex == -99 && Game1.cars[b].playerIndex == -99)
                                            {
                                                if (Game1.cars[a].racePosition < Game1.cars[b].racePosition)
                                                    Game1.cars[b].brakeFrames = 10;
                                                else
                                                    Game1.cars[a].brakeFrames = 10;
                                            }
                                            
                                            // Rumble is raised to at least 0.5 on each motor for
                                            // any human car in the bump. Values that are already
                                            // stronger are left alone.
                                            if (Game1.cars[a].playerIndex >= 0 && Input.controllerVibrationLeft[Input.playerControllers[Game1.cars[a].playerIndex]] < 0.5f)
                                            {
                                                Input.controllerVibrationLeft[Input.playerControllers[Game1.cars[a].playerIndex]] = 0.5f;
                                            }
                                            if (Game1.cars[a].playerIndex >= 0 && Input.controllerVibrationRight[Input.playerControllers[Game1.cars[a].playerIndex]] < 0.5f)
                                            {
                                                Input.controllerVibrationRight[Input.playerControllers[Game1.cars[a].playerIndex]] = 0.5f;
                                            }
                                            if (Game1.cars[b].playerIndex >= 0 && Input.controllerVibrationLeft[Input.playerControllers[Game1.cars[b].playerIndex]] < 0.5f)
                                            {
                                                Input.controllerVibrationLeft[Input.playerControllers[Game1.cars[b].playerIndex]] = 0.5f;
                                            }
                                            if (Game1.cars[b].playerIndex >= 0 && Input.controllerVibrationRight[Input.playerControllers[Game1.cars[b].playerIndex]] < 0.5f)
                                            {
                                                Input.controllerVibrationRight[Input.playerControllers[Game1.cars[b].playerIndex]] = 0.5f;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                for (int a = 0; a < Car.activeCars; a++)
                {
                    bool pickingUpPowerup = false;

                    // Only the first uncollected pickup within 0.25 on every axis is consumed. It
                    // is consumed even if the car is already holding something, but in that case
                    // the car gets nothing.
                    for (int b = 0; b < powerUpsOuter.Length; b++)
                    {
                        if (Game1.particleEngine.particles[powerUpsOuter[b]].tag == 0 && //outer circle is not already in inner circle
                            Math.Abs(carPositions[a].X - Game1.particleEngine.particles[powerUpsOuter[b]].position.X) < 0.25f &&
                            Math.Abs(carPositions[a].Y - Game1.particleEngine.particles[powerUpsOuter[b]].position.Y) < 0.25f &&
                            Math.Abs(carPositions[a].Z - Game1.particleEngine.particles[powerUpsOuter[b]].position.Z) < 0.25f)
                        {
                            Game1.particleEngine.particles[powerUpsOuter[b]].tag = 1; //outer circle disappears
                            pickingUpPowerup = (Game1.cars[a].powerUp == 0);
                            break;
                        }
                    }

                    // In insane mode, a car with an empty slot past lap 0 has a 1-in-120 chance
                    // each frame of getting a power-up.
                    if (insanePowerups && raceStarted && Game1.cars[a].lap > 0 && Game1.cars[a].powerUp == 0 &&
                        Game1.random.Next(120) == 1)
                    {
                        pickingUpPowerup = true; //random power ups during race in insane mode
                    }

                    // Cars carrying playerIndex -99 collect nothing, even though the pickup circle
                    // was already used up above.
                    if (pickingUpPowerup && Game1.cars[a].playerIndex != -99)
                    {
                        if (Game1.cars[a].playerIndex >= 0)
                        {
                            Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsCollected++;
                            Game1.mainStorage.gameSaveData.powerUpsCollectedHuman++;
                        }
                        else
                        {
                            Game1.mainStorage.gameSaveData.powerUpsCollectedCPU++;
                        }

                        // The roll gives 1 to 6 without a shield and 1 to 5 while one is active,
                        // so 6 cannot be rolled again during a shield. Only 2, 3, 4 and 6 create a
                        // particle above the car here.
                        Game1.cars[a].powerUp = Game1.random.Next(activeShields[a] == -1 ? 6 : 5) + 1; //1 for rocket / mine, 2 for question mark, 4 for lightning, plus 1 for shield -if off track
                        Game1.cars[a].powerUpFade = 1;
                        Game1.cars[a].oldPowerUp = Game1.cars[a].powerUp;

                        if (Game1.cars[a].powerUp == 2)
                        {
                            particlesAboveCars[a] = Game1.particleEngine.addParticle(Particle.ParticleType.Mine, Vector3.Zero, Vector3.Zero, a);
                        }
                        else if (Game1.cars[a].powerUp == 3)
                        {
                            particlesAboveCars[a] = Game1.particleEngine.addParticle(Particle.ParticleType.QuestionMark, Vector3.Zero, Vector3.Zero, a);
                        }
                        else if (Game1.cars[a].powerUp == 4)
                        {
                            particlesAboveCars[a] = Game1.particleEngine.addParticle(Particle.ParticleType.Rocket, Vector3.Zero, Vector3.Zero, a);
                        }
                        else if (Game1.cars[a].powerUp == 6)
                        {
                            particlesAboveCars[a] = Game1.particleEngine.addParticle(Particle.ParticleType.Shield, Vector3.Zero, Vector3.Zero, a);
                        }

                        if (volumes[a] > 0.0f) Audio.playSoundEffect(Game1.itemSound, volumes[a]);
                    }

                    // Mines are walked backwards so that RemoveAt does not skip the next entry. A
                    // mine ignores the car that dropped it until its tag reaches 16, and hits
                    // every other car within 0.25 on each axis.
                    for (int b = mines.Count - 1; b >= 0; b--)
                    {
                        if (Game1.particleEngine.particles[mines[b]].tag >= 16 ||
                            Game1.particleEngine.particles[mines[b]].tag2 != a)
                        {
                            if (Math.Abs(carPositions[a].X - Game1.particleEngine.particles[mines[b]].position.X) < 0.25f &&
                                Math.Abs(carPositions[a].Y - Game1.particleEngine.particles[mines[b]].position.Y) < 0.25f &&
                                Math.Abs(carPositions[a].Z - Game1.particleEngine.particles[mines[b]].position.Z) < 0.25f)
                            {
                                for (int c = 0; c < 5; c++)
                                    Game1.particleEngine.addParticle(Particle.ParticleType.Explosion, Game1.particleEngine.particles[mines[b]].position);
                                if (volumes[a] > 0.0f) Audio.playSoundEffect(Game1.explosionSound, volumes[a]);

                                // A shield takes the whole hit: the explosion and the mine's
                                // removal still happen, but there is no flight and no stats.
                                if (activeShields[a] != -1)
                                {
                                    killShield(a);
                                }
                                else
                                {
                                    // The dropping car celebrates only if the mine is under 60
                                    // frames old, the victim is another car, and the dropper is
                                    // not airborne.
                                    if (a != Game1.particleEngine.particles[mines[b]].tag2 &&
                                        Game1.particleEngine.particles[mines[b]].age < 60 &&
                                        Game1.cars[Game1.particleEngine.particles[mines[b]].tag2].flyingThroughAirHeight <= 0.0f)
                                    {
                                        Game1.cars[Game1.particleEngine.particles[mines[b]].tag2].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
                                    }
                                    Game1.cars[a].makeCarFlyThroughAir();

                                    if (Game1.cars[a].playerIndex >= 0 && a == Game1.particleEngine.particles[mines[b]].tag2)
                                    {
                                        Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsSelfTakenOut++;
                                    }
                                    else if (a != Game1.particleEngine.particles[mines[b]].tag2)
                                    {
                                        if (Game1.cars[a].playerIndex >= 0)
                                        {
                                            Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsOtherCarsTakenYouOut++;
                                        }
                                        if (Game1.particleEngine.particles[mines[b]].tag2 >= 0 && Game1.particleEngine.particles[mines[b]].tag2 < Camera.activeCameras)
                                        {
                                            Game1.playerStorage[Input.playerControllers[Game1.particleEngine.particles[mines[b]].tag2]].playerSaveData.powerUpsOtherCarsTakenOut++;
                                        }
                                    }

                                    // For mines, the global counter is chosen by the dropper's
                                    // playerIndex.
                                    if (Game1.cars[Game1.particleEngine.particles[mines[b]].tag2].playerIndex >= 0)
                                    {
                                        Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutHuman++;
                                    }
                                    else
                                    {
                                        Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutCPU++;
                                    }
                                }
                                Game1.particleEngine.killParticle(mines[b]);
                                mines.RemoveAt(b);
                            }
                        }
                    }

                    // Question marks follow the same owner rule and removal order as mines, but
                    // they cause no explosion or flight.
                    for (int b = questionMarks.Count - 1; b >= 0; b--)
                    {
                        if (Game1.particleEngine.particles[questionMarks[b]].tag >= 16 ||
                            Game1.particleEngine.particles[questionMarks[b]].tag2 != a)
                        {
                            if (Math.Abs(carPositions[a].X - Game1.particleEngine.particles[questionMarks[b]].position.X) < 0.25f &&
                                Math.Abs(carPositions[a].Y - Game1.particleEngine.particles[questionMarks[b]].position.Y) < 0.25f &&
                                Math.Abs(carPositions[a].Z - Game1.particleEngine.particles[questionMarks[b]].position.Z) < 0.25f)
                            {
                                if (activeShields[a] != -1)
                                {
                                    killShield(a);
                                }
                                else
                                {
                                    if (a != Game1.particleEngine.particles[questionMarks[b]].tag2 &&
                                        Game1.particleEngine.particles[questionMarks[b]].age < 60 &&
                                        Game1.cars[Game1.particleEngine.particles[questionMarks[b]].tag2].flyingThroughAirHeight <= 0.0f)
                                    {
                                        Game1.cars[Game1.particleEngine.particles[questionMarks[b]].tag2].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
                                    }

                                    // A question-mark effect already in progress is not restarted.
                                    // A new one lasts 120.
                                    if (Game1.cars[a].questionMarkEffect == 0)
                                    {
                                        Game1.cars[a].questionMarkEffect = 120;
                                        Game1.cars[a].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Surprised, true);
                                    }
                                    if (volumes[a] > 0.0f) Audio.playSoundEffect(Game1.rainbowSound, volumes[a]);

                                    if (Game1.cars[a].playerIndex >= 0 && a == Game1.particleEngine.particles[questionMarks[b]].tag2)
                                    {
                                        Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsSelfTakenOut++;
                                    }
                                    else if (a != Game1.particleEngine.particles[questionMarks[b]].tag2)
                                    {
                                        if (Game1.cars[a].playerIndex >= 0)
                                        {
                                            Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsOtherCarsTakenYouOut++;
                                        }
                                        if (Game1.particleEngine.particles[questionMarks[b]].tag2 >= 0 && Game1.particleEngine.particles[questionMarks[b]].tag2 < Camera.activeCameras)
                                        {
                                            Game1.playerStorage[Input.playerControllers[Game1.particleEngine.particles[questionMarks[b]].tag2]].playerSaveData.powerUpsOtherCarsTakenOut++;
                                        }
                                    }

                                    if (Game1.cars[Game1.particleEngine.particles[questionMarks[b]].tag2].playerIndex >= 0)
                                    {
                                        Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutHuman++;
                                    }
                                    else
                                    {
                                        Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutCPU++;
                                    }
                                }

                                // The particle is flagged through tag5 rather than killed here,
                                // but it still leaves the list.
                                Game1.particleEngine.particles[questionMarks[b]].tag5 = 1;

                                questionMarks.RemoveAt(b);
                            }
                        }
                    }

                    // Rockets hit any car within 0.25 on each axis except the one that fired them.
                    // They have no grace period.
                    for (int b = rockets.Count - 1; b >= 0; b--)
                    {
                        if (a != Game1.particleEngine.particles[rockets[b].particleIndex].tag2 && //doesn't collide with issuing car
                            Math.Abs(carPositions[a].X - Game1.particleEngine.particles[rockets[b].particleIndex].position.X) < 0.25f &&
                            Math.Abs(carPositions[a].Y - Game1.particleEngine.particles[rockets[b].particleIndex].position.Y) < 0.25f &&
                            Math.Abs(carPositions[a].Z - Game1.particleEngine.particles[rockets[b].particleIndex].position.Z) < 0.25f)
                        {
                            if (activeShields[a] != -1)
                            {
                                killShield(a);
                            }
                            else
                            {
                                if (Game1.cars[Game1.particleEngine.particles[rockets[b].particleIndex].tag2].flyingThroughAirHeight <= 0.0f)
                                {
                                    Game1.cars[Game1.particleEngine.particles[rockets[b].particleIndex].tag2].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
                                }
                                Game1.cars[a].makeCarFlyThroughAir();

                                // For rockets, the global counter is chosen by the victim's
                                // playerIndex. The firer's personal count rises when it is human.
                                if (Game1.cars[Game1.particleEngine.particles[rockets[b].particleIndex].tag2].playerIndex >= 0)
                                {
                                    Game1.playerStorage[Input.playerControllers[Game1.cars[Game1.particleEngine.particles[rockets[b].particleIndex].tag2].playerIndex]].playerSaveData.powerUpsOtherCarsTakenOut++;
                                }
                                if (Game1.cars[a].playerIndex >= 0)
                                {
                                    Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsOtherCarsTakenYouOut++;
                                    Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutHuman++;
                                }
                                else
                                {
                                    Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutCPU++;
                                }
                            }

                            killRocket(b, true);
                        }
                    }
                }

                // Walked backwards because killRocket removes entries. A live rocket particle
                // whose tag is -1 explodes straight away.
                for (int a = rockets.Count - 1; a >= 0; a--)
                {
                    if (Game1.particleEngine.particles[rockets[a].particleIndex].active &&
                        Game1.particleEngine.particles[rockets[a].particleIndex].tag == -1)
                    {
                        killRocket(a, true);
                        continue;
                    }

                    // A rocket that touches a mine destroys both. Only the first mine found is
                    // handled.
                    for (int b = mines.Count - 1; b >= 0; b--)
                    {
                        if (Math.Abs(Game1.particleEngine.particles[rockets[a].particleIndex].position.X - Game1.particleEngine.particles[mines[b]].position.X) < 0.25f &&
                            Math.Abs(Game1.particleEngine.particles[rockets[a].particleIndex].position.Y - Game1.particleEngine.particles[mines[b]].position.Y) < 0.25f &&
                            Math.Abs(Game1.particleEngine.particles[rockets[a].particleIndex].position.Z - Game1.particleEngine.particles[mines[b]].position.Z) < 0.25f)
                        {
                            Game1.particleEngine.killParticle(mines[b]);
                            mines.RemoveAt(b);

                            killRocket(a, true);

                            break;
                        }
                    }

                    // Prevents reading past the end when the rocket just removed was the last one
                    // in the list.
                    if (a >= rockets.Count) continue;

                    for (int b = questionMarks.Count - 1; b >= 0; b--)
                    {
                        if (Math.Abs(Game1.particleEngine.particles[rockets[a].particleIndex].position.X - Game1.particleEngine.particles[questionMarks[b]].position.X) < 0.25f &&
                            Math.Abs(Game1.particleEngine.particles[rockets[a].particleIndex].position.Y - Game1.particleEngine.particles[questionMarks[b]].position.Y) < 0.25f &&
                            Math.Abs(Game1.particleEngine.particles[rockets[a].particleIndex].position.Z - Game1.particleEngine.particles[questionMarks[b]].position.Z) < 0.25f)
                        {
                            Game1.particleEngine.killParticle(questionMarks[b]);
                            questionMarks.RemoveAt(b);

                            killRocket(a, true);

                            break;
                        }
                    }
                }

                // activateShield sets tag2 to 0 and killShield sets it to 601. Once it is above
                // 600, the shield no longer protects the car.
                for (int a = 0; a < activeShields.Length; a++)
                {
                    if (activeShields[a] != -1 && Game1.particleEngine.particles[activeShields[a]].tag2 > 600)
                    {
                        activeShields[a] = -1;
                    }
                }

                // The base volume is 1 only for camera cars during qualifying and 0 otherwise.
                // Race play adds distance-based volume on top.
                for (int a = 0; a < volumes.Length; a++)
                {
                    volumes[a] = (!qualifyingLap || a >= Camera.activeCameras) ? 0.0f : 1.0f;
                }

                if (Game1.gameState == GameState.Race)
                {
                    if (!qualifyingLap)
                    {
                        for (int a = 0; a < Camera.activeCameras; a++)
                        {
                            for (int b = 0; b < Car.activeCars; b++)
                            {
                                if (b == a)
                                {
                                    volumes[b] += 0.5f; //when human player on screen, their volume is 50% minimum
                                }
                                else
                                {
                                    // Each camera hears other cars at (1.6 − ln d) / 3.2, clamped
                                    // to 0–1. For example, d = 1 gives 0.5, d ≈ 0.2 gives about 1,
                                    // and d ≈ 4.95 or more gives 0. Volumes from several cameras
                                    // add up.
                                    volumes[b] += (float)Math.Max(Math.Min((1.6 - Math.Log(Vector3.Distance(carPositions[b], carPositions[a]))) / 3.2, 1.0), 0.0);
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int a = 0; a < Car.activeCars; a++)
                    {
                        // Outside the race state, loudness is measured from the point (0, 0, 8)
                        // with a gentler curve. For example, d = 1 gives 0.5.
                        volumes[a] += (float)Math.Max(Math.Min((2.4 - Math.Log(Vector3.Distance(carPositions[a], new Vector3(0.0f, 0.0f, 8.0f)))) / 4.8, 1.0), 0.0);
                    }
                }

                float totalVolume = 0.0f;

                for (int a = 0; a < volumes.Length; a++)
                {
                    totalVolume += volumes[a];
                }

                // A total above 1.4 is scaled down proportionally. For example, 1.0 and 0.8 (total
                // 1.8) become about 0.78 and 0.62.
                if (totalVolume > 1.4)
                {
                    float multiplier = 1.4f / totalVolume;
                    for (int a = 0; a < volumes.Length; a++)
                        volumes[a] *= multiplier;
                }

                // Before a test drive starts, the car sounds keep whatever volumes they already
                // had.
                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive || raceStarted)
                {
                    for (int a = 0; a < Car.activeCars; a++)
                    {
                        // Engine loudness scales with pitch. The factor is 0.25 at pitch -1, 1.0
                        // at 0 and 1.75 at 1, and the result is capped at 1.
                        float engineVolume = Math.Min(volumes[a] * ((Game1.cars[a].carEngineSound.Pitch + 1.0f) * 0.75f + 0.25f), 1.0f);
                        Game1.cars[a].carEngineSound.Volume = engineVolume; //modify this value to balance the mix
                        // Skid volume follows the engine volume. It is scaled by wheelspin / 10 or
                        // by |drift| / 40, each capped at 1.
                        if (Game1.gameState == GameState.Intro && Game1.animationLoopCounter >= 825) //Prevents intermittent wind sounds playing while menus change
                            Game1.cars[a].carSkidSound.Volume = engineVolume;
                        else if (Game1.cars[a].startLineWheelspin > 0)
                            Game1.cars[a].carSkidSound.Volume = engineVolume * Math.Min(Game1.cars[a].startLineWheelspin / 10.0f, 1.0f);
                        else
                            Game1.cars[a].carSkidSound.Volume = engineVolume * Math.Min(Math.Abs(Game1.cars[a].driftAmount) / 40.0f, 1.0f);
                    }
                }

                if (rockets.Count > 0)
                {
                    for (int a = 0; a < rockets.Count; a++)
                    {
                        rockets[a].volume = 0.0f;
                    }

                    for (int a = 0; a < Camera.activeCameras; a++)
                    {
                        for (int b = 0; b < rockets.Count; b++)
                        {
                            // Rocket loudness falls off more steeply: (1.6 − ln d) / 0.8. It is 1
                            // up to about d = 2.2 and 0 from about d = 4.95. The same 1.4 total
                            // cap follows.
                            rockets[b].volume += (float)Math.Max(Math.Min((1.6 - Math.Log(Vector3.Distance(Game1.particleEngine.particles[rockets[b].particleIndex].position, carPositions[a]))) / 0.8, 1.0), 0.0);
                        }
                    }

                    totalVolume = 0.0f;
                    for (int a = 0; a < rockets.Count; a++)
                    {
                        totalVolume += rockets[a].volume;
                    }

                    if (totalVolume > 1.4)
                    {
                        float multiplier = 1.4f / totalVolume;
                        for (int a = 0; a < rockets.Count; a++)
                            rockets[a].volume *= multiplier;
                    }

                    for (int a = 0; a < rockets.Count; a++)
                    {
                        rockets[a].sound.Volume = Math.Min(rockets[a].volume, 1.0f);
                    }
                }

                if (!qualifyingLap && Car.activeCars > 1) //cpu cars look left and right
                {
                    // Picks a number from 0 to 39, so with 8 cars some car looks on about one
                    // frame in five. The looking car must be past lap 0 and above half the
                    // terminal velocity.
                    int lookingCar = Game1.random.Next(40);
                    if (lookingCar < Car.activeCars && Game1.cars[lookingCar].lap > 0 && Game1.cars[lookingCar].speed > Car.terminalVelocity[CC] / 2.0f)
                    {
                        for (int a = 0; a < Car.activeCars; a++)
                        {
                            // The other car must be within 2.5 on every axis and on the opposite
                            // side of the track.
                            if (lookingCar != a &&
                                Math.Abs(carPositions[lookingCar].X - carPositions[a].X) < 2.5 &&
                                Math.Abs(carPositions[lookingCar].Y - carPositions[a].Y) < 2.5 &&
                                Math.Abs(carPositions[lookingCar].Z - carPositions[a].Z) < 2.5 &&
                                Game1.cars[lookingCar].onRightSideOfTrack != Game1.cars[a].onRightSideOfTrack)
                            {
                                // The head turns π/6 when the looking car is behind the other car
                                // and π/3 otherwise. The sign follows the car's side of the track,
                                // and ±0.2 of lookingCar jitter is added.
                                Game1.cars[lookingCar].avatar.targetHeadTurn = ((Game1.cars[lookingCar].racePosition > Game1.cars[a].racePosition ? (MathHelper.Pi / 6.0f) : (MathHelper.Pi / 3.0f)) * (Game1.cars[lookingCar].onRightSideOfTrack ? 1 : -1)) + (float)(Game1.random.NextDouble() * 0.4f - 0.2f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the current CC.
        /// </summary>
        public static void resetRace(int laps, int usePowerups)
        {
            resetRace(laps, usePowerups, CC);
        }

        /// <summary>
        /// Must run before updateRace for each race. It resets the finish and music flags and
        /// rebuilds the lights, pickups and hazard lists for the current track, reverseMode and
        /// mirrorMode.
        /// </summary>
        public static void resetRace(int laps, int usePowerups, int CC)
        {
            // Qualifying is one lap whatever laps is.
            totalLaps = (qualifyingLap ? 1 : laps);
            Race.CC = CC;
            raceStarted = false;
            raceFinished = false;
            humanPlayerFinished = false;
            humanPlayerOnLastLap = (totalLaps == 1);
            startedLastLapSong = (totalLaps == 1);
            startedFastSong = (totalLaps == 1);
            winningRaceTime = -1;
            newTrackRecordHolder = -1;

            // Ordinary races draw skids on the shared surface. Qualifying uses one surface per
            // camera, and the others stay inactive.
            skid.active = !qualifyingLap;
            skid.reset();
            for (int a = 0; a < 4; a++)
            {
                skids[a].active = (qualifyingLap && a < Camera.activeCameras);
                skids[a].reset();
            }

            // usePowerups means 0 none, 1 pickup circles at the track's fixed points, and 2 insane
            // random grants without circles. Qualifying forces 0.
            if (qualifyingLap)
            {
                usePowerups = 0;
            }

            if (usePowerups == 1)
            {
                powerUpsOuter = new int[TrackConstants.powerUpPositions[track].Length];
                for (int a = 0; a < TrackConstants.powerUpPositions[track].Length; a++)
                    powerUpsOuter[a] = Game1.particleEngine.addParticle(Particle.ParticleType.PowerUpOuter, TrackConstants.powerUpPositions[track][a]);
            }
            else
            {
                powerUpsOuter = new int[0];
            }

            insanePowerups = (usePowerups == 2);

            // Five lights are placed at x = -0.9, -0.45, 0, 0.45 and 0.9, with Z chosen by
            // reverseMode.
            lights = new int[5];
            for (int a = 0; a < lights.Length; a++)
            {
                lights[a] = Game1.particleEngine.addParticle(Particle.ParticleType.Light, new Vector3((a - 2) * 0.45f, 0.453f, (reverseMode == 1 ? (7.731f) : -0.269f)), Vector3.Zero, reverseMode);
            }

            // Only the index lists are emptied here; shields are reset to -1.
            mines.Clear();
            questionMarks.Clear();
            rockets.Clear();
            for (int a = 0; a < activeShields.Length; a++)
            {
                activeShields[a] = -1;
            }

            orientation = (reverseMode == -1 ? 2 : 0) + (mirrorMode ? 1 : 0);

            // Uses usePowerups after the qualifying override, so qualifying always meets the
            // power-up condition.
            trackRecordAttempt = (totalLaps == 1 && (qualifyingLap || Car.activeCars == 1) && usePowerups == 0);
            // A ghost exists only for a record attempt where the stored record is not above
            // 3000000000 and a ghost array has already been saved.
            ghostCarExists = (trackRecordAttempt && !(Game1.mainStorage.gameSaveData.trackRecords[CC][orientation][track] > 3000000000) && Game1.mainStorage.gameSaveDataGhostCar[track].ghostCar[CC][orientation] != null);
        }

        /// <summary>
        /// Projects the point, taken relative to the corner, onto both sides. It is inside when
        /// each projection lies between 0 and that side's squared length, which holds for
        /// perpendicular sides. With side1 (2,0), side2 (0,1) and point (1,0.5), the projections
        /// are 2 ≤ 4 and 0.5 ≤ 1, so the result is true.
        /// </summary>
        static bool pointInRectangle(Vector2 pointMinusCorner, Vector2 side1, Vector2 side2)
        {
            float d1 = Vector2.Dot(pointMinusCorner, side1);
            float d2 = Vector2.Dot(pointMinusCorner, side2);
            return (0.0f <= d1 && d1 <= Vector2.Dot(side1, side1) && 0.0f <= d2 && d2 <= Vector2.Dot(side2, side2));
        }

        /// <summary>
        /// Drops the carried mine particle at its current position. Game1.inactiveCar serves as a
        /// probe, seeded with the car's trackCollisionIndex, to find the track height and side
        /// there. The mine's yMove is the drop from the particle down to 0.005 above the track,
        /// divided by 16.
        /// </summary>
        public static void addMine(int carIndex)
        {
            int mineIndex = Game1.particleEngine.addParticle(Particle.ParticleType.Mine, Game1.particleEngine.particles[particlesAboveCars[carIndex]].position);

            Game1.inactiveCar.trackCollisionIndex = Game1.cars[carIndex].trackCollisionIndex;
            Game1.inactiveCar.getTrackCollisionIndex(Game1.particleEngine.particles[particlesAboveCars[carIndex]].position);

            // If the probe cannot place the point on the track, the car's own collision index is
            // used instead.
            if (Game1.inactiveCar.trackCollisionIndex == -1) //nudge car back onto track if off edge
                Game1.inactiveCar.trackCollisionIndex = Game1.cars[carIndex].trackCollisionIndex;

            Game1.inactiveCar.setHeightAndDistanceFromCentreAndTrackAngle(Game1.particleEngine.particles[particlesAboveCars[carIndex]].position, false);

            Game1.particleEngine.particles[mineIndex].tag3 = Game1.inactiveCar.onRightSideOfTrack;
            Game1.particleEngine.particles[mineIndex].yMove = (Game1.particleEngine.particles[particlesAboveCars[carIndex]].position.Y - (Game1.inactiveCar.height + 0.005f)) / 16;
            Game1.particleEngine.particles[mineIndex].tag2 = carIndex;
            mines.Add(mineIndex);

            // The carried particle is killed only after its position has been read for the new
            // mine.
            Game1.particleEngine.killParticle(particlesAboveCars[carIndex]);

            if (volumes[carIndex] > 0.0f) Audio.playSoundEffect(Game1.messageBoxSound, volumes[carIndex]);
        }

        /// <summary>
        /// Same placement as addMine, with a resting offset of 0.015 above the track.
        /// </summary>
        public static void addQuestionMark(int carIndex)
        {
            int questionMarkIndex = Game1.particleEngine.addParticle(Particle.ParticleType.QuestionMark, Game1.particleEngine.particles[particlesAboveCars[carIndex]].position);

            Game1.inactiveCar.trackCollisionIndex = Game1.cars[carIndex].trackCollisionIndex;
            Game1.inactiveCar.getTrackCollisionIndex(Game1.particleEngine.particles[particlesAboveCars[carIndex]].position);

            if (Game1.inactiveCar.trackCollisionIndex == -1) //nudge car back onto track if off edge
                Game1.inactiveCar.trackCollisionIndex = Game1.cars[carIndex].trackCollisionIndex;

            Game1.inactiveCar.setHeightAndDistanceFromCentreAndTrackAngle(Game1.particleEngine.particles[particlesAboveCars[carIndex]].position, false);

            Game1.particleEngine.particles[questionMarkIndex].tag3 = Game1.inactiveCar.onRightSideOfTrack;
            Game1.particleEngine.particles[questionMarkIndex].yMove = (Game1.particleEngine.particles[particlesAboveCars[carIndex]].position.Y - (Game1.inactiveCar.height + 0.015f)) / 16;
            Game1.particleEngine.particles[questionMarkIndex].tag2 = carIndex;
            questionMarks.Add(questionMarkIndex);

            Game1.particleEngine.killParticle(particlesAboveCars[carIndex]);

            if (volumes[carIndex] > 0.0f) Audio.playSoundEffect(Game1.messageBoxSound, volumes[carIndex]);
        }

        /// <summary>
        /// The rocket's heading is the car's yaw minus driftAmount / 100. For example, a drift of
        /// 20 turns the shot by 0.2.
        /// </summary>
        public static void addRocket(int carIndex)
        {
            int rocketIndex = Game1.particleEngine.addParticle(Particle.ParticleType.Rocket, Game1.particleEngine.particles[particlesAboveCars[carIndex]].position, Game1.cars[carIndex].trackCollisionIndex, carIndex, (Game1.cars[carIndex].carModel.yaw - Game1.cars[carIndex].driftAmount / 100.0f));
            rockets.Add(new RocketData(rocketIndex, carIndex));

            Game1.particleEngine.killParticle(particlesAboveCars[carIndex]);
        }

        /// <summary>
        /// Converts the carried shield into the active one. tag2 restarts at 0, and updateRace
        /// drops the shield once tag2 goes above 600.
        /// </summary>
        public static void activateShield(int carIndex)
        {
            Game1.particleEngine.particles[particlesAboveCars[carIndex]].tag++; // makes transparent outer sphere become grey wireframe
            Game1.particleEngine.particles[particlesAboveCars[carIndex]].tag2 = 0;
            activeShields[carIndex] = particlesAboveCars[carIndex];

            if (volumes[carIndex] > 0.0f) Audio.playSoundEffect(Game1.shieldOnSound, volumes[carIndex]);
        }

        /// <summary>
        /// Fills positions 1 to n, then makes 1000 random swaps (a swap may hit the same slot
        /// twice). Only the first Car.activeCars entries are touched.
        /// </summary>
        public static void randomizeGridPositions()
        {
            for (int a = 0; a < Car.activeCars; a++)
            {
                gridPositions[a] = (a + 1);
            }

            for (int a = 0; a < 1000; a++)
            {
                int random1 = Game1.random.Next(Car.activeCars);
                int random2 = Game1.random.Next(Car.activeCars);
                int gridTmp = gridPositions[random1];
                gridPositions[random1] = gridPositions[random2];
                gridPositions[random2] = gridTmp;
            }
        }

        /// <summary>
        /// Marks all eight slots unset, so the next cycleGridPositions call randomizes.
        /// </summary>
        public static void resetGridPositions()
        {
            for (int a = 0; a < gridPositions.Length; a++)
            {
                gridPositions[a] = -1;
            }
        }

        /// <summary>
        /// Rotates the grid: each car moves forward one slot and the car on slot 1 goes to the
        /// back. For example, 1, 2, 3, 4 becomes 4, 1, 2, 3.
        /// </summary>
        public static void cycleGridPositions()
        {
            if (gridPositions[0] == -1)
            {
                randomizeGridPositions();
            }
            else
            {
                for (int a = 0; a < Car.activeCars; a++)
                {
                    if (gridPositions[a] == 1)
                        gridPositions[a] = Car.activeCars;
                    else
                        gridPositions[a]--;
                }
            }
        }

        public static void resetQualifyingGrid()
        {
            for (int a = 0; a < Car.activeCars; a++)
            {
                gridPositions[a] = 1;
            }
        }

        public static void setGridPositionsFromQualifying()
        {
            for (int a = 0; a < Car.activeCars; a++)
            {
                gridPositions[a] = Game1.cars[a].racePosition;
            }
        }

        /// <summary>
        /// Strikes every other car within 1.0 on every axis of the last frame's snapshot. A shield
        /// absorbs a strike. The caster celebrates only if it hit a car and is on the ground. The
        /// bolts are four particles offset ±0.175 on X and Z.
        /// </summary>
        public static void createLightning(int carIndex)
        {
            bool atLeastOneOtherCar = false;

            for (int a = 0; a < Car.activeCars; a++)
            {
                if (a != carIndex && Math.Abs(carPositions[carIndex].X - carPositions[a].X) < 1.0f && Math.Abs(carPositions[carIndex].Y - carPositions[a].Y) < 1.0f && Math.Abs(carPositions[carIndex].Z - carPositions[a].Z) < 1.0f)
                {
                    if (activeShields[a] != -1)
                    {
                        killShield(a);
                    }
                    else
                    {
                        if (Game1.cars[carIndex].playerIndex >= 0)
                        {
                            Game1.playerStorage[Input.playerControllers[Game1.cars[carIndex].playerIndex]].playerSaveData.powerUpsOtherCarsTakenOut++;
                        }
                        if (Game1.cars[a].playerIndex >= 0)
                        {
                            Game1.playerStorage[Input.playerControllers[Game1.cars[a].playerIndex]].playerSaveData.powerUpsOtherCarsTakenYouOut++;
                            Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutHuman++;
                        }
                        else
                        {
                            Game1.mainStorage.gameSaveData.powerUpsCarsTakenOutCPU++;
                        }
                        Game1.cars[a].makeCarFlyThroughAir();
                        atLeastOneOtherCar = true;
                    }
                }
            }

            if (atLeastOneOtherCar &&
                Game1.cars[carIndex].flyingThroughAirHeight <= 0.0f)
            {
                Game1.cars[carIndex].avatar.performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
            }

            Game1.particleEngine.addParticle(Particle.ParticleType.Lightning, Game1.cars[carIndex].carModel.world.Translation, new Vector3(-0.175f, 0.0f, -0.175f), carIndex);
            Game1.particleEngine.addParticle(Particle.ParticleType.Lightning, Game1.cars[carIndex].carModel.world.Translation, new Vector3(0.175f, 0.0f, -0.175f), carIndex);
            Game1.particleEngine.addParticle(Particle.ParticleType.Lightning, Game1.cars[carIndex].carModel.world.Translation, new Vector3(-0.175f, 0.0f, 0.175f), carIndex);
            Game1.particleEngine.addParticle(Particle.ParticleType.Lightning, Game1.cars[carIndex].carModel.world.Translation, new Vector3(0.175f, 0.0f, 0.175f), carIndex);

            if (volumes[carIndex] > 0.0f) Audio.playSoundEffect(Game1.lightningSound, volumes[carIndex]);

            if (Game1.cars[carIndex].playerIndex >= 0 && Input.controllerVibrationLeft[Input.playerControllers[Game1.cars[carIndex].playerIndex]] < 0.5f)
                Input.controllerVibrationLeft[Input.playerControllers[Game1.cars[carIndex].playerIndex]] = 0.5f;
            if (Game1.cars[carIndex].playerIndex >= 0 && Input.controllerVibrationRight[Input.playerControllers[Game1.cars[carIndex].playerIndex]] < 0.5f)
                Input.controllerVibrationRight[Input.playerControllers[Game1.cars[carIndex].playerIndex]] = 0.5f;
        }

        /// <summary>
        /// On qualifying laps carIndex selects one of the four per-camera surfaces, so it must be
        /// below 4. Otherwise the shared surface is used.
        /// </summary>
        public static void addSkidVertices(Vector3 vertex1, Vector3 vertex2, int lastSkidIndex, int carIndex)
        {
            if (qualifyingLap)
            {
                skids[carIndex].addVertices(vertex1, vertex2, lastSkidIndex);
            }
            else
            {
                skid.addVertices(vertex1, vertex2, lastSkidIndex);
            }
        }

        /// <summary>
        /// Stops the loop sound and optionally plays an explosion at the rocket's last volume
        /// before removing the entry. Callers that loop over rockets go backwards so that the
        /// removal is safe.
        /// </summary>
        private static void killRocket(int index, bool explode)
        {
            Game1.particleEngine.killParticle(rockets[index].particleIndex);

            rockets[index].sound.Stop();
            if (explode)
            {
                if (rockets[index].volume > 0.0f) Audio.playSoundEffect(Game1.explosionSound, Math.Min(rockets[index].volume, 1.0f));

                for (int a = 0; a < 5; a++)
                    Game1.particleEngine.addParticle(Particle.ParticleType.Explosion, Game1.particleEngine.particles[rockets[index].particleIndex].position);
            }

            rockets.RemoveAt(index);
        }

        /// <summary>
        /// Sets tag2 to 601 so that the next expiry pass in updateRace clears the shield. Until
        /// then the shield stays in activeShields. The sound uses the volume of the car that owns
        /// the shield particle.
        /// </summary>
        private static void killShield(int index)
        {
            Game1.particleEngine.particles[activeShields[index]].tag2 = 601;

            if (volumes[Game1.particleEngine.particles[activeShields[index]].carIndex] > 0.0f) Audio.playSoundEffect(Game1.shieldOffSound, volumes[Game1.particleEngine.particles[activeShields[index]].carIndex]);
        }
    }
}
