using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

namespace AvatarGrandPrix
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        private static float getScale(long counter)
        {
            // Pulse scale around 1.0: sin of counter/20 swings ±0.075, so the result stays within
            // 0.925 to 1.075 and repeats about every 126 frames.
            return (float)(Math.Sin(counter / 20f) * 0.075) + 1f;
        }

        private static void updatePlayerSelection()
        {
            //Incriment the animation counter if the user has pressed A or it hasn't exceeded 125
            if (playerSelectAButtonPressed || animationLoopCounter < 124)
            {
                animationLoopCounter++;
            }

            // The message box answer is polled every frame. A response of 1 to the warning below
            // leaves the screen before any other input is read.
            if (message.getTitle() == "Return To Main Menu" && message.getResponse() == 1)
            {
                backToTitleScreen(false, 0);
                return;
            }

            //If the loop counter hasn't exceeded 125, check to see if A has been pressed,
            if (animationLoopCounter < 125)
            {
                if (Input.stateStart(true, 0) || Input.stateA(true, 0))
                {
                    // Skipping the intro jumps the counter so the fade alpha, (175 - counter) * 5,
                    // matches how far the intro has faded in. At counter 30 the counter becomes
                    // 145 and alpha is 150; at counter 100 or later it becomes 125 and alpha is
                    // 250, then fades out.
                    animationLoopCounter = Math.Max(175 - animationLoopCounter, 125);
                    playerSelectAButtonPressed = true;
                }
            }
            //Otherwise allow players to select the split screen, avatar, and controller for each player
            else
            {
                //If not all ready to race and not all player selections are taken,
                //then update mechanisms to add a car to the game.
                if (allReadyToRace == 0)
                {
                    if (Tournament.canChangePlayers && Input.detectControllerJoiningGame())
                    {
                        Audio.playSoundEffect(menuSelectSound);
                        // Return right after a controller joins. This skips the rest of the
                        // frame's input, so the join press is not also handled as a ready or back
                        // press.
                        return;
                    }

                    //For each controller that is attatched to the game...
                    for (int playerNumber = 0; playerNumber < 4; playerNumber++)
                    {
                        if (Input.playerControllers[playerNumber] != -1)
                        {
                            //If the player's avatar is ready to race,
                            if (readyToRace[playerNumber] > 0)
                            {
                                //Allow the player to unready their avatar by pressing B or Back
                                if (Input.stateB(true, playerNumber) || Input.stateBack(true, playerNumber))
                                {
                                    // A positive readyToRace means ready. Negating it keeps the
                                    // slide position while marking the player as not ready, so the
                                    // ready graphics slide back out from where they were.
                                    readyToRace[playerNumber] = -readyToRace[playerNumber];

                                    // Unreadying snaps the avatar back to an idle animation in
                                    // place of the celebration.
                                    Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Idle1, true);
                                    Audio.playSoundEffect(menuBackSound);
                                }
                            }
                            //Otherwise, if the player hasn't pressed A or Start yet,
                            else if (Input.stateA(true, playerNumber) || Input.stateStart(true, playerNumber))
                            {
                                //If it's the first time they've readied up, mark the ready 
                                //animation as having already begun.
                                if (readyToRace[playerNumber] == 0)
                                {
                                    readyToRace[playerNumber] = 1;
                                }
                                //If it's  not the first time readying up, make them as active, but
                                //without playing the ready animation again.
                                else
                                {
                                    // Re-readying flips the negative value back to positive. The
                                    // slide continues from its current position instead of
                                    // restarting at 1.
                                    readyToRace[playerNumber] = -readyToRace[playerNumber];
                                }

                                Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Celebrate, true);
                                Audio.playSoundEffect(menuSelectSound);
                            }
                            //Otherwise, if they haven't readied up...
                            else
                            {
                                //Go back to the main menu when the player presses Back and hasn't readied
                                //their avatar.
                                if (Input.stateB(true, playerNumber) || Input.stateBack(true, playerNumber))
                                {
                                    //if the main player presses back and they're playing a tournament,
                                    //warn them they'll lose all their progress.
                                    if (playerNumber == 0)
                                    {
                                        if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix ||
                                            Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                                        {
                                            message.setMessage("Return To Main Menu",
                                                "You will lose all progress in the current tournament",
                                                "if you return to the main menu.",  
                                                "Are you sure you want to return to the main menu?",
                                                "Yes", "No", 0, true, true);
                                        }
                                        else
                                        {
                                            backToTitleScreen(false, 0);
                                            Audio.playSoundEffect(menuBackSound);
                                        }
                                    }
                                    else
                                    {
                                        //If players can still change, take this player
                                        //out of the game.
                                        if (Tournament.canChangePlayers)
                                        {
                                            Input.removeControllerFromGame(playerNumber);
                                            // Leave the loop after a removal, because the
                                            // controller slots can change under it. The all-ready
                                            // check below still runs this frame.
                                            break;
                                        }
                                    }
                                }
                                //Otherwise, if players can change and this player doesn't have an avatar,
                                //give the player a new random avatar when they press X.
                                else if (Tournament.canChangePlayers || 
                                    Tournament.tournamentType == Tournament.TournamentType.TimeTrial && Race.track == 0)
                                {
                                    if (!Input.playerHasAvatar(playerNumber))
                                    {
                                        if (Input.stateX(true, playerNumber))
                                        {
                                            Input.avatars[Input.playerControllers[playerNumber]].newRandom();
                                            Audio.playSoundEffect(menuSelectSound);
                                        }
                                    }
                                }
                            }

                            //Keep track of the ready counter, increasing the counter to 30
                            if (readyToRace[playerNumber] != 0 && readyToRace[playerNumber] < 30)
                            {
                                // This counts up from 1 to 30 while ready, and from a negative
                                // value up toward 0 while unready. The draw code takes the
                                // absolute value, so both directions move the same slide. A value
                                // of 0 never advances, so a player who has never readied stays
                                // still.
                                readyToRace[playerNumber]++;
                            }

                            //Continue a random idle animation if the avatar animation has ended
                            if (Input.avatars[Input.playerControllers[playerNumber]].customAnimation == -1 &&
                                animationLoopCounter > playerNumber * 20)
                            {
                                switch (random.Next(5))
                                {
                                    case 0:
                                        Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Idle1, false);
                                        break;
                                    case 1:
                                        Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Idle2, false);
                                        break;
                                    case 2:
                                        Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Idle3, false);
                                        break;
                                    case 3:
                                        Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Idle4, false);
                                        break;
                                    case 4:
                                        Input.avatars[Input.playerControllers[playerNumber]].performCustomAnimation(Avatar.CustomAnimationTypes.Idle5, false);
                                        break;
                                }
                            }
                        }
                    }

                    // A player counts as ready only when readyToRace is exactly 30, so the race
                    // waits for every joined player's slide-in to finish. Slots with controller -1
                    // are ignored.
                    allReadyToRace = 1;

                    //Update the counter that determines if all players are ready to race
                    for (int playerNumber = 0; playerNumber < 4; playerNumber++)
                    {
                        if (Input.playerControllers[playerNumber] != -1 &&
                            readyToRace[playerNumber] != 30)
                        {
                            allReadyToRace = 0;
                            break;
                        }
                    }
                }
                //if all players ready to race, increment the counter
                else
                {
                    // Once everyone is ready, allReadyToRace becomes a frame counter. Frame 99
                    // runs the qualification check and frame 100 starts the race. Readiness is no
                    // longer re-checked, so nobody can back out during these frames.
                    allReadyToRace++;

                    // Music volume drops one step per frame, from 99 at frame 1 to 0 at frame 100.
                    Audio.setMediaPlayerVolumeRelativeToGameVolume(100 - allReadyToRace);//Fade menu music
                }

                // This fires on frame 99 so the notice appears just before the race starts. It
                // only applies to a quick race with no CPU cars and no second controller, where
                // the starting grid setting is 2.
                if (allReadyToRace == 99 && Tournament.tournamentType == Tournament.TournamentType.QuickRace && mainStorage.gameSaveData.quickRaceCPUCars == 0 && mainStorage.gameSaveData.quickRaceStartingGrid == 2 && Input.playerControllers[1] == -1)
                {
                    message.setMessage("Qualification Laps", "Qualification laps have been turned off because there is only", "one car in the race.", "", "OK", "", 0, true, false);
                    //Turn off qualification laps because it won't work with just one car on the track.
                    mainStorage.gameSaveData.quickRaceStartingGrid = 1;
                }

                //Switch to the game screen when all players are ready to race.
                if (allReadyToRace == 100)
                {
                    MediaPlayer.Stop();

                    Tournament.canChangePlayers = false;

                    goToGame();
                }
            }
        }

        private static void drawPlayerSelection()
        {
            //Draw the main image of the player select screen.
            spriteBatch.Draw(avatars, Vector2.Zero, Color.White);

            //Each controller that controlls a car is one player
            int playerNumber = 0;
            // Screen areas form a 2x2 grid: y is 77 or 365 and x is 133 or 645. playerNumber runs
            // 0 to 3 in reading order, top-left first.
            for (int y = 77; y <= 365; y += 288)
            {
                for (int x = 133; x <= 645; x += 512)
                {
                    if (Input.playerControllers[playerNumber] == -1)
                    {
                        if (Tournament.canChangePlayers)
                        {
                            //Draw empty selection border for when no player has selected this spot
                            spriteBatch.Draw(playerSelectionBorder, new Vector2(x, y), new Color(255, 255, 255, 128));
                        }
                    }
                    else
                    {
                        //Draw the selection border of a player who has joined.
                        spriteBatch.Draw(playerSelectionBorder, new Vector2(x, y), Color.White);
                    }

                    //Invite a new player into an empty spot, otherwise draw the gamertag and gamer picture of the player in it.
                    if (Tournament.canChangePlayers && Input.playerControllers[playerNumber] == -1 && Input.playerControllers[playerNumber - 1] != -1 && allReadyToRace == 0)
                    {
                        // Text.drawText reads an x or y of -500000 or less as relative to the
                        // screen centre, with -999999 as the centre. The offsets from x and y
                        // keep each string inside its own screen area.
                        Text.drawText("Press Start to join...", (byte)1, -999999 + x - 204 - 185, -999999 + y - 207 - 14, getScale(animationLoopCounter));
                    }
                    else if (Input.playerControllers[playerNumber] != -1)
                    {
                        //Draw the image of the xbox guide button for the player's controller on the 
                        //upper right corner of the player's border.
                        spriteBatch.Draw(guideButtonImage, new Vector2(x + 415, y + 6),
                            new Rectangle((Input.playerControllers[playerNumber] + 1) * 80, 0, 80, 80), Color.White);
                        spriteBatch.Draw(Input.getGamerPicture(playerNumber), new Vector2(x + 10, y + 10), Color.White);

                        String gamerTag = Input.getGamerTag(playerNumber);
                        // Gamertags wider than 330px in the medium font use font 0 and sit 10px
                        // lower.
                        byte font = (byte)(Text.mediumFont.MeasureString(gamerTag).X > 330 ? 0 : 1);

                        Text.drawText(gamerTag, font, -999999 + x - 398, y + (font == 1 ? 10 : 20),
                            carColours[playerNumber]);

                        //Set the suplemental image of the split screen mode, and retrieve the
                        //text that explains it here.
                        int icon;
                        // The icon picks a row of the 55px-tall icon sheet and an entry in
                        // splitScreenAreas. It depends on how many controllers have joined and on
                        // the vertical/horizontal preference. With 3 or more players, the layout
                        // no longer follows that preference.
                        if (playerNumber == 0)
                        {
                            if (Input.playerControllers[2] != -1)
                            {
                                icon = 5;
                            }
                            else if (Input.playerControllers[1] != -1)
                            {
                                icon = mainStorage.gameSaveData.verticalSplitScreen ? 1 : 3;
                            }
                            else
                            {
                                icon = 0;
                            }
                        }
                        else if (playerNumber == 1)
                        {
                            if (Input.playerControllers[2] != -1)
                            {
                                icon = 6;
                            }
                            else
                            {
                                icon = mainStorage.gameSaveData.verticalSplitScreen ? 2 : 4;
                            }
                        }
                        else if (playerNumber == 2)
                        {
                            icon = 7;
                        }
                        else //if playerNumber == 3
                        {
                            icon = 8;
                        }

                        spriteBatch.Draw(splitScreenIcons, new Vector2(x + 404, y + 212),
                            new Rectangle(0, icon * 55, 87, 55), Color.White);
                        Text.drawText(splitScreenAreas[icon], (byte)0, -999999 + x - 217 - 218, y + 230);


                        //Set the sliding y offset while the ready graphics come into and out of view.
                        int yOffset = ((int)(Math.Cos(Math.Abs(readyToRace[playerNumber]) * MathHelper.Pi / 30.0f) * (375.0d)) + 375) * (y == 77 ? -1 : 1);

                        //The buttons slide the opposite way to the ready graphics.
                        int yButtonOffset = (y == 77 ? -750 : 750) - yOffset;

                        //Draw the ready text with a repeating flashing with a 3:3 duty ratio.
                        if (allReadyToRace % 6 < 3)
                        {
                            Text.drawText("Ready to", (byte)1, -999999 + x - 138 - 139, y + 75 + yOffset);
                            Text.drawText("Race!", (byte)1, -999999 + x - 138 - 139, y + 115 + yOffset);
                        }

                        if (allReadyToRace == 0)
                        {
                            //Draw "Back" and B
                            spriteBatch.Draw(buttonBImage, new Vector2(x + 303, y + 172 + yOffset),
                                    null, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0f);
                            Text.drawText("Back", (byte)0,
                                x + 353, y + 173 + yOffset, buttonBColour);
                        }

                        if (Tournament.canChangePlayers || Tournament.tournamentType == Tournament.TournamentType.TimeTrial && Race.track == 0)
                        {
                            if (!Input.playerHasAvatar(playerNumber))
                            {
                                //If the player has no avatar of their own, draw the new avatar button beneath the ready button.
                                spriteBatch.Draw(buttonXImage, new Vector2(x + 239, y + 167 + yButtonOffset),
                                    null, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0f);
                                Text.drawText("New Avatar", (byte)0,
                                    x + 289, y + 168 + yButtonOffset, buttonXColour);
                            }
                            else
                            {
                                // If there is no New Avatar row, the A and B rows shift down 20px
                                // to fill the gap.
                                yButtonOffset += 20;
                            }
                        }
                        else
                        {
                            yButtonOffset += 20;
                        }

                        //Draw A to always draw the ready button text
                        spriteBatch.Draw(buttonAImage, new Vector2(x + 239, y + 87 + yButtonOffset),
                                null, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0f);
                        Text.drawText("Ready to Race!", (byte)0,
                            x + 289, y + 88 + yButtonOffset, buttonAColour);

                        //If this is the main player, or the player is allowed to leave the game,
                        //draw the B button.
                        if (playerNumber == 0 || Tournament.canChangePlayers)
                        {
                            spriteBatch.Draw(buttonBImage, new Vector2(x + 239, y + 127 + yButtonOffset),
                                    null, Color.White, 0, Vector2.Zero, .5f, SpriteEffects.None, 0f);
                        }

                        //Draw the appropriate text for the B button.
                        if (playerNumber == 0)
                        {
                            Text.drawText("Back to Menu", (byte)0,
                                x + 289, y + 128 + yButtonOffset, buttonBColour);
                        }
                        else if (Tournament.canChangePlayers)
                        {
                            Text.drawText("Leave Game", (byte)0,
                                 x + 289, y + 128 + yButtonOffset, buttonBColour);
                        }
                    }

                    playerNumber++;
                }
            }

            //Animation Intro
            byte alpha = (byte)MathHelper.Clamp((175 - animationLoopCounter) * 5, 0, 255);

            if (alpha > 0)
            {
                Color drawColor = new Color(Color.White, alpha);
                Color backgroundColor = new Color(Color.Black, alpha);
                

                spriteBatch.Draw(whiteScreen, Vector2.Zero, backgroundColor);
                spriteBatch.Draw(avatars, Vector2.Zero, drawColor);

                Text.drawText("TRACK " + (Race.track + 1), (byte)2, -999999, 72, new Color((byte)160, (byte)160, (byte)255, alpha), backgroundColor);
                Text.drawText(trackNames[Race.track], (byte)2, -999999, 172, drawColor, backgroundColor);

                spriteBatch.Draw(overheadTrackImages[Race.track], new Vector2(440, 465), null, drawColor, 0f,
                    new Vector2(overheadTrackImages[Race.track].Width / 2, overheadTrackImages[Race.track].Height / 2), 1.0f, SpriteEffects.None, 0);

                // Orientation bit 1 adds "Reverse" and bit 0 selects "Mirror". Only 0 reads
                // "Normal", so 2 shows "Reverse  - " with nothing between. The cc value is
                // (CC+1)*50, so CC 0 gives 50cc.
                Text.drawText((Race.orientation > 1 ? "Reverse " : "") + (Race.orientation % 2 == 1 ? "Mirror" : Race.orientation == 0 ? "Normal" : "") + " - " + ((Race.CC + 1) * 50) + "cc", (byte)0, 840, mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track] == 3000000001L ? 400 : 370, drawColor, backgroundColor, 1.0f, 0, true);
                // A record of 3000000001 means no record is set. Those lines move down 30px to
                // close the gap left by the missing holder and date lines.
                Text.drawText("Track Length: " + TrackConstants.trackLength[Race.track] + "m", (byte)0, 840, mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track] == 3000000001L ? 430 : 400, new Color(buttonBColour, alpha), backgroundColor, 1.0f, 0, true);
                Text.drawText(mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track] == 3000000001L ? "Track Record Not Set " : "Track Record: " + getTime(mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track], false), (byte)0, 840, mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track] == 3000000001L ? 460 : 430, new Color(buttonAColour, alpha), backgroundColor, 1.0f, 0, true);

                if (mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track] != 3000000001L)
                {
                    Text.drawText("By: " + mainStorage.gameSaveData.trackRecordHolders[Race.CC][Race.orientation][Race.track], (byte)0, 840, 460, new Color(buttonXColour, alpha), backgroundColor, 1.0f, 0, true);
                    Text.drawText("On: " + getDate(mainStorage.gameSaveData.trackRecordDTs[Race.CC][Race.orientation][Race.track]), (byte)0, 840, 490, new Color(buttonYColour, alpha), backgroundColor, 1.0f, 0, true);
                }

                //Draw the guide button and the A button at the bottom of the intro.
                int introButtonsY = mainStorage.gameSaveData.trackRecords[Race.CC][Race.orientation][Race.track] == 3000000001L ? 480 : 510;

                spriteBatch.Draw(guideButtonImage, new Vector2(760, introButtonsY),
                            new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), drawColor);

                spriteBatch.Draw(buttonAImage, new Vector2(840, introButtonsY), drawColor);
            }
            //Fade in from black during the first 50 frames.
            if (animationLoopCounter < 50)
            {
                // Black cover over the first 50 frames: alpha starts at 250 and drops 5 per frame,
                // reaching 5 at frame 49.
                spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, (byte)((50 - animationLoopCounter) * 5)));
            }
        }

        private static void goToPlayerSelect()
        {
            // All four cameras are enabled, and their car links are cleared so they no longer
            // follow a car from the last race.
            Camera.activeCameras = 4;
            for (int i = 0; i < 4; i++)
            {
                cameras[i].followingCar = null;
                if (Input.playerControllers[i] != -1)
                {
                    Input.avatars[Input.playerControllers[i]].active = true;
                    // A value of -1 means no custom animation is running. This lets the idle
                    // picker in the update loop start animating each joined avatar.
                    Input.avatars[Input.playerControllers[i]].customAnimation = -1;
                }
            }

            GameModel.deactivateAllModels();
            for (int i = 0; i < cars.Length; i++)
            {
                // Car avatars are hidden so only the joined players' menu avatars are drawn.
                cars[i].avatar.active = false;
            }

            gameState = 2;
            // Resetting the counter restarts the fade-in, the intro and the skip window. The ready
            // states and the skip flag are cleared so a returning screen starts with nobody ready.
            animationLoopCounter = 0;

            allReadyToRace = 0;
            for (int i = 0; i < readyToRace.Length; i++)
            {
                readyToRace[i] = 0;
            }
            playerSelectAButtonPressed = false;
        }
    }
}
