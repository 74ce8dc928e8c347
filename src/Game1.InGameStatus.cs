/*
 * Draws each player's race overlay on top of the 3D view, then the shared track map. For every
 * active camera it works out four anchors from the split-screen mode and the saved cut-off
 * margins: the left edge, the top edge, the centre and the bottom edge. Every overlay element is
 * placed relative to those anchors. Car i is always the car shown in viewport i, and the only
 * state written back is a car's inRaceMessageCounter. After the loop, the map and its markers are
 * drawn once, followed by a black fade while animationLoopCounter is negative.
 */
using System;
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
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Draws everything for one frame and returns nothing. It reads car, race, tournament and
        /// camera state, and the only state it changes is a car's message counter.
        /// </summary>
        private static void drawInGameStatus()
        {
            // Each iteration lays out one viewport. The loop index is both the viewport number and
            // the index into cars, lightCarColours and carColours.
            for (int i = 0; i < Camera.activeCameras; i++)
            {
                // These are the anchors every later position is built from: the viewport's inset
                // left and top edges and its visual centre.
                int leftX, topY, middleX, middleY;

                // With one camera, the viewport is the whole screen less the cut-off margins, and
                // the centre is fixed at 640,360.
                if (Camera.activeCameras == 1)
                {
                    leftX = mainStorage.gameSaveData.horizontalCutOff;
                    topY = mainStorage.gameSaveData.verticalCutOff;
                    middleX = 640;
                    middleY = 360;
                }
                else if (Camera.activeCameras == 2)
                {
                    // In vertical split, the left viewport's centre is the midpoint between the
                    // cut-off and 640. For example, a cut-off of 64 gives 320 + 32 = 352. The
                    // right viewport mirrors that distance from SW.
                    if (mainStorage.gameSaveData.verticalSplitScreen)
                    {
                        if (i == 0)
                        {
                            leftX = mainStorage.gameSaveData.horizontalCutOff;
                            middleX = 320 + mainStorage.gameSaveData.horizontalCutOff / 2;
                        }
                        else
                        {
                            leftX = Camera.rightViewport.X;
                            middleX = SW - (320 + mainStorage.gameSaveData.horizontalCutOff / 2);
                        }

                        // Both halves are full height, so the vertical centre stays at 360 and the
                        // top edge includes the full-screen viewport's Y.
                        topY = Camera.fullScreenViewport.Y + mainStorage.gameSaveData.verticalCutOff;
                        middleY = 360;
                    }
                    else
                    {
                        // In horizontal split, both halves span the full width. The vertical
                        // centre is the midpoint between the cut-off and 360. For example, a
                        // cut-off of 36 gives 180 + 18 = 198, mirrored from SH for the lower half.
                        leftX = mainStorage.gameSaveData.horizontalCutOff;
                        middleX = 640;

                        if (i == 0)
                        {
                            topY = mainStorage.gameSaveData.verticalCutOff;
                            middleY = 180 + mainStorage.gameSaveData.verticalCutOff / 2;
                        }
                        else
                        {
                            topY = Camera.bottomViewport.Y;
                            middleY = SH - (180 + mainStorage.gameSaveData.verticalCutOff / 2);
                        }
                    }
                }
                else
                {
                    // Three or four cameras use quadrants. Indices 0 and 2 are in the left column
                    // and 0 and 1 in the top row, so 3 is bottom right.
                    if (i == 0 || i == 2)
                    {
                        leftX = mainStorage.gameSaveData.horizontalCutOff;
                        middleX = 320 + mainStorage.gameSaveData.horizontalCutOff / 2;
                    }
                    else
                    {
                        leftX = Camera.rightViewport.X;
                        middleX = SW - (320 + mainStorage.gameSaveData.horizontalCutOff / 2);
                    }

                    if (i == 0 || i == 1)
                    {
                        topY = mainStorage.gameSaveData.verticalCutOff;
                        middleY = 180 + mainStorage.gameSaveData.verticalCutOff / 2;
                    }
                    else
                    {
                        topY = Camera.bottomLeftViewport.Y;
                        middleY = SH - (180 + mainStorage.gameSaveData.verticalCutOff / 2);
                    }
                }

                // Full-height viewports end at the screen's bottom cut-off. Half-height ones end
                // 360 pixels below their top, less the cut-off.
                int bottomY;

                if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && mainStorage.gameSaveData.verticalSplitScreen))
                {
                    bottomY = SH - mainStorage.gameSaveData.verticalCutOff;
                }
                else
                {
                    bottomY = topY + 360 - mainStorage.gameSaveData.verticalCutOff;
                }

                int raceFinishedPositionX, raceFinishedPositionY;

                // These offsets equal the centre of the 226x182 badge frame, which is used as the
                // draw origin below. At scale 1, the badge's corner therefore sits on leftX,topY.
                // The quadrant values are roughly three quarters of those offsets, matching the
                // 0.75 base scale.
                if (Camera.activeCameras <= 2)
                {
                    raceFinishedPositionX = leftX + 113;
                    raceFinishedPositionY = topY + 91;
                }
                else
                {
                    raceFinishedPositionX = leftX + 85;
                    raceFinishedPositionY = topY + 69;
                }

                float endOfRaceImageMagnification;

                // Past 20 frames of endOfRaceCounter, the result animation runs. Otherwise the
                // badge only pulses on position changes (see the else branch).
                if (cars[i].endOfRaceCounter > 20)
                {
                    if (Camera.activeCameras <= 2)
                    {
                        // The badge grows from 1 to a cap of 1.5 between counter 20 and 60. For
                        // example, at counter 40 it is 1.25. In quadrants it grows from 0.75 to 1
                        // over the same span.
                        endOfRaceImageMagnification = Math.Min(1f + (cars[i].endOfRaceCounter - 20f) / 80f, 1.5f);
                    }
                    else
                    {
                        endOfRaceImageMagnification = Math.Min(0.75f + (cars[i].endOfRaceCounter - 20f) / 160f, 1f);
                    }

                    // This is the interpolation weight from 0 to 1 for the badge's slide, reaching
                    // 1 at counter 60. For example, at counter 30 it is 0.25.
                    float badgeSlideAmount = Math.Min((cars[i].endOfRaceCounter - 20f) / 40f, 1f);

                    //move finished position
                    if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && mainStorage.gameSaveData.verticalSplitScreen))
                    {
                        // This is a linear blend from the corner position toward the target. At
                        // weight 0.5 the badge sits halfway. The target differs per layout: the
                        // top centre for full-height viewports, the left-middle for horizontal
                        // halves, and quadrants.
                        raceFinishedPositionX = (int)(raceFinishedPositionX * (1f - badgeSlideAmount) + middleX * badgeSlideAmount);
                        raceFinishedPositionY = (int)(raceFinishedPositionY * (1f - badgeSlideAmount) + (topY + 138) * badgeSlideAmount);
                    }
                    else if (Camera.activeCameras == 2)
                    {
                        raceFinishedPositionX = (int)(raceFinishedPositionX * (1f - badgeSlideAmount) + (leftX + 200) * badgeSlideAmount);
                        raceFinishedPositionY = (int)(raceFinishedPositionY * (1f - badgeSlideAmount) + middleY * badgeSlideAmount);
                    }
                    else
                    {
                        raceFinishedPositionX = (int)(raceFinishedPositionX * (1f - badgeSlideAmount) + (leftX + 115) * badgeSlideAmount);
                        raceFinishedPositionY = (int)(raceFinishedPositionY * (1f - badgeSlideAmount) + middleY * badgeSlideAmount);
                    }

                    // Rows 0 to 2 are lap times and row 3 is the total. With more than three laps
                    // the loop starts at 3, so only the total row is drawn.
                    for (int loop = Race.totalLaps <= 3 ? 0 : 3; loop <= 3; loop++)
                    {
                        long time = 0;
                        string timeTitle;

                        if (loop == 3)
                        {
                            timeTitle = "Total - ";
                            time = cars[i].time;
                        }
                        else
                        {
                            timeTitle = "Lap " + (loop + 1) + " - ";
                            time = cars[i].lapTimes[loop];
                        }

                        // The conditions pick the rows to show. Qualifying uses row 1 as a heading
                        // and row 2 as the time. A race shows only laps that exist plus the total.
                        // A time trial adds every row except 2.
                        if (Race.qualifyingLap && (loop == 1 || loop == 2) ||
                            !Race.qualifyingLap && (loop < Race.totalLaps || loop == 3) ||
                            Tournament.tournamentType == Tournament.TournamentType.TimeTrial && loop != 2)
                        {
                            // Rows fade in one after another. Row n starts at counter 70 + 20n and
                            // gains 10 alpha per frame, clamped to 0..255. For example, row 0 at
                            // counter 80 has alpha 100, and row 3 is fully opaque from counter
                            // 156.
                            byte lapTimeAlpha = Convert.ToByte(Math.Min(Math.Max((cars[i].endOfRaceCounter - loop * 20 - 70) * 10, 0), 255));

                            int timeX, timeY;

                            // Row spacing is 50 pixels in full-height layouts and 30 in quadrants.
                            // Each row's Y is offset from the bottom edge or the centre.
                            if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && mainStorage.gameSaveData.verticalSplitScreen))
                            {
                                timeX = middleX;
                                timeY = SH - mainStorage.gameSaveData.verticalCutOff + loop * 50 - 225;
                            }
                            else if (Camera.activeCameras == 2)
                            {
                                timeX = 1067 - mainStorage.gameSaveData.horizontalCutOff;
                                timeY = loop * 50 + middleY - 83;
                            }
                            else
                            {
                                timeX = leftX + 640 - mainStorage.gameSaveData.horizontalCutOff - 116;
                                timeY = loop * 30 + middleY - 45;
                            }

                            // A time trial reuses rows 0, 1 and 3 for the target, the player's
                            // time with its difference, and a verdict.
                            if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                            {
                                if (loop == 0)
                                {
                                    Text.drawText("Target Time: " + getTime(Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track], false), 1, timeX, timeY,
                                        new Color(Color.White, lapTimeAlpha), new Color(Color.Black, lapTimeAlpha));
                                }
                                else if (loop == 1)
                                {
                                    // The sign is "-" when the target is at least the player's
                                    // time, meaning the player matched or beat it. That same test
                                    // picks buttonAColour over buttonBColour. " New TR!" is
                                    // appended only for the record-holding car.
                                    Text.drawText("Your Time: " + getTime(cars[i].time, false) + " (" + 
                                        (Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track] >= cars[i].time ? "-" : "+") +
                                        getTime(timeDiff(cars[i].time, Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track]), false) +
                                        ")" + (Race.newTrackRecordHolder == i ? " New TR!" : ""), 1, timeX, timeY,
                                        Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track] >= cars[i].time ? new Color(buttonAColour, lapTimeAlpha) : new Color(buttonBColour, lapTimeAlpha), new Color(Color.Black, lapTimeAlpha));
                                }
                                else if (loop == 3)
                                {
                                    Text.drawText(Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track] >= cars[i].time ? "Well Done!" : "Unlucky!", 1, timeX, timeY,
                                        new Color(Color.White, lapTimeAlpha), new Color(Color.Black, lapTimeAlpha));
                                }
                            }
                            else
                            {
                                // In qualifying, row 1 carries the heading and row 2 carries the
                                // car's time in its own colour.
                                if (Race.qualifyingLap)
                                {
                                    if (loop == 1)
                                    {
                                        // Font index 0 is used for three or four cameras and 1
                                        // otherwise. The same rule recurs throughout this method.
                                        Text.drawText("Qualifying Time", Convert.ToByte(Camera.activeCameras > 2 ? 0 : 1), timeX, timeY, new Color((byte)255, (byte)255, (byte)255, lapTimeAlpha), new Color(Color.Black, lapTimeAlpha));
                                    }
                                    else
                                    {
                                        Text.drawText(getTime(cars[i].time, false) + (Race.newTrackRecordHolder == i ? " New TR!" : ""), Convert.ToByte(Camera.activeCameras > 2 ? 0 : 1), timeX, timeY, new Color(carColours[i], lapTimeAlpha), new Color(Color.Black, lapTimeAlpha));
                                    }
                                }
                                else
                                {
                                    // Each lap row is 30 levels darker than the previous one: 255,
                                    // 225, 195, and 165 for the total.
                                    byte colour = Convert.ToByte(255 - (loop * 30));

                                    // A time of zero or less is shown as DNF instead of a
                                    // formatted time.
                                    Text.drawText(timeTitle + (time > 0 ? getTime(time, false) : ("DNF")) +
                                        (loop == 3 && Race.newTrackRecordHolder == i ? " New TR!" : ""), Convert.ToByte(Camera.activeCameras > 2 ? 0 : 1), timeX, timeY,
                                        new Color(colour, colour, colour, lapTimeAlpha), new Color(Color.Black, lapTimeAlpha));
                                }
                            }
                        }
                    }

                    // The "Press Start" prompt is drawn only in the first viewport once the race
                    // has finished. It blinks, showing for 30 of every 40 frames of
                    // animationLoopCounter.
                    if (i == 0 && Race.raceFinished && animationLoopCounter % 40 < 30 && animationLoopCounter > 0)
                    {
                        // The guide-button sprite sheet has 80-pixel frames, picked by controller
                        // index plus one, and is drawn at half scale.
                        spriteBatch.Draw(guideButtonImage, new Vector2(middleX - 181, bottomY - 47), new Rectangle((Input.playerControllers[0] + 1) *  80, 0, 80, 80), Color.White, 0, Vector2.Zero, 0.5f, 0, 0);
                        spriteBatch.Draw(buttonStartImage, new Vector2(middleX - 141, bottomY - 47), null, Color.White, 0, Vector2.Zero, 0.5f, 0, 0);
                        Text.drawText("Press Start...", 1, middleX + 44, bottomY - 25, Color.White, Color.Black);
                    }
                }
                else
                {
                    // Before the result animation, the badge pulses whenever
                    // racePositionTransition moves from 0 to 20. The Abs makes the scale fall from
                    // 1 to 0 at 10 and rise back to 1 at 20. For example, both 5 and 15 give 0.5.
                    // Quadrants use the same curve from 0.75.
                    if (Camera.activeCameras <= 2)
                    {
                        endOfRaceImageMagnification = Math.Abs(1f - 0.1f * Math.Min(cars[i].racePositionTransition, 20));
                    }
                    else
                    {
                        endOfRaceImageMagnification = Math.Abs(0.75f - 0.075f * Math.Min(cars[i].racePositionTransition, 20));
                    }
                }

                // The badge frame is chosen by previous position, 226 pixels per frame. Places 1
                // to 3 use racePositionColours and others use the car colour. When the scale drops
                // below 0.75, the rotation is set to minus the scale, so the shrinking badge also
                // spins about its centre origin.
                if (!Race.qualifyingLap && Car.activeCars > 1)
                {
                    //race position image
                    spriteBatch.Draw(racePositionImages, new Vector2(raceFinishedPositionX, raceFinishedPositionY), new Rectangle((cars[i].previousRacePosition - 1) * 226, 0, 226, 182), cars[i].previousRacePosition <= 3 ? racePositionColours[cars[i].previousRacePosition - 1] : carColours[i], endOfRaceImageMagnification >= 0.75 ? 0 : -endOfRaceImageMagnification, new Vector2(113, 91), endOfRaceImageMagnification, 0, 0);
                }

                //fade screen at the end of the race
                byte fadeAmount = Convert.ToByte(Math.Max((51 - cars[i].endOfRaceCounter) * 5, 0));

                // fadeAmount is 255 at endOfRaceCounter 0 and falls by 5 per frame to 0 at counter
                // 51. Every HUD text drawn with these two colours therefore fades out as the
                // result screen starts.
                Color brightColour = new Color(lightCarColours[i], fadeAmount);
                Color darkColour = new Color(Color.Black, fadeAmount);

                // The lap label waits until the in-race message has finished (counter above 312),
                // so the two never overlap at the top. It is not shown in test drive.
                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive &&
                    cars[i].lap > 0 && cars[i].inRaceMessageCounter > 312)
                {
                    if (Race.qualifyingLap)
                    {
                        Text.drawText("Qualifying Lap", Convert.ToByte(Camera.activeCameras == 1 ? 1 : 0),
                            middleX, topY + (Camera.activeCameras == 1 ? 25 : 15), brightColour, darkColour);

                    }
                    else
                    {
                        // The lap is clamped to the total, so crossing the final line shows 3/3
                        // rather than 4/3.
                        Text.drawText("Lap: " + Math.Min(cars[i].lap, Race.totalLaps) + "/" + Race.totalLaps,
                            Convert.ToByte(Camera.activeCameras == 1 ? 1 : 0), middleX, topY + (Camera.activeCameras == 1 ? 25 : 15),
                            brightColour, darkColour);
                    }
                }
                else if (cars[i].lap == 0 && Tournament.tournamentType != Tournament.TournamentType.TestDrive)
                {
                    // This is the countdown before lap 1. Below 50 it is blank. After that, 6 -
                    // counter/50 is clamped to 1..5 and passed to numberToWord: for example,
                    // counter 120 gives 4, and 300 to 324 give 1. From 325 it shows "GO!".
                    Text.drawText(animationLoopCounter >= 325 ? "GO!" : (animationLoopCounter < 50 ? "" : numberToWord((int)Math.Min(Math.Max(6 - animationLoopCounter / 50, 1), 5))),
                        Convert.ToByte(Camera.activeCameras == 1 ? 1 : 0), middleX, topY + (Camera.activeCameras == 1 ? 25 : 15), brightColour, darkColour);
                }

                // For the first 150 frames of laps 2 and later, the previous lap's time is shown.
                // lap is 1-based, so lapTimes[lap - 2] is the lap just completed. For example, on
                // lap 3 it reads lapTimes[1].
                if (cars[i].lap > 1 && cars[i].lap <= Race.totalLaps && cars[i].framesOnThisLap < 150)
                {
                    Text.drawText("Lap Time: " + getTime(cars[i].lapTimes[cars[i].lap - 2], false), Convert.ToByte(Camera.activeCameras == 1 ? 1 : 0), middleX, bottomY - (Camera.activeCameras == 1 ? 28 : 18), brightColour, darkColour);
                }
                else
                {
                    // Once winningRaceTime is set and this car is still racing, whole seconds of
                    // (winningRaceTime - time) plus ten seconds per lap are bracketed, with laps
                    // clamped to 3..18. For example, with 3 laps and a car 12 seconds past the
                    // winning time, this shows (18).
                    Text.drawText("Time: " + getTime(cars[i].time, false) +
                        (Race.winningRaceTime > -1 && cars[i].lap <= Race.totalLaps ?
                        " (" + (((Race.winningRaceTime - cars[i].time) / TimeSpan.TicksPerSecond) + MathHelper.Clamp(Race.totalLaps, 3, 18) * 10) + ")" : "") +
                        (Tournament.tournamentType == Tournament.TournamentType.TimeTrial ? " (Target: " + getTime(Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track], false) + ")"
                        : ""), Convert.ToByte(Camera.activeCameras == 1 ? 1 : 0), middleX, bottomY - (Camera.activeCameras == 1 ? 28 : 18),
                        brightColour, darkColour);
                }

                // The message box runs while inRaceMessageCounter is 312 or less. Lines below can
                // end it early by jumping the counter to 313.
                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive && cars[i].inRaceMessageCounter <= 312)
                {
                    int maxWidth;
                    byte messageFontSize = 1;
                    int inRaceMessageWidth = 0;

                    // Full-width viewports allow a half-width of 512. Narrow viewports allow half
                    // a column less half the cut-off.
                    if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && !mainStorage.gameSaveData.verticalSplitScreen))
                    {
                        maxWidth = 512;
                    }
                    else
                    {
                        maxWidth = 320- mainStorage.gameSaveData.horizontalCutOff / 2;
                    }

                    // inRaceMessageWidth is a half-width: half the text's width plus 42 for the
                    // picture and padding. If the medium font overflows, the small font (index 0)
                    // is measured and used instead.
                    inRaceMessageWidth = (int)(Text.mediumFont.MeasureString(cars[i].inRaceMessage).X / 2) + 42;

                    if (inRaceMessageWidth > maxWidth)
                    {
                        inRaceMessageWidth = (int)(Text.smallFont.MeasureString(cars[i].inRaceMessage).X / 2) + 42;
                        messageFontSize = 0;
                    }

                    byte messageAlpha;
                    short extendedBoxWidth;

                    // Before counter 182, the box opens at 8 pixels per frame to its full
                    // half-width while alpha rises 16 per frame. From 182, it closes at 8 per
                    // frame and alpha is twice the remaining width. For example, with a width of
                    // 150, counter 195 leaves 46 pixels at alpha 92.
                    if (cars[i].inRaceMessageCounter < 182)
                    {
                        messageAlpha = (byte)MathHelper.Clamp((cars[i].inRaceMessageCounter) * 16, 0, 255);
                        extendedBoxWidth = Convert.ToInt16(Math.Min(cars[i].inRaceMessageCounter * 8, inRaceMessageWidth));
                    }
                    else
                    {
                        extendedBoxWidth = Convert.ToInt16(inRaceMessageWidth - (cars[i].inRaceMessageCounter - 182) * 8);
                        messageAlpha = (byte)MathHelper.Clamp(extendedBoxWidth * 2, 0, 255);
                    }

                    int playerBoxY;

                    // After the countdown ends (counter 325), the box sits at the top of the
                    // viewport. Before that it sits 150 pixels above the bottom.
                    if (animationLoopCounter >= 325)
                    {
                        playerBoxY = topY + 8;
                    }
                    else
                    {
                        playerBoxY = bottomY - 150;
                    }

                    // The box is three slices: a 15-pixel left cap, a middle stretched to twice
                    // the half-width from source x 15, and a right cap read from source x 1010.
                    if (extendedBoxWidth > 0)
                    {
                        Color colour = new Color((byte)255, (byte)255, (byte)255, messageAlpha);

                        spriteBatch.Draw(playerBox, new Vector2(middleX - 15 - extendedBoxWidth, playerBoxY), new Rectangle(0, 0, 15, 98), colour);
                        spriteBatch.Draw(playerBox, new Vector2(middleX - extendedBoxWidth, playerBoxY), new Rectangle(15, 0, extendedBoxWidth * 2, 98), colour);
                        spriteBatch.Draw(playerBox, new Vector2(middleX + extendedBoxWidth, playerBoxY), new Rectangle(1010, 0, 15, 98), colour);
                    }
                    else if (cars[i].inRaceMessageCounter >= 150)
                    {
                        // Once the box has fully closed in its closing phase, jumping to 313 ends
                        // the message and lets the lap label appear. The check against 150 stops
                        // this firing at counter 0, when the width is also zero.
                        cars[i].inRaceMessageCounter = 313;
                    }

                    //image is drawn after the box so it doesn't overlap the box when fading quicker than the image
                    if (cars[i].inRaceMessageCounter < 150)
                    {
                        // During the opening phase, the picture's fade-in is delayed by the box
                        // width so it appears after the box has opened. For example, a width of
                        // 150 starts at counter 19. Afterwards, 1456 - 8c keeps it opaque up to
                        // counter 150 and transparent by 182, before the box starts to close.
                        messageAlpha = (byte)MathHelper.Clamp((cars[i].inRaceMessageCounter) * 8 - inRaceMessageWidth, 0, 255);
                    }
                    else
                    {
                        messageAlpha = (byte)MathHelper.Clamp((1456 - cars[i].inRaceMessageCounter * 8), 0, 255);
                    }

                    // The gamer picture sits just inside the box's left edge, so it slides with
                    // the box as the box opens and closes.
                    spriteBatch.Draw(Input.getGamerPicture(i), new Vector2(middleX - extendedBoxWidth + 2, playerBoxY + 17), new Color((byte)255, (byte)255, (byte)255, messageAlpha));

                    if (cars[i].inRaceMessageCounter < 150)
                    {
                        // The text trails the picture by 64 alpha (8 frames) when fading in, and
                        // reaches zero at counter 178, four frames before the picture does.
                        messageAlpha = (byte)MathHelper.Clamp(cars[i].inRaceMessageCounter * 8 - inRaceMessageWidth - 64, 0, 255);
                    }
                    else
                    {
                        messageAlpha = (byte)MathHelper.Clamp(1424 - cars[i].inRaceMessageCounter * 8, 0, 255);
                    }

                    // The text starts 76 pixels inside the box and is centred vertically on
                    // playerBoxY + 49, half of the 98-pixel box height, using whichever font was
                    // chosen above.
                    Text.drawText(cars[i].inRaceMessage, messageFontSize, middleX - extendedBoxWidth + 76, playerBoxY + 49 - (int)(messageFontSize == 1 ? Text.mediumFont.MeasureString(cars[i].inRaceMessage).Y / 2 : Text.smallFont.MeasureString(cars[i].inRaceMessage).Y / 2), new Color(carColours[i].R, carColours[i].G, carColours[i].B, messageAlpha), new Color((byte)0, (byte)0, (byte)0, messageAlpha));
                }

                //draw power up information
                if (cars[i].powerUpFade < 40)
                {
                    // The panel is visible while powerUpFade is below 40, with a triangular alpha
                    // that peaks at 20. For example, fade 10 gives 130 and fade 20 gives 260,
                    // clamped to 255.
                    byte powerUpAlpha = (byte)MathHelper.Clamp((-Math.Abs(cars[i].powerUpFade - 20) + 20) * 13, 0, 255);

                    int powerUpBackgroundX;

                    // && binds tighter than ||, so the panel goes to the right edge for full-width
                    // viewports and for any odd-indexed viewport. Other viewports use the fixed X
                    // of 492.
                    if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && !mainStorage.gameSaveData.verticalSplitScreen || i % 2 == 1))
                    {
                        powerUpBackgroundX = SW - mainStorage.gameSaveData.horizontalCutOff - 148;
                    }
                    else
                    {
                        powerUpBackgroundX = 492;
                    }

                    Text.drawText(powerUpNames[cars[i].oldPowerUp], 0, powerUpBackgroundX - 1000575, topY + (Camera.activeCameras == 1 ? 138 : 106), new Color(lightCarColours[i], powerUpAlpha), new Color(Color.Black, powerUpAlpha));


                    // In split-screen the panel is drawn at 0.75 scale. 16 is half of the 32
                    // pixels a 128-pixel icon loses at that scale.
                    if (Camera.activeCameras >= 2)
                    {
                        powerUpBackgroundX += 16;
                    }

                    //player has a power up
                    spriteBatch.Draw(powerUpBackground, new Vector2(powerUpBackgroundX, topY + 10), null, new Color(lightCarColours[i], powerUpAlpha), 0f, Vector2.Zero, Camera.activeCameras == 1 ? 1f : 0.75f, 0, 0);
                    // Icon frames are 128 pixels wide, indexed by oldPowerUp minus one.
                    spriteBatch.Draw(powerUpIcons, new Vector2(powerUpBackgroundX, topY + 10), new Rectangle((cars[i].oldPowerUp - 1) * 128, 0, 128, 128),
                        new Color(Color.White, powerUpAlpha), 0f, Vector2.Zero, Camera.activeCameras == 1 ? 1f : 0.75f, 0, 0);
                }

                //draw wrong way graphic
                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive &&
                    cars[i].drivingWrongWay > 0 && cars[i].playerIndex >= 0)
                {
                    // The warning's alpha grows with drivingWrongWay and is full at 20. For
                    // example, 10 gives 127.
                    Color brightAlpha = new Color((byte)255, (byte)255, (byte)255, (byte)(cars[i].drivingWrongWay * 255 / 20));
                    Color darkAlpha = new Color((byte)0, (byte)0, (byte)0, (byte)(cars[i].drivingWrongWay * 255 / 20));

                    // The large box and full-size image are used only when the viewport is full
                    // height.
                    bool imageBig = (Camera.activeCameras < 2 || (Camera.activeCameras == 2 && mainStorage.gameSaveData.verticalSplitScreen));

                    if (imageBig)
                    {
                        spriteBatch.Draw(wrongWayBoxLarge, new Vector2(middleX - 155, topY + 60), brightAlpha);
                    }
                    else
                    {
                        spriteBatch.Draw(wrongWayBoxSmall, new Vector2(middleX - 105, topY + 60), brightAlpha);
                    }

                    // The image is offset by half its scaled width so it is centred on middleX.
                    // The label below it moves down 64 pixels in the large layout.
                    spriteBatch.Draw(wrongWayImage, new Vector2(middleX - (imageBig ? 64 : 32), topY + 74), null, brightAlpha, 0, Vector2.Zero, imageBig ? 1f : 0.5f, 0, 0);
                    Text.drawText("Wrong Way!", Convert.ToByte(imageBig ? 1 : 0), middleX - 1000639, topY + 131 + (imageBig ? 64 : 0), brightAlpha, darkAlpha);
                }

                //draw cup information
                if (animationLoopCounter < 250 && animationLoopCounter > 0 && animationLoopCounter % 30 < 20)
                {
                    // Cup information blinks, showing for 20 of every 30 frames while
                    // animationLoopCounter is between 1 and 249. It is placed midway between the
                    // viewport top and its centre.
                    if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix || Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                    {
                        Text.drawText("Race " + (Race.track + 1), 1, middleX - 1000639, (topY + middleY) / 2 - 50, lightCarColours[i]);
                    }

                    if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                    {
                        Text.drawText("Target Time: " + getTime(Tournament.timeTrialTimes[Race.CC, Race.orientation, Race.track], false), 1, middleX - 1000639, (topY + middleY) / 2, lightCarColours[i]);
                    }
                    else if (Race.qualifyingLap)
                    {
                        Text.drawText("Qualifying Lap", 1, middleX - 1000639, (topY + middleY) / 2, lightCarColours[i]);
                    }
                }

                //Draw test drive speech bubbles
                if (Tournament.tournamentType == Tournament.TournamentType.TestDrive)
                {
                    // These prompts read test-drive progress from cars[0] and use fixed screen
                    // positions whatever the viewport. "Next Instruction" appears only at these
                    // exact progress values.
                    if (cars[0].testDriveProgress == 304 || cars[0].testDriveProgress == 605 || cars[0].testDriveProgress == 1056 || cars[0].testDriveProgress == 1179
                             || cars[0].testDriveProgress == 1299 || cars[0].testDriveProgress == 1600 || cars[0].testDriveProgress == 1901)
                    {
                        spriteBatch.Draw(buttonYImage, new Vector2(418, 155), Color.White);
                        Text.drawText("Next Instruction", 1, 505, 164, buttonYColour);
                    }

                    // Before progress 1902, the repeat prompt shows while no message is on screen.
                    // From then on it is replaced by the return prompt, which also waits for
                    // animationLoopCounter to be positive.
                    if (cars[0].testDriveProgress < 1902)
                    {
                        if (message.counter == 0 && message.fadeIn)
                        {
                            spriteBatch.Draw(buttonXImage, new Vector2(343, 72), Color.White);
                            Text.drawText("Repeat Last Instruction", 1, 430, 79, buttonXColour);
                        }
                    }
                    else
                    {
                        if (animationLoopCounter > 0 && message.counter == 0 && message.fadeIn)
                        {
                            spriteBatch.Draw(buttonStartImage, new Vector2(362, 72), Color.White);
                            Text.drawText("Return to Main Menu", 1, 449, 81, Color.White);
                        }
                    }
                }

                //draw logo over the empty quarter if 3 player
                if (i == 2 && Camera.activeCameras == 3)
                {
                    // With three cameras there is no fourth view, so while drawing viewport 2
                    // (bottom left) the logo is placed at SW - middleX, mirroring it into the
                    // bottom-right quadrant. The dark overlay drawn last also dims the logo.
                    spriteBatch.Draw(gameLogoFlag, new Vector2(SW - middleX, middleY + 25), null, Color.White, 0, new Vector2(342, 248), 0.5f, 0, 0);
                    spriteBatch.Draw(gameLogoAvatar, new Vector2(SW - middleX, middleY - 111), null, Color.White, 0, new Vector2(206, 57), 0.5f, 0, 0);
                    spriteBatch.Draw(gameLogoGrand, new Vector2(SW - middleX, middleY - 23), null, Color.White, 0, new Vector2(355, 116), 0.5f, 0, 0);
                    spriteBatch.Draw(gameLogoPrix, new Vector2(SW - middleX, middleY + 77), null, Color.White, 0, new Vector2(253, 109), 0.5f, 0, 0);
                    spriteBatch.Draw(whiteScreen, new Vector2(640, 360), new Rectangle(0, 0, 640, 360), new Color(Color.Black, (byte)170));
                }
            }

            //maps and minimap
            float mapMagnification = Camera.activeCameras % 2 == 0 ? 0.5f : 1f;
            // The map is drawn at half size with two or four cameras and full size with one or
            // three. It stays opaque until a human has finished, except with three cameras, where
            // it sits in the spare quadrant.
            float mapAlpha;

            if (Race.humanPlayerFinished && Camera.activeCameras != 3)
            {
                int longestFinishTime = 0;

                for (int i = 0; i < Car.activeCars; i++)
                {
                    if (cars[i].endOfRaceCounter > longestFinishTime)
                    {
                        longestFinishTime = cars[i].endOfRaceCounter;
                    }
                }

                // The map fades out over the first 60 frames of the longest endOfRaceCounter. For
                // example, 30 gives 0.5, and anything from 60 up gives 0.
                mapAlpha = Math.Max((60 - longestFinishTime) / 60f, 0);
            }
            else
            {
                mapAlpha = 1;
            }

            int x = 0, y = 0;

            // Full-width layouts put the map 5 pixels inside the bottom-right cut-off. With three
            // cameras it is centred in the bottom-right quadrant. Otherwise it is centred
            // horizontally, and either centred vertically or ending 20 pixels above the screen's
            // 360 line.
            if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && !mainStorage.gameSaveData.verticalSplitScreen))
            {
                x = SW - mainStorage.gameSaveData.horizontalCutOff - (int)(raceMaps[Race.track].Width * mapMagnification) - 5;
                y = SH - (int)(raceMaps[Race.track].Height * mapMagnification) - mainStorage.gameSaveData.verticalCutOff - 5;
            }
            else if (Camera.activeCameras == 3)
            {
                x = (640 + SW - mainStorage.gameSaveData.horizontalCutOff - (int)(raceMaps[Race.track].Width * mapMagnification)) / 2;
                y = (360 + SH - mainStorage.gameSaveData.verticalCutOff - (int)(raceMaps[Race.track].Height * mapMagnification)) / 2;
            }
            else
            {
                x = (SW - (int)(raceMaps[Race.track].Width * mapMagnification)) / 2;

                if (Camera.activeCameras == 2)
                {

                    y = (SH - (int)(raceMaps[Race.track].Height * mapMagnification)) / 2;
                }
                else
                {
                    y = 360 - (int)(raceMaps[Race.track].Height * mapMagnification) - 20;
                }
            }

            

            // Mirror mode flips the map image. The marker positions below use the matching
            // mirrored tables or formula.
            spriteBatch.Draw(raceMaps[Race.track], new Vector2(x, y),
                null, new Color(Color.White, mapAlpha), 0, Vector2.Zero, mapMagnification,
                Race.mirrorMode ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);

            x--;
            y--;
            

            // Power-up markers are drawn only when the track has power-ups. Their positions are
            // scaled with the map, but the icons keep scale 1 and are centred on mapIconCentre.
            if (Race.powerUpsOuter.Length > 0)
            {
                for (int i = 0; i < TrackConstants.mapPowerUpPositions[Race.track].Length; i++)
                {
                    spriteBatch.Draw(mapPowerUp, (Race.mirrorMode ? TrackConstants.mapPowerUpPositionsMirror[Race.track][i] : TrackConstants.mapPowerUpPositions[Race.track][i]) * mapMagnification + new Vector2(x, y), null,
                        new Color(Color.White, mapAlpha), 0, mapIconCentre, 1, 0, 0);
                }
            }

            // The start line's map position depends on both the track and the orientation.
            spriteBatch.Draw(mapStartFinishLine, TrackConstants.mapStartFinishLine[Race.track, Race.orientation] * mapMagnification + new Vector2(x, y),
                null, new Color(Color.White, mapAlpha), 0, mapIconCentre, 1, 0, 0);

            // In qualifying only the camera players' cars are marked. Otherwise every active car
            // is marked. Drawing from the last index down leaves car 0 on top.
            for (int i = Race.qualifyingLap ? Camera.activeCameras - 1 : Car.activeCars - 1; i >= 0; i--)
            {
                // World X and Z relative to the track minimum become 3.5 map pixels per unit, with
                // Z measured up from the map's bottom. Normally X is measured back from the right
                // edge. For example, 20 units on a 300-pixel map gives 230. Mirror mode measures X
                // from the left plus 2. Only this offset is scaled by the magnification.
                spriteBatch.Draw(mapCar, new Vector2(x, y) + new Vector2((Race.mirrorMode ? 0 : raceMaps[Race.track].Width) +
                    (cars[i].lastX - TrackConstants.minTrackX[Race.track]) * 3.5f * (Race.mirrorMode ? 1 : -1) + (Race.mirrorMode ? 2 : 0),
                    raceMaps[Race.track].Height - (cars[i].lastZ - TrackConstants.minTrackZ[Race.track]) * 3.5f) * mapMagnification,
                    null, new Color(darkCarColours[i], mapAlpha), 0, mapIconCentre, 1, 0, 0);
            }

            // While animationLoopCounter is negative, the whole screen is covered in black. Alpha
            // is 2c + 2000, capped at 255: 0 at -1000, 100 at -950, and fully opaque from about
            // -872.
            if (animationLoopCounter < 0)
            {
                spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, Convert.ToByte(Math.Min(animationLoopCounter * 2 + 2000, 255))));
            }
        }
    }
}
