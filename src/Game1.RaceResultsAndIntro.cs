/*
 * Sets up and runs the screens around a race. goToGame turns the menu choices into a race session:
 * cameras, cars, grid, the qualifying/race alternation, starting positions and statistics.
 * goToRaceResults, updateRaceResults and drawRaceResults run the results screen, and updateIntro
 * with drawIntro plays the logo and a demo race. All of them are driven by the shared
 * animationLoopCounter, plus animationLoopCounter2 on the results screen. The update and draw
 * methods read the same counter, so the frame thresholds they test (80, 160, 350, 380, 430 and the
 * exit value) must stay in step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.IO.IsolatedStorage;

namespace AvatarGrandPrix
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Formats a tick count (100 ns units) as text. Without hours it gives "m:ss.mmm", for
        /// example 754,320,000 ticks → 75,432 ms → "1:15.432". With hours it gives "h:mm:ss" with
        /// no milliseconds, for example 3,723,000 ms → "1:02:03".
        /// </summary>
        private static string getTime(long time, bool includeHours)
        {
            // remove microseconds
            time /= 10000;

            // Whole milliseconds and seconds are cut out of the millisecond total by modulo, so
            // both always fit the Int16 conversion.
            int milliseconds = Convert.ToInt16(time % 1000);
            int seconds = Convert.ToInt16((time / 1000) % 60);
            long minutes;
            long hours = 0;

            // Minutes wrap at 60 only when hours are shown; otherwise every full minute stays in
            // the minutes field, so 125 minutes prints as "125:…".
            if (includeHours)
            {
                hours = time / (3600 * 1000);
                minutes = Convert.ToInt16((time / (60 * 1000)) % 60);
            }
            else
            {
                minutes = time / (60 * 1000);
            }

            return (includeHours ? hours.ToString("0") + ":" + minutes.ToString("00") : minutes.ToString("0")) + ":" + seconds.ToString("00") + (includeHours ? "" : "." + milliseconds.ToString("000"));
        }

        /// <summary>
        /// Truncates both tick counts to whole milliseconds before taking the absolute difference,
        /// so sub-millisecond noise never shows up. For example 12,345 and 25,000 ticks become
        /// 10,000 and 20,000, giving 10,000.
        /// </summary>
        private static long timeDiff(long time1, long time2)
        {
            return Math.Abs(((time1 / 10000) * 10000) - ((time2 / 10000) * 10000));
        }

        /// <summary>
        /// Starts a race session from the current tournament type and save settings. It activates
        /// the track, binds cameras to players, chooses how many cars race, flips the qualifying
        /// flag, resets the race and the cars, places the grid and counts the start in the
        /// statistics. The steps run in order because the car resets read Race.gridPositions, and
        /// that array is filled by the grid call chosen just before.
        /// </summary>
        private static void goToGame()
        {
            // unready avatar guide buttons
            for (int i = 0; i < 4; i++)
            {
                Input.avatars[i].active = false;
            }

            // go to game
            gameState = GameState.Race;
            animationLoopCounter = 0;
            paused = -1;

            // deactivate all models
            GameModel.deactivateAllModels();

            // prepare track
            trackModels[Race.track].active = true;
            trackModelSkies[Race.track].active = true;
            trackModelShadows[Race.track].active = true;
            grid.active = true;

            // determine active cameras
            Camera.activeCameras = 0;
            // Controller slots are packed into the front cars. If only slots 0 and 2 hold
            // controllers, cars[0] gets player 0, cars[1] gets player 2, and two cameras follow
            // those cars.
            for (int i = 0; i < 4; i++)
            {
                if (Input.playerControllers[i] != -1)
                {
                    cars[Camera.activeCameras].playerIndex = i;
                    cars[Camera.activeCameras].avatar.setAvatar(Input.getAvatarDescription(i));
                    cameras[Camera.activeCameras].followingCar = cars[Camera.activeCameras];
                    Camera.activeCameras++;
                }
            }

            // determine active cars
            if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
            {
                // A quick race with quickRaceCPUCars set to 0 runs only the human cars; any other
                // setting fills all eight cars.
                Car.activeCars = mainStorage.gameSaveData.quickRaceCPUCars == 0 ? Camera.activeCameras : 8;
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                Car.activeCars = 8;
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
            {
                Car.activeCars = 1;
            }

            // avatar visibility
            for (int i = 0; i < cars.Length; i++)
            {
                cars[i].avatar.active = (i < Car.activeCars);
            }
            // Every car past the human ones is marked as having no player, including cars left
            // over from an earlier session with more players.
            for (int i = Camera.activeCameras; i < 8; i++)
            {
                cars[i].playerIndex = -1;
            }

            // reset particle engine
            particleEngine.resetParticles();

            // set next race to a qualifying lap if Grand Prix or quick race with the final grid, otherwise leave as is
            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix || (Tournament.tournamentType == Tournament.TournamentType.QuickRace && mainStorage.gameSaveData.quickRaceStartingGrid == 2))
            {
                // The flag toggles on each call, so successive sessions alternate between a
                // qualifying lap and the race that uses its grid. Other modes keep the flag as it
                // was.
                Race.qualifyingLap = !Race.qualifyingLap;
            }

            // reset variables
            if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
            {
                // Only the quick race takes its lap count, power-ups and CC from the save data.
                // The other modes pass fixed values.
                Race.resetRace(mainStorage.gameSaveData.quickRaceNumberOfLaps, mainStorage.gameSaveData.quickRacePowerUps, mainStorage.gameSaveData.quickRaceCC);
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                Race.resetRace(3, 1);
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
            {
                Race.resetRace(1, 0);
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
            {
                Race.resetRace(2, 0, 0);
            }

            // set starting positions
            if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
            {
                // Starting-grid setting 0 shuffles the grid and 1 cycles it. Any other value uses
                // qualifying: a fresh grid for the qualifying lap, or the grid earned in it for
                // the race.
                if (mainStorage.gameSaveData.quickRaceStartingGrid == 0)
                {
                    Race.randomizeGridPositions();
                }
                else if (mainStorage.gameSaveData.quickRaceStartingGrid == 1)
                {
                    Race.cycleGridPositions();
                }
                else if (Race.qualifyingLap)
                {
                    Race.resetQualifyingGrid();
                }
                else
                {
                    Race.setGridPositionsFromQualifying();
                }

                // The second resetCar argument rises linearly with car index, and its range
                // depends on quickRaceCPUCars. For settings 1 to 5, car 0 gets 0.7125, 0.76875,
                // 0.775, 0.821875 and 0.95625, and car 7 reaches 0.8, 0.9, 0.95, 0.975 and 1.0.
                // Any other setting gives 0.
                for (int i = 0; i < Car.activeCars; i++)
                {
                    if (mainStorage.gameSaveData.quickRaceCPUCars == 1)
                    {
                        cars[i].resetCar(Race.gridPositions[i], i * 0.0125f + 0.7125f);
                    }
                    else if (mainStorage.gameSaveData.quickRaceCPUCars == 2)
                    {
                        cars[i].resetCar(Race.gridPositions[i], i * 0.01875f + 0.76875f);
                    }
                    else if (mainStorage.gameSaveData.quickRaceCPUCars == 3)
                    {
                        cars[i].resetCar(Race.gridPositions[i], i * 0.025f + 0.775f);
                    }
                    else if (mainStorage.gameSaveData.quickRaceCPUCars == 4)
                    {
                        cars[i].resetCar(Race.gridPositions[i], i * 0.021875f + 0.821875f);
                    }
                    else if (mainStorage.gameSaveData.quickRaceCPUCars == 5)
                    {
                        cars[i].resetCar(Race.gridPositions[i], i * 0.00625f + (9f + 9f / 16f) / 10f);
                    }
                    else
                    {
                        cars[i].resetCar(Race.gridPositions[i], 0);
                    }
                }
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                if (Race.qualifyingLap)
                {
                    Race.resetQualifyingGrid();
                }
                else
                {
                    Race.setGridPositionsFromQualifying();
                }

                for (int i = 0; i < Car.activeCars; i++)
                {
                    // Grand Prix cars span 0.78125 for car 0 to 1.0 for car 7 in steps of 0.03125.
                    cars[i].resetCar(Race.gridPositions[i], i * 0.03125f + 0.78125f);
                }
            }
            else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial || Tournament.tournamentType == Tournament.TournamentType.TestDrive)
            {
                // Time trial and test drive reset only the first car, on grid position 1.
                Race.resetQualifyingGrid();
                cars[0].resetCar(1, 0);
            }

            // position track after reversing race mode to avoid sliding if it wasn't used
            grid.position(0, 0, Race.reverseMode == 1 ? 8 : 0);
            // Reverse mode 1 places the grid 8 units along the third axis with no turn. Every
            // other mode leaves it at the origin, turned by π on the second rotation argument.
            grid.rotate(null, Race.reverseMode == 1 ? 0 : (float)Math.PI, null);

            // rich presence
            Tournament.setPresence();

            // statistics
            if (Tournament.tournamentType != Tournament.TournamentType.TestDrive)
            {
                // Every counter is indexed by CC, orientation and, for per-track counts, track. A
                // session counts as a qualifying lap, a single-player race (one camera) or a
                // multiplayer race.
                if (Race.qualifyingLap)
                {
                    mainStorage.gameSaveData.qualifyingLaps[Race.CC][Race.orientation][Race.track]++;
                    // player-specific statistics
                    for (int i = 0; i < 4; i++)
                    {
                        // All four player save slots are incremented here, not only those with a
                        // controller.
                        playerStorage[i].playerSaveData.qualifyingLaps[Race.CC][Race.orientation][Race.track]++;
                    }
                }
                else if (Camera.activeCameras == 1)
                {
                    mainStorage.gameSaveData.singlePlayerRacesStarted[Race.CC][Race.orientation][Race.track]++;
                    // player-specific statistics
                    for (int i = 0; i < 4; i++)
                    {
                        playerStorage[i].playerSaveData.singlePlayerRacesStarted[Race.CC][Race.orientation][Race.track]++;
                    }
                }
                else
                {
                    mainStorage.gameSaveData.multiplayerRacesStarted[Race.CC][Race.orientation][Race.track]++;
                    // player-specific statistics
                    for (int i = 0; i < 4; i++)
                    {
                        playerStorage[i].playerSaveData.multiplayerRacesStarted[Race.CC][Race.orientation][Race.track]++;
                    }
                }

                if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    // A Grand Prix counts as started only on the qualifying lap of track 0. Its
                    // race sessions count separately, and later qualifying laps add to neither
                    // counter.
                    if (Race.track == 0 && Race.qualifyingLap)
                    {
                        mainStorage.gameSaveData.GPTournamentsStarted[Race.CC][Race.orientation]++;

                        // player-specific statistics
                        for (int i = 0; i < 4; i++)
                        {
                            playerStorage[i].playerSaveData.GPTournamentsStarted[Race.CC][Race.orientation]++;
                        }
                    }
                    else if (!Race.qualifyingLap)
                    {
                        mainStorage.gameSaveData.GPRacesStarted[Race.CC][Race.orientation]++;

                        // player-specific statistics
                        for (int i = 0; i < 4; i++)
                        {
                            playerStorage[i].playerSaveData.GPRacesStarted[Race.CC][Race.orientation]++;
                        }
                    }
                }
                else if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                {
                    // A time trial counts as a started tournament on track 0, and every time-trial
                    // session counts as a started race.
                    if (Race.track == 0)
                    {
                        mainStorage.gameSaveData.TTTournamentsStarted[Race.CC][Race.orientation]++;

                        // player-specific statistics
                        for (int i = 0; i < 4; i++)
                        {
                            playerStorage[i].playerSaveData.TTTournamentsStarted[Race.CC][Race.orientation]++;
                        }
                    }

                    mainStorage.gameSaveData.TTRacesStarted[Race.CC][Race.orientation]++;

                    // player-specific statistics
                    for (int i = 0; i < 4; i++)
                    {
                        playerStorage[i].playerSaveData.TTRacesStarted[Race.CC][Race.orientation]++;
                    }
                }
            }

            // start race start song
            Audio.playSong(raceStartSong, false);
        }

        /// <summary>
        /// Switches to the results screen with both animation counters at zero, which also closes
        /// the statistics panel. Only the track models are reactivated, and the view is a single
        /// camera. The Tournament calls here prepare the starting standings and the fastest lap
        /// before updateRaceResults begins counting.
        /// </summary>
        public static void goToRaceResults()
        {
            gameState = GameState.RaceResults;
            animationLoopCounter = 0;
            animationLoopCounter2 = 0;

            // deactivate all models
            GameModel.deactivateAllModels();

            // One full-screen camera is used for the results backdrop, whatever the number of
            // players.
            Camera.activeCameras = 1;

            // prepare track
            trackModels[Race.track].active = true;
            trackModelSkies[Race.track].active = true;
            trackModelShadows[Race.track].active = true;

            // tournament scoring
            Tournament.checkInitialPositions();

            // calculate fastest lap
            Tournament.calculateFastestLap();
        }

        /// <summary>
        /// Runs the results timeline, one step per frame. The counter slides the table in (0–80),
        /// waits at 80 for input, and slides out and back in showing points (80–240). It counts
        /// points up from 280, applies the scores at 380 and reorders the rows until 430. From
        /// 1,000,000,000,000 it fades out for 64 frames and then leaves. animationLoopCounter2
        /// separately slides the statistics panel in and out.
        /// </summary>
        private static void updateRaceResults()
        {
            // The counter stops at 80, so the first table stays on screen until the player presses
            // a button.
            if (animationLoopCounter != 80)
            {
                animationLoopCounter++;
            }

            // The scores are applied exactly once. A skip from below 380 applies them itself and
            // jumps to 430, which is past this check; a press at exactly 380 does not apply them
            // again.
            if (animationLoopCounter == 380)
            {
                Tournament.updateTournamentScores();
            }

            if (Input.stateStart(true, 0) || Input.stateA(true, 0))
            {
                // 161 − counter jumps to the mirrored point of the slide curve, so the slide-out
                // starts where the slide-in had reached. For example, a press that raises the
                // counter to 30 sets it to 131, and sin(131π/160) equals sin(29π/160), the offset
                // of the frame before.
                if (animationLoopCounter <= 80)
                {
                    // skip ahead
                    animationLoopCounter = 161 - animationLoopCounter;
                }
                else if (animationLoopCounter > 400 && animationLoopCounter < 1000000000000)
                {
                    // The exit phase starts here; the frames from this value up to the exit fade
                    // the music and the screen.
                    animationLoopCounter = 1000000000000; // skip ahead to certain point
                }
                else if (animationLoopCounter < 1000000000000)
                {
                    // A press anywhere between 81 and 400 skips to the settled standings at 430.
                    if (animationLoopCounter < 380)
                    {
                        Tournament.updateTournamentScores();
                    }
                    animationLoopCounter = 430;
                }
            }
            else if (Input.stateB(true, 0))
            {
                // B works only once the standings are settled and before the exit starts. The
                // first press sets 1, which opens the panel; later presses negate the value, so
                // the animation reverses from the point it had reached.
                if (animationLoopCounter >= 430 && animationLoopCounter < 1000000000000)
                {
                    animationLoopCounter2 = (animationLoopCounter2 != 0 ? -animationLoopCounter2 : 1);
                }
            }

            // Positive values climb to 60 (panel fully open). Negative values climb to 0 (closed)
            // and stop there, so pressing B at 30 gives −30, which returns smoothly to 0.
            if (animationLoopCounter2 < 60 && animationLoopCounter2 != 0)
            {
                animationLoopCounter2++;
            }

            // The exit frame is reached 64 frames after the exit phase begins. Quick races and
            // Grand Prix each pick their next screen here.
            if (animationLoopCounter == 1000000000064)
            {
                MediaPlayer.Stop();

                if (Tournament.tournamentType == Tournament.TournamentType.QuickRace)
                {
                    backToTitleScreen(false, Race.qualifyingLap ? 5 : 3);
                }
                else if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
                {
                    // A Grand Prix moves to the next track only after a race, because the
                    // qualifying lap and the race of a track share one index.
                    if (!Race.qualifyingLap)
                    {
                        Race.track++;
                    }

                    // After the last track the podium shows that track, so the index is
                    // pulled back into range.
                    if (Race.track == TrackConstants.totalTracks)
                    {
                        Race.track = TrackConstants.totalTracks - 1;
                        goToPodium();
                    }
                    else
                    {
                        backToTitleScreen(false, Race.qualifyingLap ? 5 : 8);
                    }
                }
            }
            else if (animationLoopCounter >= 1000000000000)
            {
                // Music volume falls linearly from 100 at the start of the exit phase to 0 at the
                // exit frame, by 1.5625 per frame.
                Audio.setMediaPlayerVolumeRelativeToGameVolume((int)((1000000000064 - animationLoopCounter) * 1.5625));
            }

            // position change sound
            int maxPointsToBeGiven = 0;
            // Finds the largest award of any car this session: qualifying points, or finishing
            // points plus the fastest-lap bonus. The ternary binds the addition to the race branch
            // only.
            for (int i = 0; i < Car.activeCars; i++)
            {
                int pointsToBeGivenToCar = Race.qualifyingLap ? Tournament.pointsForQualifyingPositions[Car.activeCars - 1][cars[i].racePosition - 1] : Tournament.pointsForFinishingPositions[Car.activeCars - 1][cars[i].racePosition - 1] + Tournament.pointsForFastestLap[i];
                if (pointsToBeGivenToCar > maxPointsToBeGiven)
                {
                    maxPointsToBeGiven = pointsToBeGivenToCar;
                }
            }
            // (counter − 280) / 4 is the number of points counted so far, the same figure
            // drawRaceResults shows. With a top award of 10, ticks play at counts 1–9 (frames
            // 284–316), and the final sound plays at frame 320.
            if ((animationLoopCounter - 280) % 4 == 0 && (animationLoopCounter - 280) / 4 == maxPointsToBeGiven)
            {
                Audio.playSoundEffect(messageBoxSound);
            }
            else if ((animationLoopCounter - 280) % 4 == 0 && (animationLoopCounter - 280) / 4 > 0 && (animationLoopCounter - 280) / 4 < maxPointsToBeGiven)
            {
                Audio.playSoundEffect(menuSelectSound);
            }
        }

        /// <summary>
        /// Draws the results table with positions and offsets computed from the same counters that
        /// updateRaceResults advances. Rows slide horizontally, so changing a threshold in one
        /// method means changing it in the other.
        /// </summary>
        private static void drawRaceResults()
        {
            // The backdrop starts opaque and thins by 2 alpha per frame until it settles at 100.
            spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, (byte)Math.Max(255 - animationLoopCounter * 2, 100)));

            Text.drawText((Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? "GRAND PRIX " : "") + (Race.qualifyingLap ? "QUALIFYING " : "RACE ") + "RESULTS", 1, -999999, 72, new Color((byte)192, (byte)192, (byte)255, (byte)Math.Min(animationLoopCounter * 4, 255)), new Color(Color.Black, (byte)Math.Min(animationLoopCounter * 4, 255)));

            // 50.92958 is 160/π, so each curve is sin(π·t/160). sin1 is SW (off screen) at 0, 0 at
            // 80, SW again at 160 and 0 at 240. sin3 slides in from SW to 0 between frames 350 and
            // 430, and sin2 slides out from 0 to SW between frames 360 and 440.
            int sin1 = SW - (int)(Math.Abs(Math.Sin(Math.Min(animationLoopCounter, 240) / 50.92958f)) * SW);
            int sin2 = (int)(Math.Abs(Math.Sin(Math.Min(Math.Max(animationLoopCounter - 360, 0), 80) / 50.92958f)) * SW);
            int sin3 = SW - (int)(Math.Abs(Math.Sin(Math.Min(Math.Max(animationLoopCounter - 350, 0), 80) / 50.92958f)) * SW);

            for (int i = 0; i < Car.activeCars; i++)
            {
                // Even rows get +1 and odd rows −1, so alternate rows enter from opposite sides.
                int side = ((i + 1) % 2) * 2 - 1;

                // The rank labels stay in fixed rows. Each missing car shifts the block down by
                // 27.5, half of the 55-pixel row, so the table stays vertically centred; four cars
                // shift it by 110.
                spriteBatch.Draw(racePositionImages, new Vector2(sin1 * side + 126, i * 55 + 127.5f + (8 - Car.activeCars) * 27.5f), new Rectangle(i * 226, 0, 226, 182), racePositionColours[i], 0, Vector2.Zero, 0.3f, SpriteEffects.None, 0);

                // (10 − activeCars) / 2 adds the same centring to each car's row, which is 1 with
                // eight cars.
                float position = (10 - Car.activeCars) / 2f;
                if (animationLoopCounter < 160)
                {
                    position += cars[i].racePosition - 1;
                }
                else if (animationLoopCounter < 380)
                {
                    position += Tournament.tournamentPositions[i] - 1;
                }
                else if (animationLoopCounter >= 380 && animationLoopCounter < 430)
                {
                    // Between frames 380 and 430 the row is interpolated linearly from the
                    // previous standing to the new one. A car moving from third to first sits at
                    // offset 1 at frame 405.
                    position += ((Tournament.previousTournamentPositions[i] - 1) * (430 - animationLoopCounter) + (Tournament.tournamentPositions[i] - 1) * (animationLoopCounter - 380)) / 50f;
                }
                else
                {
                    position += Tournament.tournamentPositions[i] - 1;
                }

                // Subtracting the centring leaves the row's rank, so the car's side matches the
                // label row it currently occupies rather than its car index.
                side = ((int)(position - (8 - Car.activeCars) / 2f) % 2) * 2 - 1;

                // Points counted so far: 0 before frame 280, then one more every four frames. The
                // value drops to 0 at 380, once the applied scores already include the award.
                int points = animationLoopCounter < 380 ? (int)Math.Max((animationLoopCounter - 280) / 4, 0) : 0;

                string gamerTag;
                Texture2D gamerPicture;
                // Cars 0–3 use the gamer tag and picture of the input slot with the same index
                // when that slot holds a controller. Other cars show a colour name and the CPU
                // chip picture.
                if (i >= 4 || Input.playerControllers[i] == -1)
                {
                    gamerTag = CPUCarColours[i];
                    gamerPicture = CPUChip;
                }
                else
                {
                    gamerTag = Input.getGamerTag(i);
                    gamerPicture = Input.getGamerPicture(i);
                }
                if (gamerPicture != null)
                {
                    spriteBatch.Draw(gamerPicture, new Vector2(sin1 * side + 230, position * 55 + 100), null, Color.White, 0f, new Vector2(32, 32), 0.8f, SpriteEffects.None, 0);
                }

                // sin5 goes from 0 at animationLoopCounter2 = 0 to 2000 at ±60, pushing the main
                // table off to the right while the statistics panel opens.
                int sin5 = (int)(-(Math.Cos(Math.Abs(animationLoopCounter2) * MathHelper.PiOver2 / 60f)) * 2000) + 2000;
                // Tags wider than 400 pixels in the medium font switch to font 0 with a lower
                // baseline.
                if (Text.mediumFont.MeasureString(gamerTag).X > 400)
                {
                    Text.drawText(gamerTag, 0, sin1 * side + sin5 + 273, (int)(position * 55) + 80, carColours[i]);
                }
                else
                {
                    Text.drawText(gamerTag, 1, sin1 * side + sin5 + 273, (int)(position * 55) + 67, carColours[i]);
                }

                int basePoints = Race.qualifyingLap ? Tournament.pointsForQualifyingPositions[Car.activeCars - 1][cars[i].racePosition - 1] : Tournament.pointsForFinishingPositions[Car.activeCars - 1][cars[i].racePosition - 1];
                int extraPoints = Race.qualifyingLap ? 0 : Tournament.pointsForFastestLap[i];
                if (animationLoopCounter < 160)
                {
                    // Finish times are greyed when the time of the final lap is zero.
                    Text.drawText(getTime(cars[i].time, false), 1, sin1 * side - 999815, (int)(position * 55) + 67, cars[i].lapTimes[Race.totalLaps - 1] == 0 ? Color.SlateGray : Color.White);
                }
                else
                {
                    // The total counts up by the points already counted, capped at this car's
                    // award, and uses the singular when it equals exactly 1.
                    Text.drawText(Tournament.tournamentPoints[i] + Math.Min(points, basePoints + extraPoints) + " Point" + (Tournament.tournamentPoints[i] + Math.Min(points, basePoints + extraPoints) == 1 ? "" : "s"), 1, sin1 * side + sin5 - 999815, (int)(position * 55) + 67);
                }
                if (animationLoopCounter < 160)
                {
                    // The pending award counts down as the total counts up. With a base of 8, a
                    // bonus of 1 and 5 points counted, this shows "+4". Before frame 160 the
                    // fastest-lap bonus is listed separately as "FL".
                    Text.drawText("+" + (Math.Max(basePoints - points, 0)) + (extraPoints != 0 ? " +" + extraPoints + " FL" : ""), 1, sin1 * side + sin2 - 999595, (int)(position * 55) + 67, racePositionColours[cars[i].racePosition - 1]);
                }
                else
                {
                    Text.drawText("+" + (Math.Max(basePoints + extraPoints - points, 0)), 1, sin1 * side + sin2 - 999595, (int)(position * 55) + 67, racePositionColours[cars[i].racePosition - 1]);
                }

                // A smaller position number means a climb, so a move from 5th to 2nd draws a green
                // arrow with 3. A drop draws the arrow flipped and red. The sin3 offset keeps both
                // off screen before frame 350.
                if (Tournament.previousTournamentPositions[i] > Tournament.tournamentPositions[i])
                {
                    spriteBatch.Draw(positionChangeArrow, new Vector2(sin3 + sin5 + 1024, (int)(position * 55) + 73), null, new Color(160, 255, 160), 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                    Text.drawText((Tournament.previousTournamentPositions[i] - Tournament.tournamentPositions[i]).ToString(), 1, sin3 + sin5 + 1105, (int)(position * 55) + 67, new Color(160, 255, 160));
                }
                else if (Tournament.previousTournamentPositions[i] < Tournament.tournamentPositions[i])
                {
                    spriteBatch.Draw(positionChangeArrow, new Vector2(sin3 + sin5 + 1024, (int)(position * 55) + 73), null, new Color(255, 160, 160), 0, Vector2.Zero, 0.8f, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 0);
                    Text.drawText((Tournament.tournamentPositions[i] - Tournament.previousTournamentPositions[i]).ToString(), 1, sin3 + sin5 + 1105, (int)(position * 55) + 67, new Color(255, 160, 160));
                }

                // The statistics panel sits about 2000 pixels to the right and slides in by sin6,
                // which reaches 2000 when animationLoopCounter2 reaches ±60.
                if (animationLoopCounter >= 430)
                {
                    int sin6 = (int)(Math.Sin(Math.Abs(animationLoopCounter2) * MathHelper.PiOver2 / 60f) * 2000);
                    Text.drawText(gamerTag, 0, sin1 * side - sin6 + 2273, (int)(position * 55) + 67, carColours[i]);
                    Text.drawText(Tournament.tournamentPoints[i] + " Point" + (Tournament.tournamentPoints[i] == 1 ? "" : "s"), 0, 2650 - sin6, (int)(position * 55) + 67);
                    Text.drawText("Race Time: " + getTime(Tournament.tournamentTotalTimes[i], false), 0, 2825 - sin6, (int)(position * 55) + 67);
                    for (int j = 0; j < Car.activeCars; j++)
                    {
                        // One entry per finishing place gives how many times this car finished
                        // there, coloured like that rank.
                        Text.drawText("P" + (j + 1) + ": " + Tournament.tournamentFinishingPositions[i, j], 0, j * 107 - sin6 + 2273, (int)(position * 55) + 93, racePositionColours[j]);
                    }
                }
            }

            int buttonsX = -1, buttonsY = -1;
            // Buttons slide up with sin1 before frame 160 and with sin3 after frame 350; between
            // those frames none are drawn. Only the later bar adds the Statistics button.
            if (animationLoopCounter < 160)
            {
                buttonsX = 452;
                buttonsY = sin1 + 569;
            }
            else if (animationLoopCounter > 350)
            {
                buttonsX = 268;
                buttonsY = sin3 + 569;
                spriteBatch.Draw(buttonBImage, new Vector2(buttonsX + 450, buttonsY), Color.White);
                Text.drawText("Statistics", 1, buttonsX + 545, buttonsY + 10, buttonBColour);
            }
            if (buttonsY != -1)
            {
                // The guide image is a strip of 80-pixel cells. Controller index + 1 picks the
                // cell, so "no controller" (−1) picks the first cell.
                spriteBatch.Draw(guideButtonImage, new Vector2(buttonsX, buttonsY), new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), Color.White);
                spriteBatch.Draw(buttonAImage, new Vector2(buttonsX + 80, buttonsY), Color.White);
                Text.drawText("Continue", 1, buttonsX + 175, buttonsY + 10, buttonAColour);
            }

            // The fade to black starts with the exit phase and is fully opaque by its 64th frame,
            // when the screen changes.
            spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color((byte)0, (byte)0, (byte)0, Convert.ToByte(Math.Max(Math.Min((animationLoopCounter - 1000000000000) * 4, 255), 0))));
        }

        /// <summary>
        /// Runs the intro: logo music at frame 1, an engine sound at 260, and at 300 a demo race of
        /// eight CPU cars on track 0 with the title music looping. The cars are released at 825,
        /// and at 1200 the game goes to the title screen. Any Start, A, Back or B press between 300
        /// and 1200 skips ahead.
        /// </summary>
        private static void updateIntro()
        {
            animationLoopCounter++;

            // The skip sets the counter to 1200, so the title-screen branch below runs in this
            // same update.
            if (animationLoopCounter > 300 && animationLoopCounter < 1200)
            {
                if (Input.stateStart(true) || Input.stateA(true) || Input.stateBack(true) || Input.stateB(true))
                {
                    for (int i = 0; i < cars.Length; i++)
                    {
                        cars[i].carEngineSound.Stop();
                        cars[i].carSkidSound.Stop();
                    }
                    animationLoopCounter = 1200;
                }
            }

            if (animationLoopCounter == 1)
            {
                Audio.playSong(logoSong, false);
            }
            else if (animationLoopCounter == 260)
            {
                Audio.playSoundEffect(engineStartSound);
            }
            else if (animationLoopCounter == 300)
            {
                Audio.playSong(titleSong, true);

                // reset cars
                Camera.activeCameras = 1;
                // The demo uses one free camera that follows no car and all eight cars with no
                // player, each reset onto grid slot i + 1.
                Car.activeCars = 8;
                cameras[0].followingCar = null;

                for (int i = 0; i < cars.Length; i++)
                {
                    cars[i].avatar.active = true;
                    cars[i].playerIndex = -1;
                    cars[i].resetCar(i + 1, 1);
                }

                // reset particle engine
                particleEngine.resetParticles();

                // reset important variables
                Race.resetRace(1, 0, 2);

                // deactivate all models
                GameModel.deactivateAllModels();

                // prepare track;
                trackModels[0].active = true;
                trackModelSkies[0].active = true;
                trackModelShadows[0].active = true;

                // prepare grid
                grid.position(0, 0, 8);
                // The grid is placed 8 units out, the same offset goToGame uses for reverse mode
                // 1.
                grid.active = true;

                // reset particle engine
                particleEngine.resetParticles();
            }
            else if (animationLoopCounter == 825)
            {
                // The cars wait on the grid for 525 frames after setup before the demo race
                // starts.
                Race.raceStarted = true;
            }
            else if (animationLoopCounter == 1200)
            {
                Race.track = 5;
                backToTitleScreen(true, 0);
            }

            // do race
            if (animationLoopCounter > 300)
            {
                Race.updateRace();
            }
            // fade race in
            if (animationLoopCounter > 300 && animationLoopCounter <= 300 + 50)
            {
                // After each race update during the first 50 demo frames, engine volume is scaled
                // by (counter − 300) / 50, for example by 0.5 at frame 325.
                for (int i = 0; i < 8; i++)
                {
                    cars[i].carEngineSound.Volume *= (animationLoopCounter - 300) / 50f;
                }
            }
        }

        /// <summary>
        /// Draws the intro over the demo race. A black overlay and the studio logo cover frames up
        /// to 350. The game logo's pieces drop and slide in from frame 920, shrink between 1090 and
        /// 1105, and are covered by a fade to black from 1100.
        /// </summary>
        private static void drawIntro()
        {
            byte fadeAcross;
            // The overlay is opaque until frame 299, clears by frame 350 and becomes opaque again
            // by frame 1151, at 5 alpha per frame.
            if (animationLoopCounter >= 1100)
            {
                fadeAcross = (byte)MathHelper.Clamp((animationLoopCounter - 1100) * 5, 0, 255);
            }
            else
            {
                fadeAcross = (byte)MathHelper.Clamp((350 - animationLoopCounter) * 5, 0, 255);
            }
            spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color((byte)0, (byte)0, (byte)0, fadeAcross));

            if (animationLoopCounter <= 350)
            {
                // The splash frame starts at 0 at frame 60 and holds at 66 from frame 192. The
                // sheet stores 17 cells of 417×120 per column, so frame 20 reads column 1, row 3.
                int splash = (int)Math.Max(Math.Min(animationLoopCounter / 2 - 30, 66), -1);
                if (splash > -1)
                {
                    spriteBatch.Draw(bsLogo, new Vector2(640, 360), new Rectangle(splash / 17 * 417, splash % 17 * 120, 417, 120), new Color((byte)255, (byte)255, (byte)255, fadeAcross), 0f, new Vector2(208.5f, 60f), 1f, SpriteEffects.None, 0f);
                }

                byte fadeTextAway;
                if (animationLoopCounter < 250)
                {
                    // The text fades in from frame 200. From frame 250 it follows the overlay
                    // alpha, so it fades out together with the logo.
                    fadeTextAway = (byte)Math.Max((animationLoopCounter - 200) * 5, 0);
                }
                else
                {
                    fadeTextAway = 255;
                }
                Text.drawText(".com", 0, 798, 385, new Color((byte)255, (byte)255, (byte)255, animationLoopCounter < 250 ? fadeTextAway : fadeAcross), new Color((byte)0, (byte)0, (byte)0, animationLoopCounter < 250 ? fadeTextAway : fadeAcross), fadeTextAway / 255f, 0f, false);
            }

            // Zoom is 1 until frame 1090 and falls to 0.75 by frame 1105, which shrinks the logo
            // and pulls its pieces together.
            float zoom = MathHelper.Clamp((1150 - animationLoopCounter) / 60f, 0.75f, 1f);
            // The flag eases down with the sine of up to 90 degrees over 90 frames from 920. At
            // zoom 1 its y moves from −248 to 400.
            spriteBatch.Draw(gameLogoFlag, new Vector2(640, ((float)(Math.Sin(MathHelper.ToRadians(MathHelper.Clamp(animationLoopCounter - 920, 0, 90))) * 648) - 320) * zoom + 72), null, Color.White, 0f, new Vector2(342, 248), zoom, SpriteEffects.None, 0f);
            spriteBatch.Draw(gameLogoAvatar, new Vector2(640, ((float)(Math.Sin(MathHelper.ToRadians(MathHelper.Clamp((animationLoopCounter - 980) * 2, 0, 90))) * 186) - 129) * zoom + 72), null, Color.White, 0f, new Vector2(206, 57), zoom, SpriteEffects.None, 0f);
            // These pieces move twice as fast, over 45 frames from 980. "Grand" enters from the
            // left, ending at x 640, and "Prix" from the right, ending 640 pixels left of SW.
            spriteBatch.Draw(gameLogoGrand, new Vector2((float)(Math.Sin(MathHelper.ToRadians(MathHelper.Clamp((animationLoopCounter - 980) * 2, 0, 90))) * 995) - 355, zoom * 232 + 72), null, Color.White, 0f, new Vector2(355, 116), zoom, SpriteEffects.None, 0f);
            spriteBatch.Draw(gameLogoPrix, new Vector2(SW - (float)(Math.Sin(MathHelper.ToRadians(MathHelper.Clamp((animationLoopCounter - 980) * 2, 0, 90))) * 893) + 253, zoom * 433 + 72), null, Color.White, 0f, new Vector2(253, 109), zoom, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// For each player car with an active question-mark effect, tints that player's viewport
        /// with a scrolling rainbow whose colour and opacity follow the effect counter.
        /// </summary>
        private void drawPowerUpEffects()
        {
            // yellow boxes
            for (int i = 0; i < Camera.activeCameras; i++)
            {
                if (cars[i].questionMarkEffect > 0)
                {
                    int x, y;
                    Vector2 scale;
                    // The viewport layout matches the split-screen setup. Two players sit side by
                    // side or stacked depending on the vertical-split setting, and three or four
                    // use quadrants, so player 3 gets the one at (640, 360).
                    if (Camera.activeCameras == 1)
                    {
                        x = 0;
                        y = 0;
                        scale = Vector2.One;
                    }
                    else if (Camera.activeCameras == 2)
                    {
                        if (mainStorage.gameSaveData.verticalSplitScreen)
                        {
                            x = 640 * i;
                            y = 0;
                            scale = new Vector2(0.5f, 1f);
                        }
                        else
                        {
                            x = 0;
                            y = 360 * i;
                            scale = new Vector2(1, 0.5f);
                        }
                    }
                    else
                    {
                        x = 640 * (i % 2);
                        y = 360 * (i / 2);
                        scale = new Vector2(0.5f, 0.5f);
                    }
                    // The colour table is indexed by effect × length / 120, which stays in range
                    // only while the effect is below 120.
                    Color modelColour = Particle.itemBox_Colours[cars[i].questionMarkEffect * Particle.itemBox_Colours.Length / 120];
                    // Opacity is 5 × (80 − |effect − 80|), capped at 160. An effect of 10 gives
                    // 50, and values from 32 to 128 give the cap.
                    modelColour.A = (byte)MathHelper.Clamp((-Math.Abs(cars[i].questionMarkEffect - 80) + 80) * 5, 0, 160);

                    // The offset (counter × 10) mod 360 wraps every 36 frames. The image's last
                    // offset-wide strip is drawn at the left and the rest after it, so together
                    // they show the image scrolled right with wrap-around.
                    spriteBatch.Draw(rainbowImage, new Vector2(x, y), new Rectangle(SW - (int)((animationLoopCounter * 10) % 360), 0, (int)((animationLoopCounter * 10) % 360), SH), modelColour, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    spriteBatch.Draw(rainbowImage, new Vector2(x + (animationLoopCounter * 10) % 360 * scale.X, y), new Rectangle(0, 0, SW - (int)((animationLoopCounter * 10) % 360), SH), modelColour, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                }
            }
        }
    }
}
