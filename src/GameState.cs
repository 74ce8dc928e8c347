namespace AvatarGrandPrix
{
    /// <summary>
    /// Names for the values of Game1.gameState.
    /// </summary>
    public static class GameState
    {
        // The intro, whose demo race needs the race's particles, skids and cars.
        public const int Intro = 0;
        // A race, with its pause menu.
        public const int Race = 3;
        public const int RaceResults = 4;
    }
}
