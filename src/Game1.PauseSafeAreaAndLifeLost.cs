/*
 * Runs the in-race pause menu, the screen-alignment screen, the options volume steps, the
 * menu-lock checks, the life-lost screen and the start of a test drive, all as static members that
 * share the game's static state. The field paused is -1 while play runs, 0 to 3 for the player
 * whose menu is open, and 4 once quitting has begun. updatePaused calls pauseGame and unpauseGame
 * and raises confirmations through message, and drawPaused places the menu using the cut-off
 * values that updateTVSafeArea edits. goToLifeLost must run first, because updateLifeLost and
 * drawLifeLost count on its reset counter and on lives already being decremented.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace AvatarGrandPrix {

	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public partial class Game1 : Microsoft.Xna.Framework.Game {

		/// <summary>
		/// Called each frame. Its three branches are exclusive by the value of paused: it checks
		/// controllers, handles the open menu's input from the owning player only, or listens for
		/// Start or Back while the race is running.
		/// </summary>
		static void updatePaused() {
			// check if a player has disconnected
			if (paused == -1) {
				// The loop keeps going after a pause, so if several controllers are disconnected,
				// the highest index becomes the menu owner.
				for (int i = 0; i < Camera.activeCameras; i++)
					if (!GamePad.GetState(Input.intToPlayerIndex(Input.playerControllers[i])).IsConnected)
						pauseGame(i);
			}

			// Only 0 to 3 open the menu, so the value 4 set on quitting drops out of this branch.
			if (paused >= 0 && paused < 4) {
				// This counter drives the pulse of the highlighted option through getScale, and it
				// restarts at 0 whenever the selection moves.
				animationLoopCounter2++;
				// up / down to swap menu option
				if (Input.movingUp(true, paused)) {
					// Adding 2 modulo 3 steps back one with wraparound, so Up on option 0 lands on
					// 2.
					pausedMenuOption = (pausedMenuOption + 2) % 3;
					animationLoopCounter2 = 0;
				} else if (Input.movingDown(true, paused)) {
					// Down on option 2 wraps to 0.
					pausedMenuOption = (pausedMenuOption + 1) % 3;
					animationLoopCounter2 = 0;
				} else if (Input.stateStart(true, paused) || Input.stateA(true, paused)) {
					// Resume takes effect at once, while options 1 and 2 only open a Yes/No
					// confirmation owned by the pausing player.
					if (pausedMenuOption == 0)
						unpauseGame();
					else if (pausedMenuOption == 1) {
						if (Tournament.tournamentType == Tournament.TournamentType.QuickRace) // single race
							message.setMessage("Return to Main Menu", "You will lose all progress in the current race", "if you return to the main menu.", "Are you sure you want to return to the main menu?", "Yes", "No", paused, true, true);
						else if (Tournament.tournamentType == Tournament.TournamentType.TestDrive) // test drive
							message.setMessage("Return to Main Menu", "Are you sure you want to abandon the test drive and", "return to the main menu?", "", "Yes", "No", paused, true, true);
						else // any other mode
							message.setMessage("Return to Main Menu", "You will lose all progress in the current tournament", "if you return to the main menu.", "Are you sure you want to return to the main menu?", "Yes", "No", paused, true, true);
					} else if (pausedMenuOption == 2) {
						if (Tournament.tournamentType == Tournament.TournamentType.QuickRace) // single race
							message.setMessage("Quit Game", "You will lose all progress in the current", "race if you quit the game.", "Are you sure you want to quit the game?", "Yes", "No", paused, true, true);
						else if (Tournament.tournamentType == Tournament.TournamentType.TestDrive) // test drive
							message.setMessage("Quit Game", "Are you sure you want to abandon the test drive and", "quit the game?", "", "Yes", "No", paused, true, true);
						else // any other mode
							message.setMessage("Quit Game", "You will lose all progress in the current tournament", "if you quit the game.", "Are you sure you want to quit the game?", "Yes", "No", paused, true, true);
					}
				} else if (Input.stateB(true, paused) || Input.stateBack(true, paused))
					unpauseGame();

				// A response of 1 acts on whichever option is selected, and any other response
				// leaves the menu open.
				if (message.getResponse() == 1) {
					if (pausedMenuOption == 1) { // exit race
						// The return skips the rest of the frame's pause handling once the title
						// screen has been chosen.
						backToTitleScreen(false, 0);
						return;
					} else if (pausedMenuOption == 2) { // quit game
						// The menu stops drawing and the disconnect check stops running, since
						// both need paused to be -1 or 0 to 3, while drawPaused keeps the dark
						// overlay because 4 is still at least 0.
						paused = 4; // set inactive so nobody can un-pause
						Storage.performSave(true); // saves game
						return;
					}
				}
			} else if (!Race.raceFinished) {
				// This is reached only when no menu is open and the race hasn't finished, and the
				// first active player to press Start or Back takes ownership.
				for (int i = 0; i < Camera.activeCameras; i++)
					if (Input.stateStart(true, i) || Input.stateBack(true, i)) {
						// In a test drive with testDriveProgress above 1902 and a positive
						// animationLoopCounter, the press sets that counter to -1000 instead of
						// pausing.
						if (Tournament.tournamentType == Tournament.TournamentType.TestDrive && cars[i].testDriveProgress > 1902 && animationLoopCounter > 0) {
							animationLoopCounter = -1000;
							return;
						}
						pauseGame(i);
						return;
					}
			}
		}

		/// <summary>
		/// The dark overlay with alpha 224 draws for any paused value of 0 or more, and the menu
		/// box then draws centred on the pausing player's part of the screen.
		/// </summary>
		static void drawPaused() {
			if (paused >= 0)
				spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(0, 0, 0, 224));

			if (paused >= 0 && paused < 4) {
				int boxCentreX;
				// One camera, or two stacked one above the other, centres the box at 640;
				// otherwise even players sit on the left. With horizontalCutOff 64, player 0 gets
				// 320 + 32 = 352 and player 1 gets 960 - 32 = 928.
				if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && !mainStorage.gameSaveData.verticalSplitScreen))
					boxCentreX = 640;
				else if (paused % 2 == 0)
					boxCentreX = 320 + mainStorage.gameSaveData.horizontalCutOff / 2;
				else
					boxCentreX = 960 - mainStorage.gameSaveData.horizontalCutOff / 2;

				int boxCentreY;
				// Two cameras split top and bottom put player 0 on top, and more than two cameras
				// put players 0 and 1 on top. With verticalCutOff 36, the top box centres at 198
				// and the bottom one at 522.
				if (Camera.activeCameras == 1 || (Camera.activeCameras == 2 && mainStorage.gameSaveData.verticalSplitScreen))
					boxCentreY = 360;
				else if ((Camera.activeCameras == 2 && paused == 0) || (Camera.activeCameras > 2 && paused / 2 == 0))
					boxCentreY = 180 + mainStorage.gameSaveData.verticalCutOff / 2;
				else
					boxCentreY = 540 - mainStorage.gameSaveData.verticalCutOff / 2;

				// The source cell is 80 pixels wide, indexed by the controller number plus one, so
				// controller 2 reads from x 240.
				spriteBatch.Draw(guideButtonImage, new Vector2(boxCentreX - 220, boxCentreY - 140), new Rectangle((Input.playerControllers[paused] + 1) * 80, 0, 80, 80), Color.White);

				// controller disconnected
				if (!GamePad.GetState(Input.intToPlayerIndex(Input.playerControllers[paused])).IsConnected)
					Text.drawText("Controller Disconnected!", 0, boxCentreX, boxCentreY + 120, Color.Red, Color.Black);
				Text.drawText("PAUSED", 1, boxCentreX, boxCentreY - 100, carColours[paused], Color.Black);
				spriteBatch.Draw(Input.getGamerPicture(paused), new Vector2(boxCentreX + 140, boxCentreY - 140), Color.White);

				// The selected option is drawn in the player's light car colour with the pulsing
				// scale, and the others are drawn white at scale 1.
				Text.drawText("Resume Race", 1, boxCentreX, boxCentreY - 20, pausedMenuOption == 0 ? lightCarColours[paused] : Color.White, Color.Black, pausedMenuOption == 0 ? getScale(animationLoopCounter2) : 1);
				Text.drawText("Return to Main Menu", 1, boxCentreX, boxCentreY + 30, pausedMenuOption == 1 ? lightCarColours[paused] : Color.White, Color.Black, pausedMenuOption == 1 ? getScale(animationLoopCounter2) : 1);
				Text.drawText("Quit Game", 1, boxCentreX, boxCentreY + 80, pausedMenuOption == 2 ? lightCarColours[paused] : Color.White, Color.Black, pausedMenuOption == 2 ? getScale(animationLoopCounter2) : 1);
			}
		}

		/// <summary>
		/// Records the owner, resets the selection to Resume, silences engine and skid sounds on
		/// every car and on rockets with positive volume, pauses playing music and sets every
		/// signed-in gamer's presence to Paused.
		/// </summary>
		static void pauseGame(int user) {
			paused = user;
			pausedMenuOption = 0;
			animationLoopCounter2 = 0;

			for (int i = 0; i < cars.Length; i++) {
				cars[i].carEngineSound.Volume = 0;
				cars[i].carSkidSound.Volume = 0;
			}

			for (int i = 0; i < Race.rockets.Count; i++)
				if (Race.rockets[i].volume > 0)
					Race.rockets[i].sound.Volume = 0;

			if (MediaPlayer.State == MediaState.Playing)
				MediaPlayer.Pause();

			// presence mode = paused
			foreach (SignedInGamer gamer in Gamer.SignedInGamers) // should only be one signed in gamer
				gamer.Presence.PresenceMode = GamerPresenceMode.Paused;
		}

		/// <summary>
		/// Music resumes only if its state is Paused, and presence is rebuilt by
		/// Tournament.setPresence.
		/// </summary>
		static void unpauseGame() {
			paused = -1;

			if (MediaPlayer.State == MediaState.Paused)
				MediaPlayer.Resume();

			Tournament.setPresence();
		}

		/// <summary>
		/// The stick moves a cut-off only on every third frame, while the D-pad is checked every
		/// frame. Ranges are 0 to 128 horizontally and 0 to 72 vertically, matching the white
		/// border strips drawn in drawTVSafeArea.
		/// </summary>
		static void updateTVSafeArea() {
			animationLoopCounter++;
			if (((animationLoopCounter % 3 == 0 && Input.stateLeftThumbstickLeft(false)) || Input.stateDPadLeft(true)) && mainStorage.gameSaveData.horizontalCutOff > 0) {
				mainStorage.gameSaveData.horizontalCutOff--;
			} else if (((animationLoopCounter % 3 == 0 && Input.stateLeftThumbstickRight(false)) || Input.stateDPadRight(true)) && mainStorage.gameSaveData.horizontalCutOff < 128) {
				mainStorage.gameSaveData.horizontalCutOff++;
			}
			if (((animationLoopCounter % 3 == 0 && Input.stateLeftThumbstickUp(false)) || Input.stateDPadUp(true)) && mainStorage.gameSaveData.verticalCutOff > 0) {
				mainStorage.gameSaveData.verticalCutOff--;
			} else if (((animationLoopCounter % 3 == 0 && Input.stateLeftThumbstickDown(false)) || Input.stateDPadDown(true)) && mainStorage.gameSaveData.verticalCutOff < 72) {
				mainStorage.gameSaveData.verticalCutOff++;
			}

			// Both branches write through Storage.performSave(false) after the state change.
			if (Input.stateStart(true) || Input.stateA(true)) {
				// On first run, confirming goes to the intro and clears the flag; otherwise it
				// returns to the options menu. It saves in both cases.
				if (mainStorage.gameSaveData.firstRun) {
					animationLoopCounter = 0;
					gameState = GameState.Intro;
					mainStorage.gameSaveData.firstRun = false;
				} else {
					goToOptionsMenu();
				}
				Storage.performSave(false);
			} else if (Input.stateB(true)) {
				// B resets each cut-off to the middle of its range.
				mainStorage.gameSaveData.horizontalCutOff = 64;
				mainStorage.gameSaveData.verticalCutOff = 36;
			}
		}

		/// <summary>
		/// Draws a black screen with white border strips 72 pixels tall at top and bottom and 128
		/// wide at left and right, the logo at half scale, the instructions and values, and then
		/// four corner flags.
		/// </summary>
		static void drawTVSafeArea() {
			spriteBatch.Draw(whiteScreen, Vector2.Zero, Color.Black);
			spriteBatch.Draw(whiteScreen, Vector2.Zero, new Rectangle(0, 0, SW, 72), Color.White);
			spriteBatch.Draw(whiteScreen, Vector2.Zero, new Rectangle(0, 0, 128, SH), Color.White);
			spriteBatch.Draw(whiteScreen, new Vector2(0, 648), new Rectangle(0, 0, SW, 72), Color.White);
			spriteBatch.Draw(whiteScreen, new Vector2(1152, 0), new Rectangle(0, 0, 128, SH), Color.White);
			spriteBatch.Draw(gameLogoFlag, new Vector2(640, 232), null, Color.White, 0, new Vector2(342, 248), 0.5f, SpriteEffects.None, 0);
			spriteBatch.Draw(gameLogoAvatar, new Vector2(640, 97), null, Color.White, 0, new Vector2(206, 57), 0.5f, SpriteEffects.None, 0);
			spriteBatch.Draw(gameLogoGrand, new Vector2(640, 184), null, Color.White, 0, new Vector2(355, 116), 0.5f, SpriteEffects.None, 0);
			spriteBatch.Draw(gameLogoPrix, new Vector2(640, 285), null, Color.White, 0, new Vector2(253, 109), 0.5f, SpriteEffects.None, 0);

			Text.drawText("Screen Alignment", 1, -999999, 340, new Color(192, 192, 255));
			Text.drawText("Use the left stick to position the flags so they are in the four", 0, -999999, 400);
			Text.drawText("corners of your screen, making sure the red borders are visible.", 0, -999999, 430);

			// Integer maths turns each cut-off into a percentage: horizontal 64 gives 100 -
			// 6400/128 = 50%, vertical 36 gives 100 - 3600/72 = 50%, and 0 gives 100%.
			Text.drawText("Horizontal: " + (100 - mainStorage.gameSaveData.horizontalCutOff * 100 / 128) + "%" +
				"          Vertical: " + (100 - mainStorage.gameSaveData.verticalCutOff * 100 / 72) + "%", 0, -999999, 480, new Color(192, 192, 255));

			spriteBatch.Draw(buttonAImage, new Vector2(305, 535), Color.White);
			if (mainStorage.gameSaveData.firstRun)
				Text.drawText("OK, Let's Play!", 1, 400, 545, buttonAColour);
			else
				Text.drawText("Save Changes", 1, 400, 545, buttonAColour);
			spriteBatch.Draw(buttonBImage, new Vector2(755, 535), Color.White);
			Text.drawText("Reset", 1, 850, 545, buttonBColour);

			// The outline strips are 4 pixels thick and as long as a flag drawn at quarter scale.
			Rectangle verticalDarkBox = new Rectangle(0, 0, gameLogoFlag.Width / 4, 4);
			Rectangle horizontalDarkBox = new Rectangle(0, 0, 4, gameLogoFlag.Height / 4);
			Vector2 drawPosition = new Vector2(mainStorage.gameSaveData.horizontalCutOff, mainStorage.gameSaveData.verticalCutOff);
			// The corners go top-left, top-right, bottom-left, bottom-right, and case 3 keeps the
			// bottom Y set in case 2, so the order matters.
			for (int i = 0; i < 4; i++) {
				switch (i) {
					case 1:
					case 3:
						drawPosition.X = SW - mainStorage.gameSaveData.horizontalCutOff - gameLogoFlag.Width / 4;
						break;
					case 2:
						drawPosition.X = mainStorage.gameSaveData.horizontalCutOff;
						drawPosition.Y = SH - mainStorage.gameSaveData.verticalCutOff - gameLogoFlag.Height / 4;
						break;
				}
				spriteBatch.Draw(whiteScreen, drawPosition, verticalDarkBox, Color.Red);
				spriteBatch.Draw(whiteScreen, drawPosition, horizontalDarkBox, Color.Red);
				// The bottom and right strips are pulled in by their 4-pixel thickness so they
				// stay inside the flag's area.
				spriteBatch.Draw(whiteScreen, new Vector2(drawPosition.X, drawPosition.Y + gameLogoFlag.Height / 4 - 4), verticalDarkBox, Color.Red);
				spriteBatch.Draw(whiteScreen, new Vector2(drawPosition.X + gameLogoFlag.Width / 4 - 4, drawPosition.Y), horizontalDarkBox, Color.Red);
				spriteBatch.Draw(gameLogoFlag, drawPosition, null, Color.White, 0, Vector2.Zero, 0.25f, SpriteEffects.None, 0);
			}
		}

		/// <summary>
		/// Clears optionsChanged before leaving through backToTitleScreen with menu 6.
		/// </summary>
		static void goToOptionsMenu() {
			optionsChanged = false;
			backToTitleScreen(false, 6);
		}

		/// <summary>
		/// The volume stays within 0 to 100, but optionsChanged is set and the volume reapplied
		/// even when a limit blocks the step.
		/// </summary>
		static void adjustMusicVolume(bool increase) {
			if (mainStorage.gameSaveData.musicVolume < 100 && increase)
				mainStorage.gameSaveData.musicVolume++;
			else if (mainStorage.gameSaveData.musicVolume > 0 && !increase)
				mainStorage.gameSaveData.musicVolume--;
			optionsChanged = true;
			Audio.setMediaPlayerVolume();
		}

		static void adjustSoundEffectVolume(bool increase) {
			if (mainStorage.gameSaveData.soundEffectVolume < 100 && increase)
				mainStorage.gameSaveData.soundEffectVolume++;
			else if (mainStorage.gameSaveData.soundEffectVolume > 0 && !increase)
				mainStorage.gameSaveData.soundEffectVolume--;
			optionsChanged = true;
			Audio.setSoundEffectVolume();
		}

		/// <summary>
		/// Menu 1 locks items 6 and 7 until their tracks are unlocked. Menus 2, 7 and 9 lock every
		/// item above mirrorAndReverseUnlocked except item 4, so with a value of 1, items 0, 1 and
		/// 4 stay open.
		/// </summary>
		static bool menuItemLocked(int titleScreenMenu, int menuItem) {
			if (titleScreenMenu == 1 && ((menuItem == 6 && !mainStorage.gameSaveData.track6Unlocked) || (menuItem == 7 && !mainStorage.gameSaveData.track7Unlocked)))
				return true;
			if ((titleScreenMenu == 2 || titleScreenMenu == 7 || titleScreenMenu == 9) && (menuItem != 4 && menuItem > mainStorage.gameSaveData.mirrorAndReverseUnlocked))
				return true;
			return false;
		}

		/// <summary>
		/// In trial mode, menu 1 items 2 to 7 are locked.
		/// </summary>
		static bool menuItemLockedTrial(int titleScreenMenu, int menuItem) {
			return (Guide.IsTrialMode && titleScreenMenu == 1 && menuItem > 1 && menuItem < 8);
		}

		/// <summary>
		/// Lives drop before the screen opens, so drawLifeLost shows TTLives + 1 as the old count.
		/// Every model is switched off, then only the current track's model, sky and shadow are
		/// turned back on.
		/// </summary>
		public static void goToLifeLost() {
			Tournament.TTLives--;
			gameState = 6;
			animationLoopCounter = 0;
			GameModel.deactivateAllModels();
			Camera.activeCameras = 1;
			trackModels[Race.track].active = true;
			trackModelSkies[Race.track].active = true;
			trackModelShadows[Race.track].active = true;
			Audio.playSong(loseLifeSong, false);
		}

		/// <summary>
		/// Player 0 can skip from any frame below 350 to 350. From 351 the music fades as (400 -
		/// counter) * 2, so 351 gives 98, 375 gives 50 and 400 gives 0, and on frame 400 the game
		/// returns to menu 0 with no lives left or to menu 10 otherwise.
		/// </summary>
		static void updateLifeLost() {
			animationLoopCounter++;
			if (animationLoopCounter < 350)
				if (Input.stateStart(true, 0) || Input.stateA(true, 0) || Input.stateB(true, 0) || Input.stateBack(true, 0))
					animationLoopCounter = 350;
			if (animationLoopCounter > 350)
				Audio.setMediaPlayerVolumeRelativeToGameVolume((int)(400 - animationLoopCounter) * 2);
			if (animationLoopCounter == 400)
				backToTitleScreen(false, Tournament.TTLives == 0 ? 0 : 10);
		}

		/// <summary>
		/// The factor 0.03141593 is about pi/100, so each 50-frame slide runs the sine from 0 to 1
		/// and eases out. The old count falls from 360 to 920 over frames 50 to 100 and then jumps
		/// to 1000, while the new count drops from -200 to 360 over frames 100 to 150.
		/// </summary>
		static void drawLifeLost() {
			spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, (byte)64));
			Text.drawText("Lives:", 2, 590, 360, Color.White, Color.Black);
			int previousLivesY;
			if (animationLoopCounter < 50)
				previousLivesY = 360;
			else if (animationLoopCounter > 100)
				previousLivesY = 1000;
			else
				previousLivesY = (int)(Math.Sin((animationLoopCounter - 50) * 0.03141593f) * 560) + 360;
			int remainingLivesY;
			if (animationLoopCounter < 100)
				remainingLivesY = -1000;
			else if (animationLoopCounter > 150)
				remainingLivesY = 360;
			else
				remainingLivesY = (int)(Math.Sin((animationLoopCounter - 100) * 0.03141593f) * 560) - 200;
			Text.drawText((Tournament.TTLives + 1).ToString(), 2, 774, previousLivesY, Color.White, Color.Black);
			Text.drawText(Tournament.TTLives.ToString(), 2, 774, remainingLivesY, Color.White, Color.Black);

			// Between frames 150 and 200 the slide grows from 0 to 900, moving the two Game Over
			// texts in opposite directions from their base positions. The lower one's top is set
			// at 620 minus its height, so its bottom rests at 620.
			if (Tournament.TTLives == 0 && animationLoopCounter > 150) {
				int gameOverSlide;
				if (animationLoopCounter > 200) {
					gameOverSlide = 900;
				} else {
					gameOverSlide = (int)(Math.Sin((animationLoopCounter - 150) * 0.03141593f) * 900);
				}
				Text.drawText("Game Over", 1, -999099 - gameOverSlide, 100, Color.White);
				Text.drawText("Game Over", 1, -1000899 + gameOverSlide, 620 - (int)Text.mediumFont.MeasureString("Game Over").Y, Color.White);
			}

			if (animationLoopCounter > 350) {
				// The fade alpha is (counter - 350) * 5, giving 5 at 351 and 250 at 400, which
				// stays inside a byte.
				spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color((byte)0, (byte)0, (byte)0, (byte)((animationLoopCounter - 350) * 5)));
			}
		}

		/// <summary>
		/// Fixes track 0 without mirror mode, with reverseMode 1 and no qualifying lap, resets the
		/// tournament as a test drive with one car and clears the in-game controllers before
		/// goToGame runs.
		/// </summary>
		static void goToTestDrive() {
			Race.track = 0;
			Race.mirrorMode = false;
			Race.reverseMode = 1;
			Race.qualifyingLap = false;

			Tournament.resetTournament(Tournament.TournamentType.TestDrive);
			Input.clearControllersInGame(true);

			Car.activeCars = 1;

			goToGame();
		}

	}
}
