/*
 * Draws drop-shadowed text through the shared Game1.spriteBatch, picking one of three fonts by a
 * size code. Every drawText overload funnels into the nine-argument version, which by default
 * draws white text with a black shadow, at scale 1, with no rotation and no centring. A coordinate
 * at or below -500000 asks for centring on that screen axis. pageOfText stacks several lines into
 * one block that is centred vertically, with each line centred horizontally. The fonts must be
 * assigned and the sprite batch begun before any call.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace AvatarGrandPrix
{
    sealed class Text
    {
        /// <summary>
        /// All three must be assigned before drawing, since drawText passes the chosen font
        /// straight to DrawString.
        /// </summary>
        public static SpriteFont smallFont, mediumFont, largeFont;

        public static void drawText(string text, byte size, int X, int Y)
        {
            drawText(text, size, X, Y, Color.White, Color.Black, 1, 0, false);
        }
        public static void drawText(string text, byte size, int X, int Y, Color colour)
        {
            drawText(text, size, X, Y, colour, Color.Black, 1, 0, false);
        }
        public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour)
        {
            drawText(text, size, X, Y, colour, shadowColour, 1, 0, false);
        }
        public static void drawText(string text, byte size, int X, int Y, float scale)
        {
            drawText(text, size, X, Y, Color.White, Color.Black, scale, 0, false);
        }
        public static void drawText(string text, byte size, int X, int Y, Color colour, float scale)
        {
            drawText(text, size, X, Y, colour, Color.Black, scale, 0, false);
        }
        public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale)
        {
            drawText(text, size, X, Y, colour, shadowColour, scale, 0, false);
        }

        public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale, float rotation, bool centreText)
        {
            SpriteFont font;
            // Size 0 selects small, 1 selects medium, and any other value selects large.
            switch (size)
            {
                case 0:
                    font = smallFont;
                    break;
                case 1:
                    font = mediumFont;
                    break;
                default:
                    font = largeFont;
                    break;
            }

            // This is a centring sentinel: X + 999999 is kept as an extra offset, so -999999
            // centres exactly and -999989 centres, then shifts 10 pixels right. For example, with
            // SW 1280 and text 200 wide at scale 1, X becomes 540.
            if (X <= -500000)
            {
                // With centreText the origin is the text's middle, so the position only needs to
                // be the screen centre and no measuring is needed here.
                if (centreText)
                    X = (Game1.SW / 2) + X + 999999;
                else
                {
                    float length = font.MeasureString(text).X * scale;
                    X = (int)((Game1.SW - length) / 2f) + X + 999999;    // Zero horizontally align text
                }
            }
            // This follows the same sentinel rule as X, applied to the screen height.
            if (Y <= -500000)
            {
                if (centreText)
                    Y = (Game1.SH / 2) + Y + 999999;
                else
                {
                    float height = font.MeasureString(text).Y * scale;
                    Y = (int)((Game1.SH - height) / 2f) + Y + 999999;    // Zero vertically align text
                }
            }
            Vector2 origin;
            // The origin is half the unscaled measured size, so scale and rotation pivot about the
            // text's centre. Without centreText they pivot about its top-left corner.
            if (centreText)
            {
                origin = font.MeasureString(text);
                origin = new Vector2(origin.X / 2, origin.Y / 2);
            }
            else
                origin = Vector2.Zero;

            // The shadow is drawn first, 2 pixels right and down (an offset that is not scaled),
            // so the main text drawn after it covers it.
            Game1.spriteBatch.DrawString(font, text, new Vector2(X + 2, Y + 2), shadowColour, rotation, origin,
                scale, SpriteEffects.None, 0.0f);
            Game1.spriteBatch.DrawString(font, text, new Vector2(X, Y), colour, rotation, origin,
                scale, SpriteEffects.None, 0.0f);
        }



        #region used for continuing seamlessly from one line to the next and drawing multiple lines (like credits) seamlessly
        /// <summary>
        /// The single colours are expanded into arrays sized by size.Length. The text array needs
        /// at least that many entries.
        /// </summary>
        public static void pageOfText(string[] text, byte[] size, Color colour, Color shadowColour)
        {
            Color[] colourArray = new Color[size.Length], shadowColourArray = new Color[size.Length];
            for (int iSubPage = 0; iSubPage < size.Length; iSubPage++)
                colourArray[iSubPage] = colour;

            for (int iSubPage = 0; iSubPage < size.Length; iSubPage++)
                shadowColourArray[iSubPage] = shadowColour;

            pageOfText(text, size, colourArray, shadowColourArray);
        }

        public static void pageOfText(string[] text, byte[] size, Color[] colour, Color shadowColour)
        {
            Color[] shadowColourArray = new Color[size.Length];

            for (int iSubPage = 0; iSubPage < size.Length; iSubPage++)
                shadowColourArray[iSubPage] = shadowColour;

            pageOfText(text, size, colour, shadowColourArray);
        }


        /// <summary>
        /// The line heights 32, 55 and 100 are fixed per size code rather than measured, and the
        /// loop below must use the same values. For example, sizes {2,0,0} total 164; with SH 720
        /// the first line starts at y 278, and the next two at 378 and 410.
        /// </summary>
        public static void pageOfText(string[] text, byte[] size, Color[] colour, Color[] shadowColour)
        {
            int totalHeight = 0;
            for (int i = 0; i < size.Length; i++)
            {
                switch (size[i])
                {
                    case 0:
                        totalHeight += 32;
                        break;
                    case 1:
                        totalHeight += 55;
                        break;
                    default:
                        totalHeight += 100;
                        break;
                }
            }
            int y = (Game1.SH - totalHeight) / 2;    // Zero vertically align text

            for (int iLine = 0; iLine < size.Length; iLine++)
            {
                // -999999 centres each line horizontally with zero offset. Scale 1 keeps the drawn
                // height in step with the fixed advances.
                drawText(text[iLine], size[iLine], -999999, y, colour[iLine], shadowColour[iLine], 1, 0, false);
                switch (size[iLine])
                {
                    case 0:
                        y += 32;
                        break;
                    case 1:
                        y += 55;
                        break;
                    default:
                        y += 100;
                        break;
                }
            }
        }

        #endregion
    }
}
