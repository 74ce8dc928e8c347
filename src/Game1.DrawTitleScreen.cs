/*
 * Draws one frame of the title screen and its menus through the shared spriteBatch, reading
 * animation counters, menu indices, controller slots and saved statistics while assigning no field
 * itself. The signed animationLoopCounter picks the transition in progress and drives the text
 * fade, the background tint, the size and slide of the four-part logo, and the offset that slides
 * the menu in and out. With no controller in slot 0 only the logo and a Start prompt appear.
 * Otherwise the current menu, its option values, a help line and a button bar are drawn, and menu
 * 14 adds a framed statistics panel, with a black exit fade painted last.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;

namespace AvatarGrandPrix
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Every draw goes through the static spriteBatch, so the caller must have called Begin on
        /// it before this runs and must call End afterwards; nothing here begins or ends the batch.
        /// Later draws land on top, so the order is fixed: background tint, logo, then either the
        /// Start prompt or the menu with its panels, and finally the exit fade, which must stay
        /// last to cover everything else.
        /// </summary>
        private static void drawTitleScreen()
        {
            // Leaves before any draw call, so once the exit flag is set not even the background
            // tint of the title screen is painted.
            if (Storage.gameShouldExit)
                return;
            // This alpha is shared by the controls diagram, the statistics frame and all
            // statistics text. Below -2969 it is (-2969 - counter) * 8.5, so -2980 gives 93.5,
            // cast to 93, and -2999 gives exactly 255. From 100 to 129 it is (counter - 100) *
            // 8.5, so 100 gives 0 and 110 gives 85. From 130 up it is fully opaque.
            byte textAlpha;
            if (animationLoopCounter < -2969)
                textAlpha = (byte)((-2969 - animationLoopCounter) * 8.5);
            else if (animationLoopCounter < 130)
                textAlpha = (byte)((animationLoopCounter - 100) * 8.5);
            else
                textAlpha = 255;
            // This is true for the statistics views that have no per-orientation or per-speed
            // breakdown (0, 1, 10 and 13, which the label code below names General, All Tracks,
            // All Tournaments and Power Ups). Rows 2 and 3 of menu 14 and their values are then
            // drawn grey at normal size, even when one of those rows is selected.
            bool forceStatsUnavailable = statisticsSelected <= 1 || statisticsSelected == 10 || statisticsSelected == 13;
            // Counts joined players. Slot 0 always counts because menus only appear once
            // controller 0 is assigned. Slots 1 to 3 count when their controller index is not -1.
            // The statistics player selector treats numberOfPlayers + 1 as the "Press Start" slot.
            int numberOfPlayers = 1;
            // Only the number of filled slots counts, not their positions: with controllers in
            // slots 0, 1 and 3 the total is 3 and the Press Start slot is 4.
            for (int i = 1; i < 4; i++)
                if (Input.playerControllers[i] != -1)
                    numberOfPlayers += 1;
            // This is a dark tint over the whole screen. Between 50 and 99 its alpha is (100 -
            // counter) * 5 but never below 64, so 50 gives 250, 80 gives 100, and anything from 88
            // up is clamped to 64. At every other counter value the tint is a steady 64 of 255.
            if (animationLoopCounter >= 50 && animationLoopCounter < 100)
                spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, (byte)Math.Max((100 - animationLoopCounter) * 5, 64)));
            else
                spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, 64));
            // The menu loop below reuses scale and overwrites it for each item, so the logo scale
            // chosen here does not carry into the menu; xPos feeds only the logo.
            double scale;
            int xPos;
            // The logo is drawn on menu 0 at any counter value. On every other menu it is drawn
            // only while the counter is below 130, which covers the negative transition values and
            // the part of the 0 to 129 range where the logo slides away or is pushed off screen.
            if (titleScreenMenu == 0 || animationLoopCounter < 130)
            {
                // Scale is picked in priority order. Without a controller in slot 0, or with the
                // counter between 1 and 99, it is the full 0.75. When the previous menu was 0,
                // counters -7999 to -7969 use 0.75 - |-7969 - counter| / 100 with a floor of 0.5,
                // so -7979 gives 0.65 and -7999 clamps to 0.5. On menu 0 after menu 0 the same
                // shape centres on 100: 120 gives 0.55 and 130 clamps to 0.5. Any other case uses
                // 0.5.
                if (Input.playerControllers[0] == -1 || (animationLoopCounter > 0 && animationLoopCounter < 100))
                    scale = 0.75f;
                else if (previousTitleScreenMenu == 0 && animationLoopCounter >= -7999 && animationLoopCounter <= -7969)
                    scale = Math.Max(0.75f - Math.Abs(-7969 - animationLoopCounter) / 100f, 0.5f);
                else if (titleScreenMenu == 0 && previousTitleScreenMenu == 0)
                    scale = Math.Max(0.75f - Math.Abs(animationLoopCounter - 100) / 100f, 0.5f);
                else
                    scale = 0.5f;
                // This is the horizontal slide of the logo while a menu other than 0 is showing.
                // Coming from menu 0 with a positive counter the shift is (counter - 100) * 25, so
                // 100 gives 0 and 110 gives 250. For counters from -2999 to -2001 it is -(counter
                // % 1000 + 962) * 25, where C# keeps the remainder negative: -2970 gives -970,
                // hence -(-8) * 25 = 200, and -2962 gives 0. Other cases push the logo 9999 px
                // right, and menu 0 keeps the shift at 0.
                if (titleScreenMenu != 0)
                    if (animationLoopCounter > 0 && previousTitleScreenMenu == 0)
                        xPos = (int)(animationLoopCounter - 100) * 25;
                    else if (animationLoopCounter > -3000 && animationLoopCounter < -2000)
                        xPos = (int)-(animationLoopCounter % 1000 + 962) * 25;
                    else
                        xPos = 9999;
                else
                    xPos = 0;
                // All four logo pieces share one x, 1643 - scale * 1337 + xPos, and differ only in
                // y and origin. With xPos 0 that x is 640.25 at scale 0.75 and 974.5 at scale 0.5.
                // This piece's y at 0.75 is 0.75 * 328 + 72 = 318. The y offsets are multiplied by
                // the same scale as the sprites, so the pieces stay stacked at any size, and each
                // origin is the point that scaling and placement act around.
                spriteBatch.Draw(gameLogoFlag, new Vector2(1643 - (float)scale * 1337 + xPos, (float)scale * 328 + 72), null, Color.White, 0, new Vector2(342, 248), (float)scale, SpriteEffects.None, 0);
                // At scale 0.5 this piece and the next two land at y 100.5, 188 and 288.5. At 0.75
                // they land at 114.75, 246 and 396.75, so the offsets above 72 shrink by a third
                // as the scale drops.
                spriteBatch.Draw(gameLogoAvatar, new Vector2(1643 - (float)scale * 1337 + xPos, (float)scale * 57 + 72), null, Color.White, 0, new Vector2(206, 57), (float)scale, SpriteEffects.None, 0);
                spriteBatch.Draw(gameLogoGrand, new Vector2(1643 - (float)scale * 1337 + xPos, (float)scale * 232 + 72), null, Color.White, 0, new Vector2(355, 116), (float)scale, SpriteEffects.None, 0);
                spriteBatch.Draw(gameLogoPrix, new Vector2(1643 - (float)scale * 1337 + xPos, (float)scale * 433 + 72), null, Color.White, 0, new Vector2(253, 109), (float)scale, SpriteEffects.None, 0);
            }
            // With no controller in slot 0 the screen shows only the tint, the logo, a Start
            // button and its text, sized by getScale of the main counter. The method then returns
            // before the menu and the exit fade, so that fade is never drawn in this state.
            if (Input.playerControllers[0] == -1)
            {
                spriteBatch.Draw(buttonStartImage, new Vector2(306, 525), Color.White);
                Text.drawText("Press Start...", (byte)2, -999943, 505, getScale(animationLoopCounter));
                return;
            }
            else if (animationLoopCounter < 0 || animationLoopCounter >= 100)
            {

                // The slide offset for the whole menu is added to each row's x and subtracted from
                // the y of the help line and the button bar. From 130 upward it stays 0.
                int offset = 0;
                // Arctangent easing toward a rest position of 0. For negative counters the input
                // is -970 - counter % 1000: -2970 gives atan(0), so -639; -2990 gives atan(1.25) *
                // 600 = 537, so -102; and -2999 comes out at about 0. For 100 to 129 the input is
                // counter - 100: 100 gives -639, 110 gives atan(0.625) * 600 = 335, so -304, and
                // 129 ends within a pixel of 0.
                if (animationLoopCounter < 0)
                    offset = (int)(Math.Atan((-970 - animationLoopCounter % 1000) / 16f) * 600) - 639;
                else if (animationLoopCounter < 130)
                    offset = (int)(Math.Atan((animationLoopCounter - 100) / 16f) * 600) - 639;
                // Each menu owns 18 consecutive strings in menuItems, starting at titleScreenMenu
                // * 18. The first 9 are row labels drawn by this loop, and the next 9 are the
                // matching help lines drawn after it. For example, menu 4's row 2 label is entry
                // 74 and its help line is entry 83.
                for (int i = 0; i < 9; i++)
                {
                    // An empty label ends the list, so a menu with fewer than 9 rows stops at its
                    // first blank slot, and any later slot is not drawn even if it holds text.
                    if (menuItems[titleScreenMenu * 18 + i] == "")
                        break;
                    Color itemColour;
                    // This test comes before the selection check, so in the statistics menu the
                    // greyed orientation and speed rows keep normal size and grey colour even when
                    // the cursor is on them.
                    if (forceStatsUnavailable && titleScreenMenu == 14 && (i == 2 || i == 3))
                    {
                        itemColour = Color.Gray;
                        scale = 1.0;
                    }
                    else if (i == menuItemSelected)
                    {
                        // The selected row is tinted light blue and sized by getScale of
                        // animationLoopCounter2, so its size follows a separate counter from the
                        // transition one.
                        itemColour = new Color(192, 192, 255);
                        scale = getScale(animationLoopCounter2);
                    }
                    else
                    {
                        itemColour = Color.White;
                        scale = 1.0;
                    }
                    // Rows step 50 px down and 30 px right each, giving a diagonal list: before
                    // the slide offset, row 0 sits at (128, 112) and row 3 at (218, 262).
                    int xPosition = i * 30 + 128;
                    int yPosition = i * 50 + 112;
                    // This is the vertical correction for a scaled row: minus half of the extra
                    // height the scale adds, measured with mediumFont. A 40 px tall label at scale
                    // 1.2 moves up 4 px; at scale 1.0 the shift is 0.
                    int yCentreOffset = -(int)(Text.mediumFont.MeasureString(menuItems[titleScreenMenu * 18 + i]).Y * ((scale - 1.0) / 2f));
                    // A locked row is greyed and gets a padlock at its start, and the label moves
                    // right by padlock.Width + 5 px. The trial check is reached only when the row
                    // is not locked, so at most one icon is shown. The moved xPosition also shifts
                    // everything drawn after it on this row, including the value text and the
                    // shoulder indicators.
                    if (menuItemLocked(titleScreenMenu, i))
                    {
                        itemColour = Color.Gray;
                        spriteBatch.Draw(padlock, new Vector2(xPosition + offset, yPosition + 4), Color.White);
                        xPosition += padlock.Width + 5;
                    }
                    else if (menuItemLockedTrial(titleScreenMenu, i))
                    {
                        itemColour = Color.Gray;
                        spriteBatch.Draw(trialPadlock, new Vector2(xPosition + offset, yPosition + 4), Color.White);
                        xPosition += padlock.Width + 5;
                    }
                    Text.drawText(menuItems[titleScreenMenu * 18 + i], (byte)1, xPosition + offset, yPosition + yCentreOffset, itemColour, Color.Black, (float)scale, 0, false);
                    // The menu title sits 50 px above the first row but takes the slide offset in
                    // y instead of x. During a transition it therefore moves vertically while the
                    // rows move sideways. It uses row 0's xPosition after any padlock shift.
                    if (i == 0)
                        Text.drawText(menuNames[titleScreenMenu], (byte)1, xPosition, yPosition + offset - 50, new Color(128, 128, 255));
                    // This width places the option values and indicators: the label width grows by
                    // 7.5% and then by 20 px, so a 200 px label gives 235. It is measured from the
                    // unscaled text, so scaling the selected row does not move what is drawn after
                    // it.
                    int itemWidth = (int)(Text.mediumFont.MeasureString(menuItems[titleScreenMenu * 18 + i]).X * 1.075f) + 20;
                    // This is the gap between the left and right shoulder icons on rows that carry
                    // a changeable value. It stays 0 for plain rows, which then get no indicators.
                    int indicatorOffset = 0;
                    // Rows 1 to 5 of menu 4 show the current quick race settings read from
                    // mainStorage's save data. Each row draws an icon or text value and sets its
                    // own indicator gap.
                    if (titleScreenMenu == 4 && i == 1)
                    {
                        string raceCarsOption = "";
                        // CPU car levels 0 to 4 map to names in order, and any other value falls
                        // through to Awesome.
                        if (mainStorage.gameSaveData.quickRaceCPUCars == 0)
                            raceCarsOption = "None";
                        else if (mainStorage.gameSaveData.quickRaceCPUCars == 1)
                            raceCarsOption = "Embarrassing";
                        else if (mainStorage.gameSaveData.quickRaceCPUCars == 2)
                            raceCarsOption = "Poor";
                        else if (mainStorage.gameSaveData.quickRaceCPUCars == 3)
                            raceCarsOption = "Average";
                        else if (mainStorage.gameSaveData.quickRaceCPUCars == 4)
                            raceCarsOption = "Good";
                        else
                            raceCarsOption = "Awesome";
                        // menuIcons is a strip of 48 px frames shared by two rows. This row uses
                        // frame setting + 3, so level 2 reads the rectangle at x 240, while the
                        // power up row below uses frames 0 to 2. The icon sits 119 px past the
                        // item width.
                        spriteBatch.Draw(menuIcons, new Vector2(xPosition + offset + itemWidth + 119, yPosition + 7), new Rectangle((mainStorage.gameSaveData.quickRaceCPUCars + 3) * 48, 0, 48, 48), Color.White);
                        Text.drawText(raceCarsOption, (byte)1, -1000314 + xPosition + offset + itemWidth, yPosition, itemColour);
                        indicatorOffset = 487;
                    }
                    else if (titleScreenMenu == 4 && i == 2)
                    {
                        string racePowerUpsOption = "";
                        // Power up setting 0 shows Off, 1 shows On, and any higher value shows
                        // Insane.
                        if (mainStorage.gameSaveData.quickRacePowerUps == 0)
                            racePowerUpsOption = "Off";
                        else if (mainStorage.gameSaveData.quickRacePowerUps == 1)
                            racePowerUpsOption = "On";
                        else
                            racePowerUpsOption = "Insane";
                        spriteBatch.Draw(menuIcons, new Vector2(xPosition + offset + itemWidth + 119, yPosition + 7), new Rectangle(mainStorage.gameSaveData.quickRacePowerUps * 48, 0, 48, 48), Color.White);
                        Text.drawText(racePowerUpsOption, (byte)1, -1000394 + xPosition + offset + itemWidth, yPosition, itemColour);
                        indicatorOffset = 331;
                    }
                    else if (titleScreenMenu == 4 && i == 3)
                    {
                        string raceStartingGridOption = "";
                        // Grid settings 0 and 1 are the two random modes, and every other value
                        // shows Qualifying Lap.
                        if (mainStorage.gameSaveData.quickRaceStartingGrid == 0)
                            raceStartingGridOption = "Random";
                        else if (mainStorage.gameSaveData.quickRaceStartingGrid == 1)
                            raceStartingGridOption = "Random + Cycle";
                        else
                            raceStartingGridOption = "Qualifying Lap";
                        Text.drawText(raceStartingGridOption, (byte)1, -1000344 + xPosition + offset + itemWidth, yPosition, itemColour);
                        indicatorOffset = 481;
                    }
                    else if (titleScreenMenu == 4 && i == 4)
                    {
                        // The lap count is shown as the stored number without any mapping.
                        Text.drawText(mainStorage.gameSaveData.quickRaceNumberOfLaps.ToString(), (byte)1, -1000485 + xPosition + offset + itemWidth, yPosition, itemColour);
                        indicatorOffset = 200;
                    }
                    else if (titleScreenMenu == 4 && i == 5)
                    {
                        // The speed index maps to engine size as 0 to 50cc, 1 to 100cc and 2 to
                        // 150cc. The statistics speed row and the statistics headers use the same
                        // formula.
                        int cc = mainStorage.gameSaveData.quickRaceCC * 50 + 50;
                        Text.drawText(cc.ToString() + "cc", (byte)1, -1000435 + xPosition + offset + itemWidth, yPosition, itemColour);
                        indicatorOffset = 300;
                    }
                    else if (titleScreenMenu == 6 && i == 0)
                    {
                        // The volume bar is drawn twice at the same spot: first the whole texture
                        // in grey as the track, then the white fill cropped to musicVolume * 3 px
                        // wide, so a volume of 50 fills 150 px.
                        indicatorOffset = 430;
                        spriteBatch.Draw(volume, new Vector2(xPosition + itemWidth + offset + 120, yPosition + 12), new Color(128, 128, 128));
                        spriteBatch.Draw(volume, new Vector2(xPosition + itemWidth + offset + 120, yPosition + 12), new Rectangle(0, 0, mainStorage.gameSaveData.musicVolume * 3, volume.Height), Color.White);
                    }
                    else if (titleScreenMenu == 6 && i == 1)
                    {
                        indicatorOffset = 430;
                        spriteBatch.Draw(volume, new Vector2(xPosition + itemWidth + offset + 120, yPosition + 12), new Color(128, 128, 128));
                        // The sound effect volume uses the same two-layer bar, cropped by its own
                        // setting times 3.
                        spriteBatch.Draw(volume, new Vector2(xPosition + itemWidth + offset + 120, yPosition + 12), new Rectangle(0, 0, mainStorage.gameSaveData.soundEffectVolume * 3, volume.Height), Color.White);
                    }
                    else if (titleScreenMenu == 6 && i == 2)
                    {
                        indicatorOffset = 250;
                        // Boolean settings from the save data are shown as On or Off here and as
                        // Vertical or Horizontal on the next row.
                        Text.drawText(mainStorage.gameSaveData.inGameMusic ? "On" : "Off", (byte)1, -1000459 + xPosition + offset + itemWidth, yPosition, itemColour);
                    }
                    else if (titleScreenMenu == 6 && i == 3)
                    {
                        indicatorOffset = 360;
                        Text.drawText(mainStorage.gameSaveData.verticalSplitScreen ? "Vertical" : "Horizontal", (byte)1, -1000405 + xPosition + offset + itemWidth, yPosition, itemColour);
                    }
                    else if (titleScreenMenu == 11)
                    {
                        // Menu 11 draws a controls diagram instead of a value. The test does not
                        // look at i, so the diagram and notes are drawn once for every non-empty
                        // label in menu 11, all at the same positions and without the slide
                        // offset. Text and shadow colours both carry textAlpha, so the whole
                        // picture fades with the transition.
                        Color textColour = new Color(Color.White, textAlpha);
                        Color shadowColour = new Color(Color.Black, textAlpha);
                        // All diagram text is placed relative to drawAt, so moving this one point
                        // moves the picture and its labels together; the A and B labels take the
                        // matching button colours.
                        Vector2 drawAt = new Vector2(303, 203);
                        spriteBatch.Draw(controller, drawAt, textColour);
                        Text.drawText("Right Trigger -", (byte)0, (int)drawAt.X + 341, (int)drawAt.Y - 14, textColour, shadowColour);
                        Text.drawText("Accelerate", (byte)0, (int)drawAt.X + 368, (int)drawAt.Y + 16, textColour, shadowColour);
                        Text.drawText("Start - Pause", (byte)0, (int)drawAt.X + 114, (int)drawAt.Y + 34, textColour, shadowColour);
                        Text.drawText("Left Trigger - Brake", (byte)0, (int)drawAt.X, (int)drawAt.Y - 32, textColour, shadowColour);
                        Text.drawText("A - Use", (byte)0, (int)drawAt.X + 300, (int)drawAt.Y + 298, new Color(buttonAColour, textAlpha), shadowColour);
                        Text.drawText("Power Up", (byte)0, (int)drawAt.X + 282, (int)drawAt.Y + 328, new Color(buttonAColour, textAlpha), shadowColour);
                        Text.drawText("B - Look", (byte)0, (int)drawAt.X + 404, (int)drawAt.Y + 256, new Color(buttonBColour, textAlpha), shadowColour);
                        Text.drawText("Behind", (byte)0, (int)drawAt.X + 413, (int)drawAt.Y + 286, new Color(buttonBColour, textAlpha), shadowColour);
                        Text.drawText("Left Shoulder -", (byte)0, (int)drawAt.X - 179, (int)drawAt.Y + 15, textColour, shadowColour);
                        Text.drawText("Switch View", (byte)0, (int)drawAt.X - 166, (int)drawAt.Y + 45, textColour, shadowColour);
                        Text.drawText("Left Stick/DPad/Right Stick - ", (byte)0, (int)drawAt.X - 110, (int)drawAt.Y + 301, textColour, shadowColour);
                        Text.drawText("Steer Car", (byte)0, (int)drawAt.X + 20, (int)drawAt.Y + 331, textColour, shadowColour);

                        // Moving the anchor to (360, 68) starts the notes column. Lines are 30 px
                        // apart, and a 60 px gap separates each of the three paragraphs.
                        drawAt.X += 57;
                        drawAt.Y -= 135;
                        textColour = new Color(buttonAColour, textAlpha);
                        Text.drawText("Note: If you have set up", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y, textColour, shadowColour);
                        Text.drawText("your game defaults to", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 30, textColour, shadowColour);
                        Text.drawText("accelerate with buttons", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 60, textColour, shadowColour);
                        Text.drawText("rather than triggers,", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 90, textColour, shadowColour);
                        Text.drawText("the A button becomes", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 120, textColour, shadowColour);
                        Text.drawText("the accelerator and the", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 150, textColour, shadowColour);
                        Text.drawText("right trigger is used", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 180, textColour, shadowColour);
                        Text.drawText("for power ups.", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 210, textColour, shadowColour);

                        textColour = new Color(buttonBColour, textAlpha);
                        Text.drawText("Similarly if you have", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 270, textColour, shadowColour);
                        Text.drawText("your game defaults set", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 300, textColour, shadowColour);
                        Text.drawText("to brake with buttons,", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 330, textColour, shadowColour);
                        Text.drawText("the B button becomes", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 360, textColour, shadowColour);
                        Text.drawText("the brake and the left", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 390, textColour, shadowColour);
                        Text.drawText("trigger is used to look", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 420, textColour, shadowColour);
                        Text.drawText("behind you.", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 450, textColour, shadowColour);

                        textColour = new Color(Color.White, textAlpha);
                        Text.drawText("If you don't understand", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 510, textColour, shadowColour);
                        Text.drawText("any of that, ignore it!", (byte)0, -999999 + (int)drawAt.X, (int)drawAt.Y + 540, textColour, shadowColour);
                    }
                    else if (titleScreenMenu == 14)
                    {
                        // Row 0 of the statistics menu names the chosen view. Values 2 to 9 are
                        // tracks, so view 4 reads "Track 3 - " followed by trackNames[2]. Values
                        // 10 to 12 are tournament views and 0 and 1 are general ones, while
                        // anything above 12 shows Power Ups.
                        if (i == 0)
                        {
                            string menuSelectedString;
                            if (statisticsSelected == 0)
                                menuSelectedString = "General";
                            else if (statisticsSelected == 1)
                                menuSelectedString = "All Tracks";
                            else if (statisticsSelected >= 2 && statisticsSelected <= 9)
                                menuSelectedString = "Track " + (statisticsSelected - 1) + " - " + trackNames[statisticsSelected - 2];
                            else if (statisticsSelected == 10)
                                menuSelectedString = "All Tournaments";
                            else if (statisticsSelected == 11)
                                menuSelectedString = "Single Grand Prix Tournament";
                            else if (statisticsSelected == 12)
                                menuSelectedString = "Single Time Trial Tournament";
                            else
                                menuSelectedString = "Power Ups";
                            Text.drawText(menuSelectedString, (byte)1, -1000190 + xPosition + offset + itemWidth, yPosition, itemColour);
                            indicatorOffset = 790;
                        }
                        else if (i == 1)
                        {
                            // Players 1 to 4 take the B, X, A and Y button colours in that order;
                            // All Players keeps the row's own colour.
                            Color playerColour;
                            if (statisticsPlayerSelected == 1)
                                playerColour = buttonBColour;
                            else if (statisticsPlayerSelected == 2)
                                playerColour = buttonXColour;
                            else if (statisticsPlayerSelected == 3)
                                playerColour = buttonAColour;
                            else if (statisticsPlayerSelected == 4)
                                playerColour = buttonYColour;
                            else
                                playerColour = itemColour;
                            // Slot numberOfPlayers + 1 stands for a player who has not joined yet.
                            // Otherwise the gamertag of that slot's controller is shown.
                            string playerLabel = statisticsPlayerSelected == 0 ? "All Players" : statisticsPlayerSelected + " - " + (statisticsPlayerSelected == numberOfPlayers + 1 ? "Press Start!" : Input.getGamerTag(statisticsPlayerSelected - 1));
                            // When a player is chosen, their controller icon is drawn at 75% size,
                            // at x 716 minus half the label width plus the slide offset.
                            // guideButtonImage holds 80 px frames picked by controller index + 1,
                            // so controller 0 uses the frame at x 80 and index -1 the first frame.
                            if (statisticsPlayerSelected > 0)
                                spriteBatch.Draw(guideButtonImage, new Vector2(716 - Text.mediumFont.MeasureString(playerLabel).X / 2 + offset, yPosition), new Rectangle((Input.playerControllers[statisticsPlayerSelected - 1] + 1) * 80, 0, 80, 80), Color.White, 0.0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0.0f);
                            // A chosen player's label moves 30 px right to leave room for the
                            // icon, while All Players is drawn without that shift.
                            Text.drawText(playerLabel, (byte)1, -1000210 + xPosition + offset + itemWidth + (statisticsPlayerSelected == 0 ? 0 : 30), yPosition, playerColour);
                            indicatorOffset = 750;
                        }
                        else if (i == 2)
                        {
                            // Orientations 0 to 3 read Normal, Mirror, Reverse and Reverse Mirror.
                            // Values above 1 add the Reverse prefix and odd values add Mirror, so
                            // 3 gives "Reverse Mirror" and 2 gives "Reverse " with its trailing
                            // space. The same expression builds the headers of the track, Grand
                            // Prix and Time Trial views.
                            Text.drawText((statisticsOrientationSelected > 1 ? "Reverse " : "") + (statisticsOrientationSelected % 2 == 1 ? "Mirror" : (statisticsOrientationSelected == 0 ? "Normal" : "")), (byte)1, -1000335 + xPosition + offset + itemWidth, yPosition, forceStatsUnavailable ? Color.Gray : itemColour);
                            indicatorOffset = 500;
                        }
                        else if (i == 3)
                        {
                            int cc = statisticsSpeedSelected * 50 + 50;
                            Text.drawText(cc.ToString() + "cc", (byte)1, -1000435 + xPosition + offset + itemWidth, yPosition, forceStatsUnavailable ? Color.Gray : itemColour);
                            indicatorOffset = 300;
                        }
                    }
                    // Rows with a value get a left shoulder icon just past the label and a right
                    // one indicatorOffset further on. Their positions depend on the label width
                    // and the row's gap, not on the value text.
                    if (indicatorOffset > 0)
                    {
                        // Shoulder icons are fully opaque on the selected row and drawn at alpha
                        // 48 of 255 on the others.
                        spriteBatch.Draw(buttonLeftShoulderImage, new Vector2(xPosition + itemWidth + offset, yPosition + 7), i == menuItemSelected ? Color.White : new Color((byte)255, (byte)255, (byte)255, (byte)48));
                        spriteBatch.Draw(buttonRightShoulderImage, new Vector2(xPosition + offset + itemWidth + indicatorOffset, yPosition + 7), i == menuItemSelected ? Color.White : new Color((byte)255, (byte)255, (byte)255, (byte)48));
                    }
                }
                // The help line for the selected row comes from the second half of the menu's
                // 18-slot block, at menuItemSelected + 9. Because offset is subtracted from its y,
                // it starts low during a transition: at offset -639 it sits at y 1208.
                Text.drawText(menuItems[titleScreenMenu * 18 + menuItemSelected + 9], (byte)0, -999999, 569 - offset, new Color(192, 192, 255));
                // Menu 6 has an extra X prompt (X resets the audio and split-screen options), so
                // its button bar starts 113 px further left to stay centred.
                if (titleScreenMenu == 6)
                {
                    // The first icon is controller 0's frame from guideButtonImage at half size,
                    // picked as in the statistics player row. Every x here includes the same +87
                    // shift that the other bar uses.
                    spriteBatch.Draw(guideButtonImage, new Vector2(279 + 87, 605 - offset), new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(buttonAImage, new Vector2(324 + 87, 605 - offset), null, Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    Text.drawText("Select", (byte)0, 369 + 87, 606 - offset, buttonAColour);
                    spriteBatch.Draw(buttonBImage, new Vector2(489 + 87, 605 - offset), null, Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    Text.drawText("Back", (byte)0, 534 + 87, 606 - offset, buttonBColour);
                    spriteBatch.Draw(buttonXImage, new Vector2(654 + 87, 605 - offset), null, Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    Text.drawText("Reset Stats", (byte)0, 699 + 87, 606 - offset, buttonXColour);
                }
                else
                {
                    // Every menu except 6 gets a two-button bar: the controller icon, then A for
                    // Select and B for Back, with each text 45 px right of its button.
                    spriteBatch.Draw(guideButtonImage, new Vector2(392 + 87, 605 - offset), new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(buttonAImage, new Vector2(437 + 87, 605 - offset), null, Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    Text.drawText("Select", (byte)0, 482 + 87, 606 - offset, buttonAColour);
                    spriteBatch.Draw(buttonBImage, new Vector2(602 + 87, 605 - offset), null, Color.White, 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.0f);
                    Text.drawText("Back", (byte)0, 647 + 87, 606 - offset, buttonBColour);
                }
                // Menu 14's panel frame is built from messageBox pieces: a left cap, 98 repeated
                // 10 px middle strips and a right cap. Each piece has a top half read from row 0
                // of the texture and a bottom half read from row 265, both 115 px tall.
                if (titleScreenMenu == 14)
                {
                    Color borderAlpha = new Color(Color.White, textAlpha);
                    double frameX = 135;
                    double frameY = 368;
                    // The shadow behind the frame is a 1003 by 213 black rectangle at (140, 379),
                    // 5 px right of and 11 px below the frame corner, at half of textAlpha.
                    spriteBatch.Draw(whiteScreen, new Vector2((int)frameX + 5, (int)frameY + 11), new Rectangle(0, 0, 1003, 213), new Color(Color.Black, (byte)(textAlpha / 2)));
                    // For the left cap, the top half goes at (135, 368) and the bottom half
                    // directly under it at y 483, since 15 * 8 - 5 is 115.
                    spriteBatch.Draw(messageBox, new Vector2((int)frameX, (int)frameY), new Rectangle(0, 0, 15, 15 * 8 - 5), borderAlpha);
                    spriteBatch.Draw(messageBox, new Vector2((int)frameX, (int)frameY + 15 * 8 - 5), new Rectangle(0, 265, 15, 15 * 8 - 5), borderAlpha);
                    frameX += 15;
                    // y only counts passes: it runs 15, 25 and so on to 985, which is 98 passes.
                    // Each pass draws a 10 px wide strip and then moves frameX on by 10, so frameX
                    // goes from 150 to 1130.
                    for (int y = 15; y < 994; y += 10)
                    {
                        spriteBatch.Draw(messageBox, new Vector2((int)frameX, (int)frameY), new Rectangle(15, 0, 15 - 5, 15 * 8 - 5), borderAlpha);
                        spriteBatch.Draw(messageBox, new Vector2((int)frameX, (int)frameY + 15 * 8 - 5), new Rectangle(15, 265, 15 - 5, 15 * 8 - 5), borderAlpha);
                        frameX += 15 - 5;
                    }
                    // The right cap is read from x 25 of the texture and drawn at the final frameX
                    // of 1130, so the frame spans x 135 to 1145 and y 368 to 598.
                    spriteBatch.Draw(messageBox, new Vector2((int)frameX, (int)frameY), new Rectangle(15 + 5 + 5, 0, 15, 15 * 8 - 5), borderAlpha);
                    spriteBatch.Draw(messageBox, new Vector2((int)frameX, (int)frameY + 15 * 8 - 5), new Rectangle(15 + 5 + 5, 265, 15, 15 * 8 - 5), borderAlpha);
                }
                // The panel shows a prompt instead of figures when the chosen slot is the one past
                // the joined players, or when that player's storage entry is not active.
                // playerStorage is indexed by controller index, not by slot. Statistics are drawn
                // only when neither case holds.
                if (titleScreenMenu == 14 && statisticsPlayerSelected == numberOfPlayers + 1)
                    Text.drawText("Press Start to Join!", (byte)1, -999999, 455, new Color(Color.White, textAlpha));
                else if (titleScreenMenu == 14 && statisticsPlayerSelected > 0 && !playerStorage[Input.playerControllers[statisticsPlayerSelected - 1]].active)
                    Text.drawText("Sign In to Activate Stats!", (byte)1, -999999, 455, new Color(Color.White, textAlpha));
                else if (titleScreenMenu == 14)
                {
                    // Each font colour is a button colour with textAlpha, so every figure fades
                    // with the transition; whiteSmallFont is a dimmer grey used for the view
                    // headers.
                    Color whiteFont = new Color(Color.White, textAlpha);
                    Color blackFont = new Color(Color.Black, textAlpha);
                    Color orangeFont = new Color(buttonBColour, textAlpha);
                    Color blueFont = new Color(buttonXColour, textAlpha);
                    Color greenFont = new Color(buttonAColour, textAlpha);
                    Color yellowFont = new Color(buttonYColour, textAlpha);
                    Color whiteSmallFont = new Color((byte)192, (byte)192, (byte)192, textAlpha);
                    // The three column x values passed to Text.drawText are 330 apart.
                    int positionX1 = -1000329;
                    int positionX2 = -999999;
                    int positionX3 = -999669;
                    // Half-way columns for two-column layouts come from integer division:
                    // (-1000329 + -999999) / 2 = -1000164 and (-999669 + -999999) / 2 = -999834.
                    // They therefore sit 165 either side of the middle column.
                    int positionX1x = (positionX1 + positionX2) / 2;
                    int positionX3x = (positionX3 + positionX2) / 2;
                    // Rows are 30 px apart, and each column block is centred on positionY1. A
                    // block of n lines starts at -15 * (n - 1), so 2 lines use -15 and +15, 3
                    // lines -30 to +30, 4 lines -45 to +45 and 5 lines -60 to +60. That is why the
                    // same heading sits at different heights in branches with different line
                    // counts.
                    int positionY1 = 462;
                    // This is the controller index of the chosen player, or -1 for All Players. It
                    // is read only in the per-player branches, where statisticsPlayerSelected is
                    // above 0.
                    int playerIndex = statisticsPlayerSelected == 0 ? -1 : Input.playerControllers[statisticsPlayerSelected - 1];
                    // View 0 without a player shows game runs and two accumulated durations from
                    // mainStorage. With a player it shows that player's driving style, drifts and
                    // overtakes from playerStorage.
                    if (statisticsSelected == 0)
                    {
                        if (statisticsPlayerSelected == 0)
                        {
                            Text.drawText("Game Runs: " + mainStorage.gameSaveData.gameRuns, (byte)0, positionX2, positionY1 - 60, whiteFont, blackFont);

                            Text.drawText("Game Time", (byte)0, positionX2, positionY1 - 30, orangeFont, blackFont);
                            // getTime is called with true for accumulated durations like this one,
                            // and with false for the record and best times further down.
                            Text.drawText(getTime(mainStorage.gameSaveData.timeRunning, true), (byte)0, positionX2, positionY1, orangeFont, blackFont);

                            Text.drawText("Playing Time", (byte)0, positionX2, positionY1 + 30, blueFont, blackFont);
                            Text.drawText(getTime(mainStorage.gameSaveData.timePlayed, true), (byte)0, positionX2, positionY1 + 60, blueFont, blackFont);
                        }
                        else
                        {
                            Text.drawText("Driving Style", (byte)0, positionX1, positionY1 - 45, whiteFont, blackFont);
                            // Acceleration, braking and drifting are each that frame count over
                            // the player's totalFrames, passed to percentage.
                            Text.drawText("Acceleration: " + percentage(playerStorage[playerIndex].playerSaveData.accelerateFrames, playerStorage[playerIndex].playerSaveData.totalFrames), (byte)0, positionX1, positionY1 - 15, orangeFont, blackFont);
                            Text.drawText("Braking: " + percentage(playerStorage[playerIndex].playerSaveData.brakeFrames, playerStorage[playerIndex].playerSaveData.totalFrames), (byte)0, positionX1, positionY1 + 15, orangeFont, blackFont);
                            Text.drawText("Drifting: " + percentage(playerStorage[playerIndex].playerSaveData.driftFrames, playerStorage[playerIndex].playerSaveData.totalFrames), (byte)0, positionX1, positionY1 + 45, orangeFont, blackFont);

                            Text.drawText("Drifts", (byte)0, positionX2, positionY1 - 30, whiteFont, blackFont);
                            Text.drawText("Total Drifts: " + playerStorage[playerIndex].playerSaveData.drifts, (byte)0, positionX2, positionY1, blueFont, blackFont);
                            // The boost share in brackets appears only once the player has
                            // drifted, so a zero drift count shows the bare number. The win and
                            // usage ratios below use the same rule: the bracket is skipped when
                            // its divisor is 0.
                            Text.drawText("Boosts: " + playerStorage[playerIndex].playerSaveData.driftBoosts + (playerStorage[playerIndex].playerSaveData.drifts > 0 ? " (" + percentage(playerStorage[playerIndex].playerSaveData.driftBoosts, playerStorage[playerIndex].playerSaveData.drifts) + ")" : ""), (byte)0, positionX2, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Overtakes", (byte)0, positionX3, positionY1 - 30, whiteFont, blackFont);
                            Text.drawText("Overtakes: " + playerStorage[playerIndex].playerSaveData.overtakes, (byte)0, positionX3, positionY1, greenFont, blackFont);
                            Text.drawText("Times Overtaken: " + playerStorage[playerIndex].playerSaveData.timesOvertaken, (byte)0, positionX3, positionY1 + 30, greenFont, blackFont);
                        }
                    }
                    else if (statisticsSelected == 1)
                    {
                        // View 1 shows totals summed over all 3 speeds, 4 orientations and
                        // TrackConstants.totalTracks tracks. Racing time is a long and the other
                        // sums are int. Wins and turbo starts are filled only for a chosen player.
                        int totalSingleRacesStarted = 0;
                        int totalMultiplayerRacesStarted = 0;
                        int totalLaps = 0;
                        int totalQualifyingLaps = 0;
                        int totalMultiplayerRaceWins = 0;
                        int totalTurboStarts = 0;
                        long totalRacingTime = 0;
                        if (statisticsPlayerSelected == 0)
                        {
                            // All Players reads mainStorage, taking laps from
                            // lapsCompletedHumanPlayers and time from totalTrackTime.
                            for (int speed = 0; speed < 3; speed++)
                                for (int orientation = 0; orientation < 4; orientation++)
                                    for (int track = 0; track < TrackConstants.totalTracks; track++)
                                    {
                                        totalSingleRacesStarted += mainStorage.gameSaveData.singlePlayerRacesStarted[speed][orientation][track];
                                        totalMultiplayerRacesStarted += mainStorage.gameSaveData.multiplayerRacesStarted[speed][orientation][track];
                                        totalLaps += mainStorage.gameSaveData.lapsCompletedHumanPlayers[speed][orientation][track];
                                        totalQualifyingLaps += mainStorage.gameSaveData.qualifyingLaps[speed][orientation][track];
                                        totalRacingTime += mainStorage.gameSaveData.totalTrackTime[speed][orientation][track];
                                    }
                            Text.drawText("Races Started", (byte)0, positionX1x, positionY1 - 30, whiteFont, blackFont);
                            Text.drawText("Single Player: " + totalSingleRacesStarted, (byte)0, positionX1x, positionY1, orangeFont, blackFont);
                            Text.drawText("Multiplayer: " + totalMultiplayerRacesStarted, (byte)0, positionX1x, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Other", (byte)0, positionX3x, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Laps Completed: " + totalLaps, (byte)0, positionX3x, positionY1 - 15, greenFont, blackFont);
                            Text.drawText("Qualifying Laps: " + totalQualifyingLaps, (byte)0, positionX3x, positionY1 + 15, greenFont, blackFont);
                            Text.drawText("Racing Time: " + getTime(totalRacingTime, true), (byte)0, positionX3x, positionY1 + 45, yellowFont, blackFont);
                        }
                        else
                        {
                            // A chosen player reads arrays of the same shape from their
                            // playerSaveData, with laps in completedLaps and time in
                            // totalRacingTime, and also adds up wins and turbo starts.
                            for (int speed = 0; speed < 3; speed++)
                                for (int orientation = 0; orientation < 4; orientation++)
                                    for (int track = 0; track < TrackConstants.totalTracks; track++)
                                    {
                                        totalSingleRacesStarted += playerStorage[playerIndex].playerSaveData.singlePlayerRacesStarted[speed][orientation][track];
                                        totalMultiplayerRacesStarted += playerStorage[playerIndex].playerSaveData.multiplayerRacesStarted[speed][orientation][track];
                                        totalLaps += playerStorage[playerIndex].playerSaveData.completedLaps[speed][orientation][track];
                                        totalQualifyingLaps += playerStorage[playerIndex].playerSaveData.qualifyingLaps[speed][orientation][track];
                                        totalRacingTime += playerStorage[playerIndex].playerSaveData.totalRacingTime[speed][orientation][track];
                                        totalMultiplayerRaceWins += playerStorage[playerIndex].playerSaveData.multiplayerRaceWins[speed][orientation][track];
                                        totalTurboStarts += playerStorage[playerIndex].playerSaveData.turboStarts[speed][orientation][track];
                                    }
                            Text.drawText("Races Started", (byte)0, positionX1x, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Single Player: " + totalSingleRacesStarted, (byte)0, positionX1x, positionY1 - 15, orangeFont, blackFont);
                            Text.drawText("Multiplayer: " + totalMultiplayerRacesStarted, (byte)0, positionX1x, positionY1 + 15, blueFont, blackFont);
                            Text.drawText("Wins: " + totalMultiplayerRaceWins + (totalMultiplayerRacesStarted == 0 ? "" : " (" + percentage(totalMultiplayerRaceWins, totalMultiplayerRacesStarted) + ")"), (byte)0, positionX1x, positionY1 + 45, blueFont, blackFont);

                            Text.drawText("Other", (byte)0, positionX3x, positionY1 - 60, whiteFont, blackFont);
                            Text.drawText("Laps Completed: " + totalLaps, (byte)0, positionX3x, positionY1 - 30, greenFont, blackFont);
                            Text.drawText("Qualifying Laps: " + totalQualifyingLaps, (byte)0, positionX3x, positionY1, greenFont, blackFont);
                            Text.drawText("Racing Time: " + getTime(totalRacingTime, true), (byte)0, positionX3x, positionY1 + 30, yellowFont, blackFont);
                            // Turbo start chances are all single player starts, multiplayer starts
                            // and qualifying laps together. For example, 6 + 4 + 10 = 20 chances
                            // with 5 turbo starts is shown with percentage(5, 20).
                            Text.drawText("Turbo Starts: " + totalTurboStarts + (totalSingleRacesStarted + totalMultiplayerRacesStarted + totalQualifyingLaps == 0 ? "" : " (" + percentage(totalTurboStarts, totalSingleRacesStarted + totalMultiplayerRacesStarted + totalQualifyingLaps) + ")"), (byte)0, positionX3x, positionY1 + 60, yellowFont, blackFont);
                        }
                    }
                    else if (statisticsSelected >= 2 && statisticsSelected <= 9)
                    {
                        positionY1 += 15;
                        // The header joins the track text from row 0 with the orientation and
                        // engine size, using the same expressions as rows 2 and 3, and sits 90 px
                        // above the shifted positionY1, at y 387.
                        Text.drawText(
                            "Track " + (statisticsSelected - 1) + " - " + trackNames[statisticsSelected - 2] + " - " + (statisticsOrientationSelected > 1 ? "Reverse " : "") + (statisticsOrientationSelected % 2 == 1 ? "Mirror" : (statisticsOrientationSelected == 0 ? "Normal" : "")) + " - " + ((statisticsSpeedSelected * 50 + 50).ToString() + "cc"),
                            (byte)0, positionX2, positionY1 - 90, whiteSmallFont, blackFont);
                        if (statisticsPlayerSelected == 0)
                        {
                            Text.drawText("Races Started", (byte)0, positionX1, positionY1 - 30, whiteFont, blackFont);
                            Text.drawText("Single Player: " + mainStorage.gameSaveData.singlePlayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX1, positionY1, orangeFont, blackFont);
                            Text.drawText("Multiplayer: " + mainStorage.gameSaveData.multiplayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX1, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Other", (byte)0, positionX2, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Laps Completed: " + mainStorage.gameSaveData.lapsCompletedHumanPlayers[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX2, positionY1 - 15, greenFont, blackFont);
                            Text.drawText("Qualifying Laps: " + mainStorage.gameSaveData.qualifyingLaps[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX2, positionY1 + 15, greenFont, blackFont);
                            Text.drawText("Racing Time: " + getTime(mainStorage.gameSaveData.totalTrackTime[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], true), (byte)0, positionX2, positionY1 + 45, yellowFont, blackFont);

                            // A track record counts as set only when the stored time is below
                            // 3000000001. Otherwise the column shows N/A, and the date and holder
                            // arrays are not read.
                            if (mainStorage.gameSaveData.trackRecords[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] < 3000000001)
                            {
                                Text.drawText("Track Record", (byte)0, positionX3, positionY1 - 45, whiteFont, blackFont);
                                Text.drawText(getTime(mainStorage.gameSaveData.trackRecords[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], false), (byte)0, positionX3, positionY1 - 15, orangeFont, blackFont);
                                Text.drawText(getDate(mainStorage.gameSaveData.trackRecordDTs[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2]), (byte)0, positionX3, positionY1 + 15, blueFont, blackFont);
                                Text.drawText(mainStorage.gameSaveData.trackRecordHolders[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX3, positionY1 + 45, greenFont, blackFont);
                            }
                            else
                            {
                                Text.drawText("Track Record", (byte)0, positionX3, positionY1 - 15, whiteFont, blackFont);
                                Text.drawText("N/A", (byte)0, positionX3, positionY1 + 15, orangeFont, blackFont);
                            }
                        }
                        else
                        {
                            Text.drawText("Races Started", (byte)0, positionX1, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Single Player: " + playerStorage[playerIndex].playerSaveData.singlePlayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX1, positionY1 - 15, orangeFont, blackFont);
                            Text.drawText("Multiplayer: " + playerStorage[playerIndex].playerSaveData.multiplayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX1, positionY1 + 15, blueFont, blackFont);
                            Text.drawText("Wins: " + playerStorage[playerIndex].playerSaveData.multiplayerRaceWins[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] + (playerStorage[playerIndex].playerSaveData.multiplayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.multiplayerRaceWins[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], playerStorage[playerIndex].playerSaveData.multiplayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2]) + ")"), (byte)0, positionX1, positionY1 + 45, blueFont, blackFont);

                            Text.drawText("Other", (byte)0, positionX2, positionY1 - 60, whiteFont, blackFont);
                            Text.drawText("Laps Completed: " + playerStorage[playerIndex].playerSaveData.completedLaps[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX2, positionY1 - 30, greenFont, blackFont);
                            Text.drawText("Qualifying Laps: " + playerStorage[playerIndex].playerSaveData.qualifyingLaps[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], (byte)0, positionX2, positionY1, greenFont, blackFont);
                            Text.drawText("Racing Time: " + getTime(playerStorage[playerIndex].playerSaveData.totalRacingTime[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], true), (byte)0, positionX2, positionY1 + 30, yellowFont, blackFont);
                            // These are the chances for a turbo start on this track, speed and
                            // orientation: single player starts plus multiplayer starts plus
                            // qualifying laps. The percentage is left out when that sum is 0.
                            int turboStartChances = playerStorage[playerIndex].playerSaveData.singlePlayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] + playerStorage[playerIndex].playerSaveData.multiplayerRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] + playerStorage[playerIndex].playerSaveData.qualifyingLaps[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2];
                            Text.drawText("Turbo Starts: " + playerStorage[playerIndex].playerSaveData.turboStarts[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] + (turboStartChances == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.turboStarts[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], turboStartChances) + ")"), (byte)0, positionX2, positionY1 + 60, yellowFont, blackFont);

                            // A player's best time uses the same 3000000001 limit as the shared
                            // record. It shows three lines (title, time, date) instead of four,
                            // because no holder name is drawn.
                            if (playerStorage[playerIndex].playerSaveData.trackRecords[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2] < 3000000001)
                            {
                                Text.drawText("Best Time", (byte)0, positionX3, positionY1 - 30, whiteFont, blackFont);
                                Text.drawText(getTime(playerStorage[playerIndex].playerSaveData.trackRecords[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2], false), (byte)0, positionX3, positionY1, orangeFont, blackFont);
                                Text.drawText(getDate(playerStorage[playerIndex].playerSaveData.trackRecordDTs[statisticsSpeedSelected][statisticsOrientationSelected][statisticsSelected - 2]), (byte)0, positionX3, positionY1 + 30, blueFont, blackFont);
                            }
                            else
                            {
                                Text.drawText("Best Time", (byte)0, positionX3, positionY1 - 15, whiteFont, blackFont);
                                Text.drawText("N/A", (byte)0, positionX3, positionY1 + 15, orangeFont, blackFont);
                            }
                        }
                    }
                    else if (statisticsSelected == 10)
                    {
                        // View 10 is a grid. The three speeds form columns 100 px apart around
                        // positionX1 for Grand Prix and around positionX3 for Time Trial. The four
                        // orientations form rows from 60 px above to 30 px below positionY1. These
                        // headers and the cells drawn in the loop use the same offsets.
                        Text.drawText("< Grand Prix", (byte)0, positionX1 + 230, positionY1 - 90, whiteFont, blackFont);
                        Text.drawText("50cc", (byte)0, positionX1 - 100, positionY1 - 90, orangeFont, blackFont);
                        Text.drawText("100cc", (byte)0, positionX1, positionY1 - 90, orangeFont, blackFont);
                        Text.drawText("150cc", (byte)0, positionX1 + 100, positionY1 - 90, orangeFont, blackFont);

                        Text.drawText("Time Trial >", (byte)0, positionX3 - 215, positionY1 - 90, whiteFont, blackFont);
                        Text.drawText("50cc", (byte)0, positionX3 - 100, positionY1 - 90, blueFont, blackFont);
                        Text.drawText("100cc", (byte)0, positionX3, positionY1 - 90, blueFont, blackFont);
                        Text.drawText("150cc", (byte)0, positionX3 + 100, positionY1 - 90, blueFont, blackFont);

                        Text.drawText("Normal", (byte)0, positionX2, positionY1 - 60, greenFont, blackFont);
                        Text.drawText("Mirror", (byte)0, positionX2, positionY1 - 30, greenFont, blackFont);
                        Text.drawText("Reverse", (byte)0, positionX2, positionY1 + 00, greenFont, blackFont);
                        Text.drawText("Reverse Mirror", (byte)0, positionX2, positionY1 + 30, greenFont, blackFont);

                        // These are tournament and race counts summed over every speed and
                        // orientation, used for the two summary lines on each side under the grid.
                        int GPTournamentsStarted = 0;
                        int GPTournamentsWon = 0;

                        int TTTournamentsStarted = 0;
                        int TTTournamentsWon = 0;

                        int GPRacesStarted = 0;
                        int GPRacesWon = 0;

                        int TTRacesStarted = 0;
                        int TTRacesBeatenTime = 0;

                        for (int speed = 0; speed < 3; speed++)
                            for (int orientation = 0; orientation < 4; orientation++)
                            {
                                int position;
                                bool won;
                                if (statisticsPlayerSelected == 0)
                                {
                                    // The shared save counts wins in the ...WonByPlayer arrays,
                                    // while a player's save uses the ...Won arrays, as the other
                                    // branch shows.
                                    position = mainStorage.gameSaveData.GPBestPosition[speed][orientation];
                                    // won becomes true once a time trial total has been stored,
                                    // that is once the value is no longer long.MaxValue.
                                    won = !(mainStorage.gameSaveData.TTBestTotalTime[speed][orientation] == long.MaxValue);

                                    GPTournamentsStarted += mainStorage.gameSaveData.GPTournamentsStarted[speed][orientation];
                                    GPTournamentsWon += mainStorage.gameSaveData.GPTournamentsWonByPlayer[speed][orientation];

                                    TTTournamentsStarted += mainStorage.gameSaveData.TTTournamentsStarted[speed][orientation];
                                    TTTournamentsWon += mainStorage.gameSaveData.TTTournamentsWonByPlayer[speed][orientation];

                                    GPRacesStarted += mainStorage.gameSaveData.GPRacesStarted[speed][orientation];
                                    GPRacesWon += mainStorage.gameSaveData.GPRacesWonByPlayer[speed][orientation];
                                    TTRacesStarted += mainStorage.gameSaveData.TTRacesStarted[speed][orientation];
                                    TTRacesBeatenTime += mainStorage.gameSaveData.TTRacesBeatenTime[speed][orientation];
                                }
                                else
                                {
                                    position = playerStorage[playerIndex].playerSaveData.GPBestPosition[speed][orientation];
                                    won = !(playerStorage[playerIndex].playerSaveData.TTBestTotalTime[speed][orientation] == long.MaxValue);

                                    GPTournamentsStarted += playerStorage[playerIndex].playerSaveData.GPTournamentsStarted[speed][orientation];
                                    GPTournamentsWon += playerStorage[playerIndex].playerSaveData.GPTournamentsWon[speed][orientation];

                                    TTTournamentsStarted += playerStorage[playerIndex].playerSaveData.TTTournamentsStarted[speed][orientation];
                                    TTTournamentsWon += playerStorage[playerIndex].playerSaveData.TTTournamentsWon[speed][orientation];

                                    GPRacesStarted += playerStorage[playerIndex].playerSaveData.GPRacesStarted[speed][orientation];
                                    GPRacesWon += playerStorage[playerIndex].playerSaveData.GPRacesWon[speed][orientation];
                                    TTRacesStarted += playerStorage[playerIndex].playerSaveData.TTRacesStarted[speed][orientation];
                                    TTRacesBeatenTime += playerStorage[playerIndex].playerSaveData.TTRacesBeatenTime[speed][orientation];
                                }
                                // Each cell goes at positionX1 + speed * 100 - 100 and positionY1
                                // + orientation * 30 - 60. Speed 2 with orientation 3 therefore
                                // lands at positionX1 + 100 and positionY1 + 30, under 150cc and
                                // beside Reverse Mirror. A best position of 9 is drawn yellow, and
                                // positions 1 to 8 take racePositionColours[position - 1].
                                Text.drawText(positionSuffix(position), (byte)0, positionX1 + speed * 100 - 100, positionY1 + orientation * 30 - 60, position == 9 ? yellowFont : new Color(racePositionColours[position - 1], textAlpha), blackFont);
                                // Time trial cells show Won in the first position colour, or a
                                // yellow dash.
                                Text.drawText(won ? "Won" : "-", (byte)0, positionX3 + speed * 100 - 100, positionY1 + orientation * 30 - 60, won ? new Color(racePositionColours[0], textAlpha) : yellowFont, blackFont);
                            }
                        // Grand Prix summaries start at a fixed x of 160, and the bracketed win
                        // rate is left out when nothing was started.
                        Text.drawText("GPs: " + GPTournamentsStarted + " - Wins: " + GPTournamentsWon + (GPTournamentsStarted == 0 ? "" : " (" + percentage(GPTournamentsWon, GPTournamentsStarted) + ")"), (byte)0, 160, positionY1 + 60, whiteFont, blackFont);
                        Text.drawText("GP Races: " + GPRacesStarted + " - Wins: " + GPRacesWon + (GPRacesStarted == 0 ? "" : " (" + percentage(GPRacesWon, GPRacesStarted) + ")"), (byte)0, 160, positionY1 + 90, whiteFont, blackFont);

                        // Time trial summaries end at x 1120: the x is 1120 minus the smallFont
                        // width of the text, so a 300 px line starts at 820.
                        string rightText = "TTs: " + TTTournamentsStarted + " - Wins: " + TTTournamentsWon + (TTTournamentsStarted == 0 ? "" : " (" + percentage(TTTournamentsWon, TTTournamentsStarted) + ")");
                        Text.drawText(rightText, (byte)0, 1120 - (int)Text.smallFont.MeasureString(rightText).X, positionY1 + 60, whiteFont, blackFont);
                        rightText = "TT Races: " + TTRacesStarted + " - Wins: " + TTRacesBeatenTime + (TTRacesStarted == 0 ? "" : " (" + percentage(TTRacesBeatenTime, TTRacesStarted) + ")");
                        Text.drawText(rightText, (byte)0, 1120 - (int)Text.smallFont.MeasureString(rightText).X, positionY1 + 90, whiteFont, blackFont);
                    }
                    else if (statisticsSelected == 11)
                    {
                        // Views 11 and 12 show one speed and orientation, with tournament counts
                        // in the left column, race counts in the middle and the best result on the
                        // right.
                        positionY1 += 15;
                        Text.drawText("Grand Prix - " + (statisticsOrientationSelected > 1 ? "Reverse " : "") + (statisticsOrientationSelected % 2 == 1 ? "Mirror" : (statisticsOrientationSelected == 0 ? "Normal" : "")) + " - " + ((statisticsSpeedSelected * 50 + 50).ToString() + "cc"), (byte)0, positionX2, positionY1 - 90, whiteSmallFont, blackFont);

                        Text.drawText("Tournaments", (byte)0, positionX1, positionY1 - 30, whiteFont, blackFont);
                        Text.drawText("Races", (byte)0, positionX2, positionY1 - 30, whiteFont, blackFont);

                        if (statisticsPlayerSelected == 0)
                        {
                            Text.drawText("Started: " + mainStorage.gameSaveData.GPTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX1, positionY1, orangeFont, blackFont);
                            Text.drawText("Won: " + mainStorage.gameSaveData.GPTournamentsWonByPlayer[statisticsSpeedSelected][statisticsOrientationSelected] + (mainStorage.gameSaveData.GPTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(mainStorage.gameSaveData.GPTournamentsWonByPlayer[statisticsSpeedSelected][statisticsOrientationSelected], mainStorage.gameSaveData.GPTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX1, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Started: " + mainStorage.gameSaveData.GPRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX2, positionY1, greenFont, blackFont);
                            Text.drawText("Won: " + mainStorage.gameSaveData.GPRacesWonByPlayer[statisticsSpeedSelected][statisticsOrientationSelected] + (mainStorage.gameSaveData.GPRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(mainStorage.gameSaveData.GPRacesWonByPlayer[statisticsSpeedSelected][statisticsOrientationSelected], mainStorage.gameSaveData.GPRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX2, positionY1 + 30, yellowFont, blackFont);

                            // A stored best position of 9 means no result yet and shows N/A. Any
                            // other value shows the position, the points, the date and, for the
                            // shared save only, who set it, which adds a fifth line.
                            if (mainStorage.gameSaveData.GPBestPosition[statisticsSpeedSelected][statisticsOrientationSelected] == 9)
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 15, whiteFont, blackFont);
                                Text.drawText("N/A", (byte)0, positionX3, positionY1 + 15, orangeFont, blackFont);
                            }
                            else
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 60, whiteFont, blackFont);
                                Text.drawText("Position: " + positionSuffix(mainStorage.gameSaveData.GPBestPosition[statisticsSpeedSelected][statisticsOrientationSelected]), (byte)0, positionX3, positionY1 - 30, orangeFont, blackFont);
                                Text.drawText("Points: " + mainStorage.gameSaveData.GPBestPositionPoints[statisticsSpeedSelected][statisticsOrientationSelected] + " / 120", (byte)0, positionX3, positionY1 + 00, blueFont, blackFont);
                                Text.drawText(getDate(mainStorage.gameSaveData.GPBestPositionWhen[statisticsSpeedSelected][statisticsOrientationSelected]), (byte)0, positionX3, positionY1 + 30, greenFont, blackFont);
                                Text.drawText(mainStorage.gameSaveData.GPBestPositionWho[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX3, positionY1 + 60, yellowFont, blackFont);
                            }
                        }
                        else
                        {
                            Text.drawText("Started: " + playerStorage[playerIndex].playerSaveData.GPTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX1, positionY1, orangeFont, blackFont);
                            Text.drawText("Won: " + playerStorage[playerIndex].playerSaveData.GPTournamentsWon[statisticsSpeedSelected][statisticsOrientationSelected] + (playerStorage[playerIndex].playerSaveData.GPTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.GPTournamentsWon[statisticsSpeedSelected][statisticsOrientationSelected], playerStorage[playerIndex].playerSaveData.GPTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX1, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Started: " + playerStorage[playerIndex].playerSaveData.GPRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX2, positionY1, greenFont, blackFont);
                            Text.drawText("Won: " + playerStorage[playerIndex].playerSaveData.GPRacesWon[statisticsSpeedSelected][statisticsOrientationSelected] + (playerStorage[playerIndex].playerSaveData.GPRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.GPRacesWon[statisticsSpeedSelected][statisticsOrientationSelected], playerStorage[playerIndex].playerSaveData.GPRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX2, positionY1 + 30, yellowFont, blackFont);

                            if (playerStorage[playerIndex].playerSaveData.GPBestPosition[statisticsSpeedSelected][statisticsOrientationSelected] == 9)
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 15, whiteFont, blackFont);
                                Text.drawText("N/A", (byte)0, positionX3, positionY1 + 15, orangeFont, blackFont);
                            }
                            else
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 45, whiteFont, blackFont);
                                Text.drawText("Position: " + positionSuffix(playerStorage[playerIndex].playerSaveData.GPBestPosition[statisticsSpeedSelected][statisticsOrientationSelected]), (byte)0, positionX3, positionY1 - 15, orangeFont, blackFont);
                                Text.drawText("Points: " + playerStorage[playerIndex].playerSaveData.GPBestPositionPoints[statisticsSpeedSelected][statisticsOrientationSelected] + " / 120", (byte)0, positionX3, positionY1 + 15, blueFont, blackFont);
                                Text.drawText(getDate(playerStorage[playerIndex].playerSaveData.GPBestPositionWhen[statisticsSpeedSelected][statisticsOrientationSelected]), (byte)0, positionX3, positionY1 + 45, greenFont, blackFont);
                            }
                        }
                    }
                    else if (statisticsSelected == 12)
                    {
                        positionY1 += 15;
                        Text.drawText("Time Trial - " + (statisticsOrientationSelected > 1 ? "Reverse " : "") + (statisticsOrientationSelected % 2 == 1 ? "Mirror" : (statisticsOrientationSelected == 0 ? "Normal" : "")) + " - " + ((statisticsSpeedSelected * 50 + 50).ToString() + "cc"), (byte)0, positionX2, positionY1 - 90, whiteSmallFont, blackFont);

                        Text.drawText("Tournaments", (byte)0, positionX1, positionY1 - 30, whiteFont, blackFont);
                        Text.drawText("Races", (byte)0, positionX2, positionY1 - 30, whiteFont, blackFont);

                        if (statisticsPlayerSelected == 0)
                        {
                            Text.drawText("Started: " + mainStorage.gameSaveData.TTTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX1, positionY1, orangeFont, blackFont);
                            Text.drawText("Won: " + mainStorage.gameSaveData.TTTournamentsWonByPlayer[statisticsSpeedSelected][statisticsOrientationSelected] + (mainStorage.gameSaveData.TTTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(mainStorage.gameSaveData.TTTournamentsWonByPlayer[statisticsSpeedSelected][statisticsOrientationSelected], mainStorage.gameSaveData.TTTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX1, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Started: " + mainStorage.gameSaveData.TTRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX2, positionY1, greenFont, blackFont);
                            Text.drawText("Beat Time: " + mainStorage.gameSaveData.TTRacesBeatenTime[statisticsSpeedSelected][statisticsOrientationSelected] + (mainStorage.gameSaveData.TTRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(mainStorage.gameSaveData.TTRacesBeatenTime[statisticsSpeedSelected][statisticsOrientationSelected], mainStorage.gameSaveData.TTRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX2, positionY1 + 30, yellowFont, blackFont);

                            // long.MaxValue as the best total time means no time trial result yet;
                            // this is the same test used for the Won cells of view 10.
                            if (mainStorage.gameSaveData.TTBestTotalTime[statisticsSpeedSelected][statisticsOrientationSelected] == long.MaxValue)
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 15, whiteFont, blackFont);
                                Text.drawText("N/A", (byte)0, positionX3, positionY1 + 15, orangeFont, blackFont);
                            }
                            else
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 45, whiteFont, blackFont);
                                Text.drawText("Total Time: " + getTime(mainStorage.gameSaveData.TTBestTotalTime[statisticsSpeedSelected][statisticsOrientationSelected], false), (byte)0, positionX3, positionY1 - 15, orangeFont, blackFont);
                                Text.drawText(getDate(mainStorage.gameSaveData.TTBestTotalTimeWhen[statisticsSpeedSelected][statisticsOrientationSelected]), (byte)0, positionX3, positionY1 + 15, greenFont, blackFont);
                                Text.drawText(mainStorage.gameSaveData.TTBestTotalTimeWho[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX3, positionY1 + 45, yellowFont, blackFont);
                            }
                        }
                        else
                        {
                            Text.drawText("Started: " + playerStorage[playerIndex].playerSaveData.TTTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX1, positionY1, orangeFont, blackFont);
                            Text.drawText("Won: " + playerStorage[playerIndex].playerSaveData.TTTournamentsWon[statisticsSpeedSelected][statisticsOrientationSelected] + (playerStorage[playerIndex].playerSaveData.TTTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.TTTournamentsWon[statisticsSpeedSelected][statisticsOrientationSelected], playerStorage[playerIndex].playerSaveData.TTTournamentsStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX1, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Started: " + playerStorage[playerIndex].playerSaveData.TTRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected], (byte)0, positionX2, positionY1, greenFont, blackFont);
                            Text.drawText("Beat Time: " + playerStorage[playerIndex].playerSaveData.TTRacesBeatenTime[statisticsSpeedSelected][statisticsOrientationSelected] + (playerStorage[playerIndex].playerSaveData.TTRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected] == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.TTRacesBeatenTime[statisticsSpeedSelected][statisticsOrientationSelected], playerStorage[playerIndex].playerSaveData.TTRacesStarted[statisticsSpeedSelected][statisticsOrientationSelected]) + ")"), (byte)0, positionX2, positionY1 + 30, yellowFont, blackFont);

                            if (playerStorage[playerIndex].playerSaveData.TTBestTotalTime[statisticsSpeedSelected][statisticsOrientationSelected] == long.MaxValue)
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 15, whiteFont, blackFont);
                                Text.drawText("N/A", (byte)0, positionX3, positionY1 + 15, orangeFont, blackFont);
                            }
                            else
                            {
                                Text.drawText("Best Result", (byte)0, positionX3, positionY1 - 30, whiteFont, blackFont);
                                Text.drawText("Total Time: " + getTime(playerStorage[playerIndex].playerSaveData.TTBestTotalTime[statisticsSpeedSelected][statisticsOrientationSelected], false), (byte)0, positionX3, positionY1, orangeFont, blackFont);
                                Text.drawText(getDate(playerStorage[playerIndex].playerSaveData.TTBestTotalTimeWhen[statisticsSpeedSelected][statisticsOrientationSelected]), (byte)0, positionX3, positionY1 + 30, greenFont, blackFont);
                            }
                        }
                    }
                    else if (statisticsSelected == 13)
                    {
                        // View 13 splits the shared power up counts into human and CPU columns,
                        // and shows the used share against collected only when something was
                        // collected.
                        if (statisticsPlayerSelected == 0)
                        {
                            Text.drawText("Human Players", (byte)0, positionX1x, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Collected: " + mainStorage.gameSaveData.powerUpsCollectedHuman, (byte)0, positionX1x, positionY1 - 15, orangeFont, blackFont);
                            Text.drawText("Used: " + mainStorage.gameSaveData.powerUpsUsedHuman + (mainStorage.gameSaveData.powerUpsCollectedHuman == 0 ? "" : " (" + percentage(mainStorage.gameSaveData.powerUpsUsedHuman, mainStorage.gameSaveData.powerUpsCollectedHuman) + ")"), (byte)0, positionX1x, positionY1 + 15, blueFont, blackFont);
                            Text.drawText("Cars Taken Out: " + mainStorage.gameSaveData.powerUpsCarsTakenOutHuman, (byte)0, positionX1x, positionY1 + 45, greenFont, blackFont);

                            Text.drawText("CPU Players", (byte)0, positionX3x, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Collected: " + mainStorage.gameSaveData.powerUpsCollectedCPU, (byte)0, positionX3x, positionY1 - 15, orangeFont, blackFont);
                            Text.drawText("Used: " + mainStorage.gameSaveData.powerUpsUsedCPU + (mainStorage.gameSaveData.powerUpsCollectedCPU == 0 ? "" : " (" + percentage(mainStorage.gameSaveData.powerUpsUsedCPU, mainStorage.gameSaveData.powerUpsCollectedCPU) + ")"), (byte)0, positionX3x, positionY1 + 15, blueFont, blackFont);
                            Text.drawText("Cars Taken Out: " + mainStorage.gameSaveData.powerUpsCarsTakenOutCPU, (byte)0, positionX3x, positionY1 + 45, greenFont, blackFont);
                        }
                        else
                        {
                            // A chosen player's power up view has a usage column of three lines at
                            // -30 to +30 and an effectiveness column of four lines at -45 to +45,
                            // both centred by the -15 * (n - 1) rule.
                            Text.drawText("Power Ups", (byte)0, positionX1x, positionY1 - 30, whiteFont, blackFont);
                            Text.drawText("Collected: " + playerStorage[playerIndex].playerSaveData.powerUpsCollected, (byte)0, positionX1x, positionY1, orangeFont, blackFont);
                            Text.drawText("Used: " + playerStorage[playerIndex].playerSaveData.powerUpsUsed + (playerStorage[playerIndex].playerSaveData.powerUpsCollected == 0 ? "" : " (" + percentage(playerStorage[playerIndex].playerSaveData.powerUpsUsed, playerStorage[playerIndex].playerSaveData.powerUpsCollected) + ")"), (byte)0, positionX1x, positionY1 + 30, blueFont, blackFont);

                            Text.drawText("Effectiveness", (byte)0, positionX3x, positionY1 - 45, whiteFont, blackFont);
                            Text.drawText("Cars Taken Out: " + playerStorage[playerIndex].playerSaveData.powerUpsOtherCarsTakenOut, (byte)0, positionX3x, positionY1 - 15, orangeFont, blackFont);
                            Text.drawText("Cars Taken You Out: " + playerStorage[playerIndex].playerSaveData.powerUpsOtherCarsTakenYouOut, (byte)0, positionX3x, positionY1 + 15, blueFont, blackFont);
                            Text.drawText("Self Taken Out: " + playerStorage[playerIndex].playerSaveData.powerUpsSelfTakenOut, (byte)0, positionX3x, positionY1 + 45, greenFont, blackFont);
                        }
                    }
                }
            }
            // Final black fade drawn over everything in two exit windows of 40 frames each. From
            // -10999 to -10960, and from -4999 to -4960, the alpha rises from 0 to (39 * 6.53),
            // about 254.
            if ((animationLoopCounter >= -10999 && animationLoopCounter <= -10960) || (animationLoopCounter >= -4999 && animationLoopCounter <= -4960))
                spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color((byte)0, (byte)0, (byte)0, (byte)((animationLoopCounter + (animationLoopCounter <= -10960 ? 10999 : 4999)) * 6.53)));
        }
    }
}
