using System;
using Microsoft.Xna.Framework;

namespace AvatarGrandPrix
{
    public partial class TrackConstants
    {
        static TrackConstants()
        {
            // The plain placeholder layout, the same for every track: a centre line on the
            // rectangle [0,16] x [-9,17] with corner radius 8, driven with left turns. Quad 0 runs
            // straight up X = 0 from Z = -1 to 9 and holds the grid and the lap line; then a half
            // circle round (8, 9), down X = 16 and a half circle round (8, -1) back to the start,
            // in steps of about 0.5 (26 a quarter circle, 20 along X = 16). The map images must be
            // 84 x 119 pixels.
            const int rows = 126;
            const float mapWidth = 84, mapHeight = 119;

            trackCollision = new float[totalTracks][];
            trackRadius = new float[totalTracks];
            minTrackX = new float[totalTracks];
            minTrackZ = new float[totalTracks];
            trackLength = new int[totalTracks];
            powerUpPositions = new Vector3[totalTracks][];
            mapPowerUpPositions = new Vector2[totalTracks][];
            mapPowerUpPositionsMirror = new Vector2[totalTracks][];
            mapStartFinishLine = new Vector2[totalTracks, 4];
            trackAnglesActual = new float[totalTracks][];
            trackAnglesInterpolated = new float[totalTracks][];

            for (int t = 0; t < totalTracks; t++)
            {
                trackRadius[t] = 0.6f;
                minTrackX[t] = -4;
                minTrackZ[t] = -13;
                trackLength[t] = 351;

                // Rows of [Ax, Az, Bx, Bz, height, barrierA, barrierB]; A is the right-hand edge
                // when driving forward, 1.5 from the centre line. The last row repeats row 0.
                float[] collision = new float[rows * 7];
                for (int r = 0; r < rows; r++)
                {
                    double x, z, heading;
                    if (r == 0 || r == rows - 1)
                    {
                        x = 0;
                        z = -1;
                        heading = 0;
                    }
                    else if (r <= 53)
                    {
                        heading = (r - 1) * Math.PI / 52;
                        x = 8 - 8 * Math.Cos(heading);
                        z = 9 + 8 * Math.Sin(heading);
                    }
                    else if (r < 73)
                    {
                        heading = Math.PI;
                        x = 16;
                        z = 9 - (r - 53) * 0.5;
                    }
                    else
                    {
                        heading = Math.PI + (r - 73) * Math.PI / 52;
                        x = 8 - 8 * Math.Cos(heading);
                        z = -1 + 8 * Math.Sin(heading);
                    }
                    collision[r * 7 + 0] = (float)(x - 1.5 * Math.Cos(heading));
                    collision[r * 7 + 1] = (float)(z + 1.5 * Math.Sin(heading));
                    collision[r * 7 + 2] = (float)(x + 1.5 * Math.Cos(heading));
                    collision[r * 7 + 3] = (float)(z - 1.5 * Math.Sin(heading));
                    collision[r * 7 + 4] = 0;
                    collision[r * 7 + 5] = 0.3f;
                    collision[r * 7 + 6] = 0.3f;
                }
                trackCollision[t] = collision;

                // One angle per quad: the heading from one row's midpoint to the next (0 = +Z,
                // Pi/2 = +X); the smoothed angles are the circular mean over two quads each side.
                int quads = rows - 1;
                trackAnglesActual[t] = new float[quads];
                trackAnglesInterpolated[t] = new float[quads];
                for (int q = 0; q < quads; q++)
                {
                    float dX = (collision[q * 7 + 7] + collision[q * 7 + 9] - collision[q * 7] - collision[q * 7 + 2]) / 2;
                    float dZ = (collision[q * 7 + 8] + collision[q * 7 + 10] - collision[q * 7 + 1] - collision[q * 7 + 3]) / 2;
                    trackAnglesActual[t][q] = (float)Math.Atan2(dX, dZ);
                }
                for (int q = 0; q < quads; q++)
                {
                    double sin = 0, cos = 0;
                    for (int d = -2; d <= 2; d++)
                    {
                        sin += Math.Sin(trackAnglesActual[t][(q + d + quads) % quads]);
                        cos += Math.Cos(trackAnglesActual[t][(q + d + quads) % quads]);
                    }
                    trackAnglesInterpolated[t][q] = (float)Math.Atan2(sin, cos);
                }

                // Three power-ups 0.35 apart across the road on each of three stretches.
                powerUpPositions[t] = new Vector3[]
                {
                    new Vector3(8, 0.2f, 16.65f), new Vector3(8, 0.2f, 17), new Vector3(8, 0.2f, 17.35f),
                    new Vector3(15.65f, 0.2f, 4), new Vector3(16, 0.2f, 4), new Vector3(16.35f, 0.2f, 4),
                    new Vector3(8, 0.2f, -9.35f), new Vector3(8, 0.2f, -9), new Vector3(8, 0.2f, -8.65f)
                };

                // Map pixels by the minimap's formula for car markers, 3.5 pixels a unit.
                mapPowerUpPositions[t] = new Vector2[powerUpPositions[t].Length];
                mapPowerUpPositionsMirror[t] = new Vector2[powerUpPositions[t].Length];
                for (int p = 0; p < powerUpPositions[t].Length; p++)
                {
                    float mapX = (powerUpPositions[t][p].X - minTrackX[t]) * 3.5f;
                    float mapY = mapHeight - (powerUpPositions[t][p].Z - minTrackZ[t]) * 3.5f;
                    mapPowerUpPositions[t][p] = new Vector2(mapWidth - mapX, mapY);
                    mapPowerUpPositionsMirror[t][p] = new Vector2(mapX + 2, mapY);
                }

                // The lap line is at world (0, 8) forward and (0, 0) in reverse; odd orientations
                // are mirrored.
                for (int o = 0; o < 4; o++)
                {
                    float mapX = (0 - minTrackX[t]) * 3.5f;
                    float mapY = mapHeight - ((o < 2 ? 8 : 0) - minTrackZ[t]) * 3.5f;
                    mapStartFinishLine[t, o] = new Vector2(o % 2 == 1 ? mapX + 2 : mapWidth - mapX, mapY);
                }
            }
        }
    }
}
