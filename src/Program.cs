using System;

namespace AvatarGrandPrix
{
    public static class Program
    {
        /// <summary>
        /// The running game, read by classes that have no reference of their own to it.
        /// </summary>
        public static Game1 game;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (game = new Game1())
            {
                KeyboardGamePad.start(game);
                game.Run();
            }
        }
    }
}
