/*
 * Shows a modal message box with a title, up to three text lines and one or two button options,
 * and reports which option a given player picked. The counter field drives everything. setMessage
 * sets it to 1, and Update advances it by one each frame while it is nonzero. Positive values
 * animate the opening and accept input, and a choice sets it to -25 so it counts back up to 0
 * while the box closes. draw derives widths, alphas and button scales from counter and response,
 * and callers collect the choice once through getResponse.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class Message : Microsoft.Xna.Framework.GameComponent
    {
        /// <summary>
        /// Controls whether the dark backdrop fades with the box. A choice copies that option's
        /// fade-out flag into it, and setMessage does not reset it, so after a non-fading choice
        /// the next message keeps the backdrop fully dark unless a caller sets it back.
        /// </summary>
        public bool fadeIn = true;

        int playerIndex;
        string title = "";
        string messageLine1 = "";
        string messageLine2 = "";
        string messageLine3 = "";
        string option1Text = "";
        string option2Text = "";
        /// <summary>
        /// 0 means no message is showing. It counts up from 1 while open and from -25 back to 0
        /// while closing.
        /// </summary>
        public int counter = 0;
        float buttonWidth;
        float boxWidth;
        /// <summary>
        /// 0 until an option is chosen, then 1 or 2 until getResponse reads it.
        /// </summary>
        int response = 0;

        /// <summary>
        /// When false, the backdrop stays fully dark while the box closes after that option.
        /// </summary>
        bool fadeOutAfterOption1;
        bool fadeOutAfterOption2;

        public Message(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (counter != 0)
            {
                counter++;

                // Re-checked because the increment turns -1 into 0, which ends the closing
                // animation and stops updates until the next setMessage.
                if (counter != 0)
                {
                    // Input is accepted only while the box is open, not while it closes, and only
                    // when the game window is active.
                    if (counter > 0 && Program.game.IsActive)
                    {
                        // A always picks option 1; Back or B pick option 2, but only when
                        // option2Text is non-empty.
                        if (Input.stateA(true, playerIndex))
                        {
                            response = 1;
                            // Starting at -25 gives 25 frames of closing animation before counter
                            // reaches 0.
                            counter = -25;
                            fadeIn = fadeOutAfterOption1;

                            Input.setKeyboardAndGamePadStates();

                            Audio.playSoundEffect(Game1.menuSelectSound);
                        }
                        else if (option2Text != "" && (Input.stateBack(true, playerIndex) || Input.stateB(true, playerIndex)))
                        {
                            response = 2;
                            counter = -25;
                            fadeIn = fadeOutAfterOption2;

                            Input.setKeyboardAndGamePadStates();

                            Audio.playSoundEffect(Game1.menuSelectSound);
                        }
                    }

                    base.Update(gameTime);
                }
            }
        }

        public void draw()
        {
            byte alpha;
            // The backdrop is held at 195 while closing after an option that does not fade out, or
            // while open with fadeIn false. Otherwise it ramps by 10 per frame; counter 10 gives
            // alpha 100, capped at 195 from counter 20 on.
            if (counter < 0 && (response == 1 && !fadeOutAfterOption1 || response == 2 && !fadeOutAfterOption2) || counter >= 0 && !fadeIn)
            {
                alpha = 195;
            }
            else
            {
                alpha = (byte)Math.Min(Math.Abs(counter) * 10, 195);
            }
            Game1.spriteBatch.Draw(Game1.whiteScreen, Vector2.Zero, new Color((byte)0, (byte)0, (byte)0, alpha));

            Color colour = new Color(Color.White, (byte)Math.Min(Math.Abs(counter) * 10, 255));

            // The box widens over the first 12 frames in 10-pixel steps; with boxWidth 600 and
            // counter 6 it is 300 wide. While closing it stays at full width until |counter| drops
            // below 12.
            float currentBoxWidth = Math.Min(boxWidth, (int)(boxWidth * (Math.Abs(counter) / 12.0f) / 10) * 10);
            float x = 645 - currentBoxWidth / 2;

            // Takes a slice from the middle of the background texture so the visible part stays
            // centred on x = 645 as the box grows.
            Game1.spriteBatch.Draw(Game1.messageBoxBackground, new Vector2(x, 179), new Rectangle((int)((Game1.messageBoxBackground.Width - currentBoxWidth) / 2f), 0, (int)currentBoxWidth - 11, 357), colour);

            // The frame is a 15-pixel left cap, repeated 10-pixel middle segments and a 15-pixel
            // right cap, all cut from the messageBox texture.
            Game1.spriteBatch.Draw(Game1.messageBox, new Vector2(x, 168), new Rectangle(0, 0, 15, 380), colour);
            x += 15;
            int segmentCounter;
            for (segmentCounter = 15; segmentCounter < currentBoxWidth - 30; segmentCounter += 10)
            {
                Game1.spriteBatch.Draw(Game1.messageBox, new Vector2(x, 168), new Rectangle(15, 0, 10, 380), colour);
                x += 10;
            }
            Game1.spriteBatch.Draw(Game1.messageBox, new Vector2(x, 168), new Rectangle(25, 0, 15, 380), colour);

            Text.drawText(title, (byte)1, -999999, 195, new Color((byte)192, (byte)192, (byte)255, colour.A), new Color((byte)0, (byte)0, (byte)0, colour.A));

            int smallYAdjustment = 0;
            if (messageLine3 == "")
                smallYAdjustment += 20;
            if (messageLine2 == "")
                smallYAdjustment += 20;

            alpha = (byte)MathHelper.Clamp(Math.Abs(counter) * 10 - 40, 0, 255);
            Text.drawText(messageLine1, (byte)0, -999999, 289 + smallYAdjustment, new Color((byte)255, (byte)255, (byte)255, alpha), new Color(Color.Black, alpha));
            alpha = (byte)MathHelper.Clamp(Math.Abs(counter) * 10 - 80, 0, 255);
            Text.drawText(messageLine2, (byte)0, -999999, 324 + smallYAdjustment, new Color((byte)235, (byte)235, (byte)235, alpha), new Color(Color.Black, alpha));
            alpha = (byte)MathHelper.Clamp(Math.Abs(counter) * 10 - 120, 0, 255);
            Text.drawText(messageLine3, (byte)0, -999999, 359, new Color((byte)215, (byte)215, (byte)215, alpha), new Color(Color.Black, alpha));

            // While opening, the buttons appear last, from counter 17; while closing they fade
            // with no delay.
            if (this.counter > 0)
            {
                alpha = (byte)MathHelper.Clamp(Math.Abs(counter) * 10 - 160, 0, 255);
            }
            else
            {
                alpha = (byte)MathHelper.Clamp(Math.Abs(counter) * 10, 0, 255);
            }

            float xPosition = Game1.SW / 2 - buttonWidth / 2;

            // Picks an 80-pixel frame from a horizontal strip, indexed by the player's controller
            // value plus one.
            Game1.spriteBatch.Draw(Game1.guideButtonImage, new Vector2(xPosition, 435), new Rectangle((Input.playerControllers[playerIndex] + 1) * 80, 0, 80, 80), new Color(Color.White, alpha));

            // The chosen option's button grows while the box closes, with scale running from 1 at
            // counter -25 to 2 at -5.
            float scale;
            if (response == 1 && counter < 0)
            {
                scale = ((counter + 25) / 20f + 1);
            }
            else
            {
                scale = 1;
            }
            Game1.spriteBatch.Draw(Game1.buttonAImage, new Vector2(xPosition + 130, 475), null, new Color(Color.White, alpha), 0, new Vector2(40, 40), scale, 0, 0);

            xPosition += 180;

            Text.drawText(option1Text, (byte)1, (int)xPosition, 445, new Color(Game1.buttonAColour, alpha), new Color(Color.Black, alpha));

            if (option2Text != "")
            {
                xPosition += Text.mediumFont.MeasureString(option1Text).X + 100;

                if (response == 2 && counter < 0)
                {
                    scale = ((counter + 25) / 20f + 1);
                }
                else
                {
                    scale = 1;
                }
                Game1.spriteBatch.Draw(Game1.buttonBImage, new Vector2(xPosition, 475), null, new Color(Color.White, alpha), 0, new Vector2(40, 40), scale, 0, 0);

                xPosition += 50;
                Text.drawText(option2Text, (byte)1, (int)xPosition, 445, new Color(Game1.buttonBColour, alpha), new Color(Color.Black, alpha));
            }
        }

        public void setMessage(string title, string messageLine1, string messageLine2, string messageLine3, string option1Text, string option2Text, int playerIndex, bool fadeOutAfterOption1, bool fadeOutAfterOption2)
        {

            this.title = title;
            this.messageLine1 = messageLine1;
            this.messageLine2 = messageLine2;
            this.messageLine3 = messageLine3;
            this.option1Text = option1Text;
            this.option2Text = option2Text;
            this.playerIndex = playerIndex;
            this.fadeOutAfterOption1 = fadeOutAfterOption1;
            this.fadeOutAfterOption2 = fadeOutAfterOption2;

            counter = 1;
            response = 0;

            // Width of the option row: option 1's text plus 190, plus option 2's text and 150 more
            // when present. draw centres this row on the screen.
            buttonWidth = Text.mediumFont.MeasureString(option1Text).X + 190;
            if (option2Text != "")
            {
                buttonWidth += Text.mediumFont.MeasureString(option2Text).X + 150;
            }

            // The box is 100 pixels wider than its widest element. The loop then raises the
            // integer part to a multiple of 10 and keeps the fraction, so 543.4 becomes 550.4.
            boxWidth = Math.Max(Math.Max(Math.Max(Math.Max(buttonWidth + 100, Text.mediumFont.MeasureString(title).X + 100), Text.smallFont.MeasureString(messageLine1).X + 100), Text.smallFont.MeasureString(messageLine2).X + 100), Text.smallFont.MeasureString(messageLine3).X + 100);
            while ((int)boxWidth % 10 != 0)
                boxWidth++;

            Input.setKeyboardAndGamePadStates();

            Audio.playSoundEffect(Game1.messageBoxSound);
        }

        /// <summary>
        /// Returns the pending choice once and clears it, so later calls return 0 until another
        /// option is picked.
        /// </summary>
        public int getResponse()
        {

            int response = this.response;
            this.response = 0;
            return response;
        }

        public string getTitle()
        {

            return title;
        }
    }
}
