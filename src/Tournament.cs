/*
 * Keeps the standings of a series of races for up to eight cars in static arrays: points, rank,
 * previous rank, total time and a count of finishes in each place. resetTournament clears them and
 * prepares the chosen mode, and checkInitialPositions seeds ranks from the grid before anything is
 * scored. calculateFastestLap picks the car that earns the lap bonus and must run before
 * updateTournamentScores for that bonus to count. updateTournamentScores then adds the race's
 * points and re-ranks every active car. setPresence reports the current mode to signed-in gamers.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarGrandPrix
{
    public sealed class Tournament
    {
        public enum TournamentType { QuickRace, GrandPrix, TimeTrial, TestDrive };

        /// <summary>
        /// Indexed by [active cars - 1][finishing position - 1]; only the rows for 2, 3, 4 and 8
        /// cars hold values. With 4 cars, second place earns 7 points.
        /// </summary>
        public static readonly int[][] pointsForFinishingPositions = 
        {
            new int[0],
            new int[] {4, 1},
            new int[] {7, 4, 1},
            new int[] {10, 7, 3, 1},
            new int[0],
            new int[0],
            new int[0],
            new int[] {10, 8, 6, 5, 4, 3, 2, 1}
        };

        /// <summary>
        /// Same indexing, used in place of finishing points when Race.qualifyingLap is set.
        /// </summary>
        public static readonly int[][] pointsForQualifyingPositions = 
        {
            new int[0],
            new int[] {1, 0},
            new int[] {2, 1, 0},
            new int[] {3, 2, 1, 0},
            new int[0],
            new int[0],
            new int[0],
            new int[] {3, 2, 1, 0, 0, 0, 0, 0}
        };

        /// <summary>
        /// Per-car bonus for the current race, filled by calculateFastestLap: 2 for the fastest
        /// car, 0 for the rest.
        /// </summary>
        public static int[] pointsForFastestLap = new int[8];

        public static TournamentType tournamentType;

        /// <summary>
        /// Indexed as [CC, orientation, track]; the last dimension has 8 entries. The values are in ticks, for
        /// example 200000000 ticks is 20 seconds.
        /// </summary>
        public static readonly long[,,] timeTrialTimes = 
        {
            {   {482500000L, 375000000L, 405000000L, 200000000L, 510000000L, 452500000L, 865000000L, 585000000L},
                {482500000L, 375000000L, 405000000L, 200000000L, 510000000L, 452500000L, 865000000L, 585000000L},
                {472500000L, 375000000L, 405000000L, 207500000L, 502500000L, 470000000L, 865000000L, 585000000L},
                {472500000L, 375000000L, 405000000L, 207500000L, 502500000L, 470000000L, 865000000L, 585000000L},
            },
            {   {365000000L, 285000000L, 305000000L, 152500000L, 385000000L, 342500000L, 655000000L, 445000000L},
                {365000000L, 285000000L, 305000000L, 152500000L, 385000000L, 342500000L, 655000000L, 445000000L},
                {360000000L, 285000000L, 305000000L, 157500000L, 380000000L, 355000000L, 655000000L, 445000000L},
                {360000000L, 285000000L, 305000000L, 157500000L, 380000000L, 355000000L, 655000000L, 445000000L},
            },
            {   {292500000L, 230000000L, 245000000L, 122500000L, 310000000L, 275000000L, 525000000L, 357500000L},
                {292500000L, 230000000L, 245000000L, 122500000L, 310000000L, 275000000L, 525000000L, 357500000L},
                {287500000L, 230000000L, 245000000L, 125000000L, 305000000L, 285000000L, 525000000L, 357500000L},
                {287500000L, 230000000L, 245000000L, 125000000L, 305000000L, 285000000L, 525000000L, 357500000L},
            }
        };

        /// <summary>
        /// resetTournament sets this false when a time trial starts.
        /// </summary>
        public static bool canChangePlayers = true;

        /// <summary>
        /// tournamentPositions holds 1-based ranks, with 0 meaning not ranked since the last reset;
        /// previousTournamentPositions keeps the ranks from before the latest update.
        /// </summary>
        public static int[] tournamentPoints = new int[8],
                            tournamentPositions = new int[8],
                            previousTournamentPositions = new int[8];
        public static long[] tournamentTotalTimes = new long[8];
        /// <summary>
        /// Indexed as [car, place - 1]: how many races each car finished in each place, used to
        /// break ties on points.
        /// </summary>
        public static int[,] tournamentFinishingPositions = new int[8, 8];
        public static int TTLives;
        public static long totalTimeTrialTime;

        public static void updateTournamentScores()
        {

            // A qualifying lap adds only qualifying points and is left out of the finishing tally,
            // but its time still goes into the total.
            for (int i = 0; i < Car.activeCars; i++)
            {
                if (Race.qualifyingLap)
                {
                    tournamentPoints[i] += pointsForQualifyingPositions[Car.activeCars - 1][Game1.cars[i].racePosition - 1];
                }
                else
                {
                    tournamentPoints[i] +=
                        pointsForFinishingPositions[Car.activeCars - 1][Game1.cars[i].racePosition - 1] +
                        pointsForFastestLap[i];
                    tournamentFinishingPositions[i, Game1.cars[i].racePosition - 1]++;
                }
                tournamentTotalTimes[i] += Game1.cars[i].time;
            }

            // Every car starts at the worst rank and moves up one place for each other car it
            // beats, so the ranks come out as 1..activeCars with no ties.
            for (int i = 0; i < Car.activeCars; i++)
            {
                previousTournamentPositions[i] = tournamentPositions[i];
                tournamentPositions[i] = Car.activeCars;
            }

            // For example, with three cars on 12, 8 and 12 points, where car 0 has one win and car
            // 2 none, car 0 ends at 3 - 2 = 1, car 2 at 2 and car 1 at 3.
            for (int i = 0; i < Car.activeCars; i++)
            {
                for (int j = 0; j < Car.activeCars; j++)
                {
                    if (i != j)
                    {
                        if (tournamentPoints[i] > tournamentPoints[j])
                        {
                            tournamentPositions[i]--;
                        }
                        else if (tournamentPoints[i] == tournamentPoints[j])
                        {
                            // On equal points, finishes are compared place by place from first, so
                            // more wins rank higher, then more second places, and so on. Only if
                            // every count matches does the lower total time win, with the lower
                            // car index as the last tie-break.
                            bool decideByTime = true;
                            for (int l = 0; l < 8; l++)
                            {
                                if (tournamentFinishingPositions[i, l] > tournamentFinishingPositions[j, l])
                                {
                                    tournamentPositions[i]--;
                                    decideByTime = false;
                                    break;
                                }
                                else if (tournamentFinishingPositions[i, l] < tournamentFinishingPositions[j, l])
                                {
                                    decideByTime = false;
                                    break;
                                }
                            }
                            if (decideByTime)
                            {
                                if (tournamentTotalTimes[i] < tournamentTotalTimes[j] ||
                                    tournamentTotalTimes[i] == tournamentTotalTimes[j] && i < j)
                                {
                                    tournamentPositions[i]--;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeros all eight slots, not just the active ones; zeroing tournamentPositions is what
        /// lets checkInitialPositions seed the ranks again.
        /// </summary>
        public static void resetTournament(TournamentType tournamentType)
        {

            for (int i = 0; i < 8; i++)
            {
                tournamentPoints[i] = 0;
                tournamentPositions[i] = 0;
                previousTournamentPositions[i] = 0;
                tournamentTotalTimes[i] = 0;
                pointsForFastestLap[i] = 0;
                for (int j = 0; j < 8; j++)
                {
                    tournamentFinishingPositions[i, j] = 0;
                }
            }

            Tournament.tournamentType = tournamentType;

            // Grand prix and time trial always start from the first track.
            if (tournamentType == TournamentType.GrandPrix ||
                tournamentType == TournamentType.TimeTrial)
            {
                Race.track = 0;
            }

            if (tournamentType == TournamentType.TimeTrial)
            {
                // A time trial starts with three lives, a zero running total and player changes
                // locked.
                Input.clearControllersInGame(true);
                canChangePlayers = false;
                TTLives = 3;
                totalTimeTrialTime = 0;
            }

            Race.resetGridPositions();

            Race.qualifyingLap = false;

            // Every car, active or not, gets a new random avatar.
            for (int i = 0; i < Game1.cars.Length; i++)
            {
                Game1.cars[i].avatar.newRandom();
            }
        }

        public static void checkInitialPositions()
        {

            // Seeds only after a reset, detected by car 0 having rank 0. It then copies the grid
            // position of every car in Game1.cars into both rank arrays.
            if (tournamentPositions[0] == 0)
            {
                for (int i = 0; i < Game1.cars.Length; i++)
                {
                    tournamentPositions[i] = Game1.cars[i].racePosition;
                    previousTournamentPositions[i] = Game1.cars[i].racePosition;
                }
            }
        }

        public static void calculateFastestLap()
        {

            long fastestLapTime = long.MaxValue;
            int fastestLapCar = 0;

            for (int i = 0; i < Car.activeCars; i++)
            {
                for (int j = 0; j < Race.totalLaps; j++)
                {
                    // Only lap times above 0 count. A strictly smaller time is needed to take the
                    // lead, so on equal times the lower-indexed car keeps it.
                    if (Game1.cars[i].lapTimes[j] > 0 &&
                        Game1.cars[i].lapTimes[j] < fastestLapTime)
                    {
                        fastestLapTime = Game1.cars[i].lapTimes[j];
                        fastestLapCar = i;
                    }
                }
            }

            // If no car has a positive lap time, fastestLapCar stays 0 and car 0 receives the 2
            // points.
            for (int i = 0; i < pointsForFastestLap.Length; i++)
            {
                pointsForFastestLap[i] = (i == fastestLapCar ? 2 : 0);
            }
        }

        /// <summary>
        /// Sets the presence of each signed-in gamer from the tournament type. A quick race counts
        /// as single player with one camera and multiplayer otherwise.
        /// </summary>
        public static void setPresence()
        {

            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (tournamentType == TournamentType.TimeTrial)
                    gamer.Presence.PresenceMode = GamerPresenceMode.TimeAttack;
                else if (tournamentType == TournamentType.TestDrive)
                    gamer.Presence.PresenceMode = GamerPresenceMode.FreePlay;
                else if (tournamentType == TournamentType.GrandPrix)
                    gamer.Presence.PresenceMode = GamerPresenceMode.CampaignMode;
                else if (tournamentType == TournamentType.QuickRace)
                {
                    if (Camera.activeCameras == 1)
                        gamer.Presence.PresenceMode = GamerPresenceMode.SinglePlayer;
                    else
                        gamer.Presence.PresenceMode = GamerPresenceMode.Multiplayer;
                }
            }
        }
    }
}
