using Microsoft.Xna.Framework;

namespace AvatarGrandPrix
{
    /// <summary>
    /// A simple class for track-related things.
    /// </summary>
    public sealed partial class TrackConstants
    {
        /// <summary>
        /// The total number of tracks.
        /// </summary>
        public const int totalTracks = 8;

        /// <summary>
        /// Track collision data, one array per track.
        /// </summary>
        public static readonly float[][] trackCollision;

        /// <summary>
        /// The radius of each track.
        /// </summary>
        public static float[] trackRadius;

        /// <summary>
        /// Minimum X coordinate of each track.
        /// </summary>
        public static float[] minTrackX;

        /// <summary>
        /// Minimum Z coordinate of each track.
        /// </summary>
        public static float[] minTrackZ;

        /// <summary>
        /// The lengths of the tracks.
        /// </summary>
        public static int[] trackLength;

        /// <summary>
        /// Power-up positions in world space, unlike the two-dimensional minimap positions.
        /// </summary>
        public static Vector3[][] powerUpPositions;

        /// <summary>
        /// Power-up positions on the map.
        /// </summary>
        public static Vector2[][] mapPowerUpPositions;

        /// <summary>
        /// Mirrored counterpart of mapPowerUpPositions for drawing power-ups on the minimap.
        /// </summary>
        public static Vector2[][] mapPowerUpPositionsMirror;

        /// <summary>
        /// Start-finish line positions on the map.
        /// </summary>
        public static Vector2[,] mapStartFinishLine;

        /// <summary>
        /// Raw course angles for each track; trackAnglesInterpolated holds the smoothed ones.
        /// </summary>
        public static float[][] trackAnglesActual;

        /// <summary>
        /// Smoothed course angles for each track, kept apart from the raw values in
        /// trackAnglesActual.
        /// </summary>
        public static float[][] trackAnglesInterpolated;
    }
}
