/*
 * Plays one game session as a chain of xUnit tests, each picking up the game where the test before
 * it stopped. The custom orderer runs the tests in the order they are written, so each test
 * depends on the ones above it. Each test drives the game through the shared GameRunner with pad
 * presses, typed commands and frame steps, then checks static game state and the files on disk.
 * Settings a test changes for itself, such as trial mode or the unlock level, are put back before
 * it ends because later tests rely on them. Some tests read the save back through the game's own
 * storage to check what was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AvatarGrandPrix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;
using Button = AvatarGrandPrix.KeyboardGamePad.Button;

namespace Tests
{
	/// <summary>
	/// One test a job, each playing the shared game on from where the one before left it.
	/// </summary>
	[Collection("game")]
	[TestCaseOrderer("Tests.InWrittenOrder", "Tests")]
	public class JobTests
	{
		/// <summary>
		/// xUnit creates a new instance of this class for every test, so anything a later test
		/// needs has to live in the runner, in the game's statics or on disk, not in instance
		/// fields.
		/// </summary>
		GameRunner runner;
		/// <summary>
		/// The main save file in the folder shared by all players. Tests delete it before an action
		/// so that waiting for it to exist proves that action wrote it.
		/// </summary>
		string saveFile = Path.Combine(GameRunner.allPlayersFolder, "save.dat");

		/// <summary>
		/// The runner comes from the "game" collection, so every test in this class shares the same
		/// instance.
		/// </summary>
		public JobTests(GameRunner runner)
		{
			this.runner = runner;
		}

		[Fact]
		public void firstRunLoadsAndShowsTheSafeAreaScreen()
		{
			// A fresh start with no save shows the safe-area screen (state 5) and has not written
			// save.dat yet.
			runner.runUntil(() => Game1.gameState == 5, 600, "reaches the safe-area screen");
			Assert.Equal(Storage.StorageDeviceState.Idle, Game1.mainStorage.storageDeviceState);
			Assert.True(Game1.mainStorage.gameSaveData.firstRun);
			Assert.False(File.Exists(saveFile));
		}

		[Fact]
		public void safeAreaIsSavedAndTheNextStartSkipsIt()
		{
			// One press right sets the cut-off to 65; the reload below expects 63, so the presses
			// after this one are what reach the save.
			runner.press(Button.DPadRight);
			Assert.Equal(65, Game1.mainStorage.gameSaveData.horizontalCutOff);
			runner.press(Button.B);
			runner.press(Button.DPadLeft);
			runner.press(Button.A);
			// A on the safe-area screen moves on to the intro, and leaving the screen is what
			// writes the save.
			Assert.Equal(GameState.Intro, Game1.gameState);
			runner.runUntil(() => File.Exists(saveFile), 300, "save.dat is written");
			// A few more frames before reloading, so the write has time to finish after the file
			// first appears.
			runner.frames(10);

			// Loading again through the game's own storage reads what a next start reads.
			runner.reload(Game1.mainStorage, "storage reloads");
			// The reloaded data no longer has firstRun set, so a later start goes straight past
			// the safe-area screen.
			Assert.False(Game1.mainStorage.gameSaveData.firstRun);
			Assert.Equal(63, Game1.mainStorage.gameSaveData.horizontalCutOff);
		}

		[Fact]
		public void introCanBeSkippedOnlyAfterFrame300()
		{
			// Start this early is ignored: the state is still Intro.
			runner.press(Button.Start);
			Assert.Equal(GameState.Intro, Game1.gameState);
			runner.runUntil(() => Game1.animationLoopCounter > 300, 400, "the intro runs");
			runner.press(Button.Start);
			// Once the counter is past 300, Start moves on to the title screen (state 1).
			runner.runUntil(() => Game1.gameState == 1, 100, "the title screen");
		}

		[Fact]
		public void startJoinsAsPlayerOne()
		{
			runner.runUntil(() => Game1.animationLoopCounter > 120, 200, "Press Start is shown");
			runner.press(Button.Start);
			// Slot 0 now maps to controller 0; a released slot holds -1, as the previous test
			// checks.
			Assert.Equal(0, Input.playerControllers[0]);
			// A pad with no signed-in profile gets a warning, which A closes.
			runner.answer("You are not Signed In!", Button.A);
			runner.runUntil(() => Game1.message.counter == 0, 60, "the message closes");
		}

		[Fact]
		public void testDriveIsOfferedOnce()
		{
			// B declines the offer, and A closes the follow-up message. The flag saved after that
			// is what stops the offer from coming back.
			runner.answer("Test Drive", Button.B);
			runner.answer("If You Change Your Mind...", Button.A);
			Assert.True(Game1.mainStorage.gameSaveData.askedAboutInitialTestDrive);

			// B on the main menu releases the pad; joining again makes no new offer.
			runner.runUntil(() => Game1.message.counter == 0 && Game1.animationLoopCounter > 110, 200, "the main menu");
			// The extra wait for the counter to pass 110 keeps the B press from landing during the
			// menu's opening frames.
			runner.press(Button.B);
			runner.runUntil(() => Input.playerControllers[0] == -1, 100, "the pad is released");
			runner.frames(30);
			runner.press(Button.Start);
			runner.answer("You are not Signed In!", Button.A);
			runner.frames(60);
			// After rejoining, the message that opens after the sign-in warning is something other
			// than the Test Drive offer.
			Assert.NotEqual("Test Drive", Game1.message.getTitle());
		}

		[Fact]
		public void controlsScreen()
		{
			// Item 5 of the main menu opens menu 11, and B returns to menu 0.
			runner.choose(5, 11, "the controls screen");
			runner.pressOnMenu(Button.B);
			runner.runUntil(() => GameRunner.menu == 0, 200, "back on the main menu");
		}

		[Fact]
		public void optionsChangeVolumesAndAreSavedOnLeaving()
		{
			// Item 4 opens the options (menu 6). The right and left shoulders change the selected
			// volume for as long as they are held, so 30 held frames move each volume well away
			// from 50.
			runner.choose(4, 6, "the options menu");
			runner.select(0);
			KeyboardGamePad.press(Button.RightShoulder, true);
			runner.frames(30);
			KeyboardGamePad.press(Button.RightShoulder, false);
			Assert.True(Game1.mainStorage.gameSaveData.musicVolume > 50);
			// The stored volume runs from 0 to 100 and the player's runs from 0 to 1, so 70 should
			// be 0.70 to two decimal places.
			Assert.Equal(Game1.mainStorage.gameSaveData.musicVolume / 100f, MediaPlayer.Volume, 2);
			runner.select(1);
			KeyboardGamePad.press(Button.LeftShoulder, true);
			runner.frames(30);
			KeyboardGamePad.press(Button.LeftShoulder, false);
			Assert.True(Game1.mainStorage.gameSaveData.soundEffectVolume < 50);
			Assert.Equal(Game1.mainStorage.gameSaveData.soundEffectVolume / 100f, SoundEffect.MasterVolume, 2);
			// Choosing items 2 and 3 toggles in-game music off and vertical split screen on.
			runner.choose(2);
			Assert.False(Game1.mainStorage.gameSaveData.inGameMusic);
			runner.choose(3);
			Assert.True(Game1.mainStorage.gameSaveData.verticalSplitScreen);
			// X puts the options back to their defaults. This also leaves split screen horizontal,
			// which a later two-player test relies on.
			runner.pressOnMenu(Button.X);
			Assert.Equal(50, Game1.mainStorage.gameSaveData.musicVolume);
			Assert.True(Game1.mainStorage.gameSaveData.inGameMusic);
			Assert.False(Game1.mainStorage.gameSaveData.verticalSplitScreen);
			runner.select(1);
			// One step moves the sound volume off the default, so the reload at the end can tell a
			// saved value from a reset one.
			runner.pressOnMenu(Button.RightShoulder);
			int soundEffectVolume = Game1.mainStorage.gameSaveData.soundEffectVolume;

			// Deleted so that the file appearing after item 5 proves that leaving the options
			// saves.
			File.Delete(saveFile);
			runner.choose(5);
			runner.runUntil(() => File.Exists(saveFile), 100, "saved on leaving");
			runner.runUntil(() => GameRunner.menu == 0, 200, "back on the main menu");

			// Recalibrate goes to the safe-area screen, whose A comes back to the options.
			runner.choose(4, 6, "the options menu");
			// Recalibrate opens the safe-area screen (state 5), and A there returns to the options
			// menu rather than the intro.
			runner.choose(4);
			Assert.Equal(5, Game1.gameState);
			runner.press(Button.A);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 6, 200, "back to the options");
			runner.choose(5, 0, "back on the main menu");
			runner.reload(Game1.mainStorage, "storage reloads");
			// The value read back matches the one set before leaving, so it went through the save
			// on leaving.
			Assert.Equal(soundEffectVolume, Game1.mainStorage.gameSaveData.soundEffectVolume);
		}

		[Fact]
		public void statisticsPages()
		{
			// Item 6 of the main menu opens the statistics (menu 14). Each choice below moves one
			// statistics setting on, and the private statics are read by reflection.
			runner.choose(6, 14, "the statistics");
			runner.choose(0);
			// Two choices of item 0 leave its selection at 2.
			runner.choose(0);
			Assert.Equal(2, GameRunner.staticValue<int>("statisticsSelected"));
			runner.choose(1);
			Assert.Equal(1, GameRunner.staticValue<int>("statisticsPlayerSelected"));
			runner.choose(2);
			Assert.Equal(1, GameRunner.staticValue<int>("statisticsOrientationSelected"));
			runner.choose(3);
			Assert.Equal(1, GameRunner.staticValue<int>("statisticsSpeedSelected"));
			runner.pressOnMenu(Button.B);
			runner.runUntil(() => GameRunner.menu == 0, 200, "back on the main menu");
		}

		[Fact]
		public void trialOffersPurchaseAndStaysInTrial()
		{
			// Guide.IsTrialMode is true at this point in the chain, so items 7 and 8 of the main
			// menu hold the purchase and quit entries.
			Assert.True(Guide.IsTrialMode);
			Assert.Equal("Purchase Full Game", GameRunner.staticValue<string[]>("menuItems")[7]);
			Assert.Equal("Quit Game", GameRunner.staticValue<string[]>("menuItems")[8]);
			// Choosing purchase does not change trial mode, and the menu comes back with its
			// selection reset to the first item.
			runner.choose(7);
			Assert.True(Guide.IsTrialMode);
			Assert.Equal(0, GameRunner.menu);
			Assert.Equal(0, GameRunner.staticValue<int>("menuItemSelected"));
		}

		[Fact]
		public void quickRaceSettingsCycle()
		{
			// Items 1 to 5 are each moved one step right and then one step left.
			runner.choose(0, 4, "the quick race settings");
			Storage.GameSaveData before = Game1.mainStorage.gameSaveData;
			for (int item = 1; item <= 5; item++)
			{
				runner.select(item);
				runner.pressOnMenu(Button.RightShoulder);
			}
			Storage.GameSaveData after = Game1.mainStorage.gameSaveData;
			// Values that wrap go back to the start: 5 CPU cars plus one is 0, and two power-up,
			// starting-grid or speed settings plus one is 0. The lap count does not wrap.
			Assert.Equal((before.quickRaceCPUCars + 1) % 6, after.quickRaceCPUCars);
			Assert.Equal((before.quickRacePowerUps + 1) % 3, after.quickRacePowerUps);
			Assert.Equal((before.quickRaceStartingGrid + 1) % 3, after.quickRaceStartingGrid);
			Assert.Equal(before.quickRaceNumberOfLaps + 1, after.quickRaceNumberOfLaps);
			Assert.Equal((before.quickRaceCC + 1) % 3, after.quickRaceCC);
			for (int item = 1; item <= 5; item++)
			{
				runner.select(item);
				runner.pressOnMenu(Button.LeftShoulder);
			}
			// After one step back, the CPU cars, laps and speed class are back where they started.
			Assert.Equal(before.quickRaceCPUCars, Game1.mainStorage.gameSaveData.quickRaceCPUCars);
			Assert.Equal(before.quickRaceNumberOfLaps, Game1.mainStorage.gameSaveData.quickRaceNumberOfLaps);
			Assert.Equal(before.quickRaceCC, Game1.mainStorage.gameSaveData.quickRaceCC);
		}

		[Fact]
		public void tracksLockedUntilUnlockedAndInTrial()
		{
			// Item 0 of the quick race settings opens the track choice (menu 1). Track 6 is locked
			// until it is earned, and track 2 is locked in trial mode. Both refusals leave the
			// game on menu 1.
			runner.choose(0, 1, "the track choice");
			runner.choose(6);
			runner.answer("Track Locked!", Button.A);
			runner.choose(2);
			runner.answer("Track Locked in Trial Mode", Button.B);
			Assert.Equal(1, GameRunner.menu);

			// Trial mode is turned off just for this choice. The finally block turns it back on
			// even if an assertion fails, because every later test expects trial mode.
			Guide.SimulateTrialMode = false;
			try
			{
				runner.choose(2, 2, "the orientation choice");
				Assert.Equal(2, Race.track);
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
		}

		[Fact]
		public void orientationsLockedUntilEarned()
		{
			// In the orientation choice, item 1 is mirror and item 3 is reverse mirror. Both stay
			// locked while the unlock level is 0.
			runner.choose(1);
			runner.answer("Mirror Locked!", Button.A);
			runner.choose(3);
			runner.answer("Reverse Mirror Locked!", Button.A);
			// Level 3 opens the reverse mirror orientation for one choice. It then starts the
			// player selection (state 2) with mirror mode on and reverse mode at -1.
			Game1.mainStorage.gameSaveData.mirrorAndReverseUnlocked = 3;
			runner.choose(3);
			runner.runUntil(() => Game1.gameState == 2, 200, "the player selection");
			Assert.True(Race.mirrorMode);
			Assert.Equal(-1, Race.reverseMode);
			// Put back to 0 because the grand prix podium test expects winning to raise it to
			// exactly 1.
			Game1.mainStorage.gameSaveData.mirrorAndReverseUnlocked = 0;

			// B before getting ready leaves a quick race's player selection.
			runner.runUntil(() => Game1.animationLoopCounter >= 124, 200, "the player selection's intro");
			// A and then B before the intro finishes backs out of a quick race to the main menu.
			runner.press(Button.A);
			runner.press(Button.B);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 0, 300, "back on the main menu");
		}
	
		[Fact]
		public void playerSelectionStartsTheRace()
		{
			runner.choose(0, 4, "the quick race settings");
			runner.select(4);
			// The lap count is stepped down to 1, but the loop stops after 60 presses so it cannot
			// run forever.
			for (int i = 0; i < 60 && Game1.mainStorage.gameSaveData.quickRaceNumberOfLaps > 1; i++)
				runner.pressOnMenu(Button.LeftShoulder);
			Assert.Equal(1, Game1.mainStorage.gameSaveData.quickRaceNumberOfLaps);
			runner.settingsToPlayerSelection();
			runner.press(Button.A);
			byte[] avatar = Input.getAvatarDescription(0);
			// X changes player one's avatar, which shows as a different avatar description.
			runner.press(Button.X);
			Assert.NotEqual(avatar, Input.getAvatarDescription(0));
			runner.press(Button.A);
			runner.runUntil(() => Game1.gameState == GameState.Race, 600, "the race starts");
			// One human player means one camera. The other cars fill the grid to eight, and car 0
			// belongs to player 0.
			Assert.Equal(1, Camera.activeCameras);
			Assert.Equal(8, Car.activeCars);
			Assert.Equal(0, Game1.cars[0].playerIndex);
		}

		[Fact]
		public void quickRaceRunsToTheResults()
		{
			// Driving from the first light makes the wheels spin at the start.
			runner.driveUntil(() => Race.raceStarted, 600, "the lights go out");
			// Revving from the first light is too early: wheelspin.
			Assert.True(Game1.cars[0].startLineWheelspin > 0);
			runner.driveUntil(() => Race.raceFinished, 2000, "the human car finishes");
			// Cars drive through the boxes and pick up items.
			Assert.True(Game1.mainStorage.gameSaveData.powerUpsCollectedHuman + Game1.mainStorage.gameSaveData.powerUpsCollectedCPU > 0);
			// With a one-lap race, finishing leaves the lap counter at 2.
			Assert.Equal(2, Game1.cars[0].lap);
			runner.press(Button.Start);
			runner.runUntil(() => Game1.gameState == GameState.RaceResults, 300, "the race results");
			int[] places = new int[8];
			for (int i = 0; i < 8; i++)
			{
				// No car keeps a player index on the results screen, and -99 marks this. Each
				// car's 1-based position is counted into places, so every position from 1 to 8
				// must turn up exactly once.
				Assert.Equal(-99, Game1.cars[i].playerIndex);
				places[Game1.cars[i].racePosition - 1]++;
			}
			Assert.All(places, count => Assert.Equal(1, count));

			// A on the results goes to menu 3: Race Again / Change Track / Main Menu.
			runner.leaveResults();
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 3, 600, "the menu after a quick race");
			runner.choose(2, 0, "the main menu");
		}

		[Fact]
		public void turboStartWhenRevvedAtTheLastLight()
		{
			runner.choose(0, 4, "the quick race settings");
			runner.select(2);
			// One step right takes the power-ups setting from 1 to 2, and one step more on the
			// laps gives a two-lap race.
			runner.pressOnMenu(Button.RightShoulder);
			Assert.Equal(2, Game1.mainStorage.gameSaveData.quickRacePowerUps);
			// Two laps, so the tests driving on in this race do not reach its end.
			runner.select(4);
			runner.pressOnMenu(Button.RightShoulder);
			runner.settingsToPlayerSelection();
			runner.readyToRace();

			// Holding off until the counter reaches 250, and only then driving, gives a speed
			// boost above 1 and no wheelspin.
			runner.runUntil(() => Game1.animationLoopCounter >= 250, 400, "the last light");
			runner.driveUntil(() => Race.raceStarted, 200, "the lights go out");
			Assert.True(Game1.cars[0].speedBoost > 1);
			Assert.Equal(0, Game1.cars[0].startLineWheelspin);
		}

		[Fact]
		public void driftBoostAndBarriers()
		{
			// The player's drift count is kept in their own save data and is read before the
			// drift.
			Car car = Game1.cars[0];
			int drifts = Game1.playerStorage[0].playerSaveData.drifts;
			// A drift round a corner: brake and accelerator held, started with full lock.
			runner.driveUntil(() => car.speed > Car.terminalVelocity[Race.CC] * 0.8f && car.trackCollisionIndex / 7 > 3 && car.trackCollisionIndex / 7 < 20, 1500, "into a corner at speed");
			KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 1);
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftTrigger, 1);
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, -1);
			// Three frames of accelerator, brake and full left lock start the drift. Letting go of
			// the brake and the steering, with the accelerator still held, counts it.
			runner.frames(3);
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftTrigger, 0);
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, 0);
			Assert.Equal(drifts + 1, Game1.playerStorage[0].playerSaveData.drifts);

			// Steering into the barrier, the car stays on the track.
			KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 1);
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, 1);
			// For two seconds of steering right, the car has to stay on a track quad and within
			// the track radius plus a small margin.
			for (int i = 0; i < 120; i++)
			{
				runner.frame();
				Assert.NotEqual(-1, Game1.cars[0].trackCollisionIndex);
				Assert.True(Game1.cars[0].distanceFromCentre < TrackConstants.trackRadius[Race.track] + 0.3f + 0.25f);
			}
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, 0);
		}

		[Fact]
		public void powerUpsInInsaneMode()
		{
			// The power-ups in this race are insane ones, so the player gets items without driving
			// through boxes.
			Assert.True(Race.insanePowerups);
			runner.driveUntil(() => Game1.cars[0].powerUp != 0, 1500, "a power-up with no box");
			int used = Game1.mainStorage.gameSaveData.powerUpsUsedHuman;
			// The use only counts once the car is on the ground, so the test waits for that before
			// pressing A.
			runner.runUntil(() => Game1.cars[0].flyingThroughAirHeight <= 0, 300, "on the ground");
			runner.press(Button.A);
			Assert.Equal(used + 1, Game1.mainStorage.gameSaveData.powerUpsUsedHuman);

			// Each kind, given as a pickup gives it, does its own thing.
			use(1);
			Assert.True(Game1.cars[0].speedBoost > 1.5f, "boost " + Game1.cars[0].speedBoost);
			// Other cars take mines, question marks and rockets out of the lists in the same
			// frames, so each check looks for what this car's use added.
			List<int> mines = new List<int>(Race.mines);
			use(2);
			Assert.Contains(Race.mines, mine => !mines.Contains(mine));
			List<int> questionMarks = new List<int>(Race.questionMarks);
			use(3);
			Assert.Contains(Race.questionMarks, questionMark => !questionMarks.Contains(questionMark) && Game1.particleEngine.particles[questionMark].tag2 == 0);
			List<Race.RocketData> rockets = new List<Race.RocketData>(Race.rockets);
			use(4);
			Assert.Contains(Race.rockets, rocket => !rockets.Contains(rocket));
			// Kind 6 puts a shield on car 0. This has to happen before the lightning below, so the
			// search for a target starts at car 1.
			use(6);
			Assert.NotEqual(-1, Race.activeShields[0]);
			// Lightning takes out every car near this one that has no shield.
			int target = 1;
			// Finds the first car with no shield that is not in the air. The loop has no bound, so
			// at least one such car has to exist.
			while (Race.activeShields[target] != -1 || Game1.cars[target].flyingThroughAirHeight > 0)
				target++;
			Vector3 here = Game1.cars[0].carModel.world.Translation;
			// The target is moved onto car 0's position and track quad so that it counts as near.
			Game1.cars[target].position(here.X, here.Y, here.Z);
			Game1.cars[target].trackCollisionIndex = Game1.cars[0].trackCollisionIndex;
			use(5);
			Assert.True(Game1.cars[target].flyingThroughAirHeight > 0, "car " + target + " is struck");
		}

		/// <summary>
		/// Gives the first car a power-up as a pickup does and uses it, one frame long; pressed
		/// again after landing if another car's hit lifted it off the ground in that frame.
		/// </summary>
		void use(int kind)
		{
			// Only a car with a player index reads the A press.
			Assert.Equal(0, Game1.cars[0].playerIndex);
			Game1.cars[0].powerUp = kind;
			// Indexed by power-up kind. A 0 in the table means that kind has no particle over the
			// car, so kinds 1 and 5 add none.
			Particle.ParticleType[] above = { 0, 0, Particle.ParticleType.Mine, Particle.ParticleType.QuestionMark, Particle.ParticleType.Rocket, 0, Particle.ParticleType.Shield };
			if (above[kind] != 0)
				Race.particlesAboveCars[0] = Game1.particleEngine.addParticle(above[kind], Vector3.Zero, Vector3.Zero, 0);
			// A has to go from released to held inside the game's frames. The loop stops as soon
			// as the power-up is used, or after five tries.
			for (int i = 0; i < 5 && Game1.cars[0].powerUp == kind; i++)
			{
				KeyboardGamePad.press(Button.A, false);
				runner.frame();
				runner.runUntil(() => Game1.cars[0].flyingThroughAirHeight <= 0, 300, "on the ground");
				KeyboardGamePad.press(Button.A, true);
				runner.frame();
			}
			KeyboardGamePad.press(Button.A, false);
		}

		[Fact]
		public void wrongWay()
		{
			// Adding pi to the yaw turns the car round. The nulls pass no value for the other two
			// angles.
			Game1.cars[0].rotate(null, Game1.cars[0].carModel.yaw + MathHelper.Pi, null);
			// The wrong-way count has to reach 20 while driving backwards, and return to 0 after
			// the car is turned round again.
			runner.driveUntil(() => Game1.cars[0].drivingWrongWay == 20, 600, "Wrong Way!", true);
			Game1.cars[0].rotate(null, Game1.cars[0].carModel.yaw + MathHelper.Pi, null);
			runner.driveUntil(() => Game1.cars[0].drivingWrongWay == 0, 600, "the right way again");

			// Quad by quad along the lap, the code the cars are ranked by rises.
			Car car = Game1.cars[0];
			// Only frames where the quad index goes up are checked. A frame where it stays the
			// same or falls, such as crossing the line, just moves the baseline on.
			int quad = car.trackCollisionIndex, quadsPassed = 0;
			long code = car.racePositionCode;
			runner.driveUntil(() =>
			{
				if (car.trackCollisionIndex > quad)
				{
					Assert.True(car.racePositionCode > code, "the code rises at index " + car.trackCollisionIndex);
					quadsPassed++;
				}
				quad = car.trackCollisionIndex;
				code = car.racePositionCode;
				// Ten rises end the wait. Each rise has to come with a higher position code than
				// the frame before.
				return quadsPassed == 10;
			}, 600, "ten quads driven");
		}

		[Fact]
		public void cameraDistancesAndLookBehind()
		{
			int cameraAngle = Game1.playerStorage[0].playerSaveData.cameraAngle;
			runner.press(Button.LeftShoulder);
			// Left shoulder cycles the player's camera among three angles, so 2 goes back to 0.
			Assert.Equal((cameraAngle + 1) % 3, Game1.playerStorage[0].playerSaveData.cameraAngle);
			Matrix forward = Game1.cameras[0].view;
			KeyboardGamePad.press(Button.B, true);
			runner.frames(3);
			Matrix behind = Game1.cameras[0].view;
			KeyboardGamePad.press(Button.B, false);
			// Inverting a view matrix gives the camera's world matrix. A negative dot product of
			// the two forward vectors means that holding B looks more than 90 degrees away from
			// the forward view.
			Assert.True(Vector3.Dot(Matrix.Invert(forward).Forward, Matrix.Invert(behind).Forward) < 0);
		}

		[Fact]
		public void pauseMenu()
		{
			runner.press(Button.Start);
			// Start pauses the game for player 0, and -1 means it is not paused. B resumes, and
			// the second pause moves down to option 1.
			Assert.Equal(0, Game1.paused);
			runner.press(Button.B);
			Assert.Equal(-1, Game1.paused);
			runner.press(Button.Start);
			runner.press(Button.DPadDown);
			Assert.Equal(1, Game1.pausedMenuOption);
			runner.press(Button.A);
			runner.answer("Return to Main Menu", Button.A);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 0, 600, "the main menu");
		}

		[Fact]
		public void aRecordLapSavesItsGhostCar()
		{
			runner.choose(0, 4, "the quick race settings");
			runner.select(1);
			// No CPU cars and no power-ups makes the race a track record attempt. These loops have
			// no cap, so the settings have to reach 0 through left presses.
			while (Game1.mainStorage.gameSaveData.quickRaceCPUCars != 0)
				runner.pressOnMenu(Button.LeftShoulder);
			runner.select(2);
			while (Game1.mainStorage.gameSaveData.quickRacePowerUps != 0)
				runner.pressOnMenu(Button.LeftShoulder);
			runner.select(4);
			// One step left takes the laps from 2 back to 1.
			runner.pressOnMenu(Button.LeftShoulder);
			runner.settingsToPlayerSelection();
			runner.readyToRace();
			Assert.True(Race.trackRecordAttempt);
			Assert.False(Race.ghostCarExists);
			string ghostFile = Path.Combine(GameRunner.allPlayersFolder, "gc0.dat");
			// Deleted so that the file appearing later proves this lap wrote it.
			File.Delete(ghostFile);

			runner.driveUntil(() => Race.raceFinished, 2000, "the lap is driven");
			runner.press(Button.Start);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 3, 600, "the menu after a quick race");
			// Without any earlier record, the lap becomes the first record entry for this speed
			// class, held by the default name of player 1.
			Assert.Equal(Game1.cars[0].time, Game1.mainStorage.gameSaveData.trackRecords[Race.CC][0][0]);
			Assert.Equal("Player 1", Game1.mainStorage.gameSaveData.trackRecordHolders[Race.CC][0][0]);
			runner.runUntil(() => File.Exists(ghostFile), 300, "the ghost car file is written");
			runner.frames(10);

			// Read back through the game's own storage, the record brings its ghost car.
			runner.reload(Game1.mainStorage, "storage reloads");
			Assert.Equal(Game1.cars[0].time, Game1.mainStorage.gameSaveData.trackRecords[Race.CC][0][0]);
			Assert.NotNull(Game1.mainStorage.gameSaveDataGhostCar[0].ghostCar[Race.CC][0]);
			runner.choose(2, 0, "the main menu");
		}

		[Fact]
		public void timeTrialAgainstTheRecordsGhostCar()
		{
			// Main menu item 2 opens the time trial orientation (menu 9), and item 0 opens the
			// speed choice (menu 13).
			runner.choose(2, 9, "the time trial orientation");
			runner.choose(0, 13, "the time trial speed");
			runner.choose(1);
			runner.readyToRace();
			// A time trial has only the player's car, three lives, and the ghost car of the record
			// set in the test above.
			Assert.Equal(1, Car.activeCars);
			Assert.Equal(3, Tournament.TTLives);
			Assert.True(Race.ghostCarExists);

			// Beating the target unlocks track 7 and moves on to the next track.
			runner.driveRace();
			runner.answer("Track Unlocked!", Button.A);
			Assert.True(Game1.mainStorage.gameSaveData.track6Unlocked);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 8, 600, "the next race menu");
			// The next race menu (8) moves on to track 1, and the unlock flag saves under its own
			// name.
			Assert.Equal(1, Race.track);
		}

		[Fact]
		public void missingTheTargetLosesALife()
		{
			runner.choose(0);
			runner.readyToRace();
			// A lap after waiting this long on the grid misses track 2's target.
			runner.driveRace((int)(Tournament.timeTrialTimes[Race.CC, 0, 1] / runner.game.TargetElapsedTime.Ticks));
			// A missed target shows state 6 and costs one of the three lives. The retry menu is
			// 10, and its item 1 goes back to the main menu after a confirmation.
			runner.runUntil(() => Game1.gameState == 6, 600, "a life lost");
			Assert.Equal(2, Tournament.TTLives);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 10, 600, "the retry menu");
			runner.choose(1);
			runner.answer("Return To Main Menu", Button.A);
			runner.runUntil(() => GameRunner.menu == 0, 300, "the main menu");
		}

		/// <summary>
		/// Plays a grand prix started late, at the given track and with the given points: its
		/// qualifying lap, then its race, to the end of the race results.
		/// </summary>
		void grandPrixStartedLate(int track, int points)
		{
			// Main menu item 1 opens the grand prix orientation (menu 7), then the speed choice
			// (menu 12).
			runner.choose(1, 7, "the grand prix orientation");
			runner.choose(0, 12, "the grand prix speed");
			runner.choose(0);
			// The track is set after the speed is chosen and before getting ready, so the
			// tournament starts at this track instead of the first one.
			Race.track = track;
			runner.readyToRace();
			// Points are set once the tournament is running, which makes the standings look like a
			// tournament already under way.
			Tournament.tournamentPoints[0] = points;
			Assert.True(Race.qualifyingLap);
			runner.driveRace();
			runner.runUntil(() => Game1.gameState == GameState.RaceResults, 600, "the qualifying results");
			runner.leaveResults();
			// After qualifying, menu 5 offers the race, which has three laps.
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 5, 600, "Start Race");
			runner.choose(0);
			runner.readyToRace();
			Assert.False(Race.qualifyingLap);
			Assert.Equal(3, Race.totalLaps);
			runner.driveRace();
			runner.runUntil(() => Game1.gameState == GameState.RaceResults, 600, "the race results");
		}

		[Fact]
		public void grandPrixEndsAfterTrack2InTrial()
		{
			// Starting at track 1 with no points, the race earns some. Leaving the results then
			// moves to track 2, and trial mode ends the tournament there.
			grandPrixStartedLate(1, 0);
			runner.leaveResults();
			Assert.True(Tournament.tournamentPoints[0] > 0);
			Assert.Equal(2, Race.track);
			runner.answer("End of Trial", Button.B);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 0, 600, "the main menu");
		}

		[Fact]
		public void grandPrixEndsOnThePodium()
		{
			// The last track is locked in trial mode. Trial mode is turned back on in the finally
			// block so later tests still run as a trial.
			Guide.SimulateTrialMode = false;
			try
			{
				// Far ahead on points, player one wins the tournament on the last track.
				grandPrixStartedLate(7, 500);
				// The save file's write time is compared with this moment, so only a save written
				// on the podium passes.
				DateTime beforePodium = DateTime.Now;
				runner.leaveResults();
				runner.runUntil(() => Game1.gameState == 7, 600, "the podium");
				runner.runUntil(() => File.GetLastWriteTime(saveFile) >= beforePodium, 300, "saved on the podium");
				// Five hundred points ahead, player one finishes first overall. That unlock level
				// goes from the 0 set earlier to 1.
				Assert.Equal(1, Tournament.tournamentPositions[0]);
				// Winning the tournament unlocks the next orientation.
				runner.answer("Mirror Unlocked!", Button.A);
				Assert.Equal(1, Game1.mainStorage.gameSaveData.mirrorAndReverseUnlocked);
				runner.runUntil(() => Game1.message.counter == 0, 100, "the message closes");
				runner.press(Button.A);
				runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 0, 600, "the main menu");
			}
			finally
			{
				Guide.SimulateTrialMode = true;
			}
		}

		[Fact]
		public void testDriveLessons()
		{
			// Item 3 of the main menu starts a Test Drive race.
			runner.choose(3);
			runner.runUntil(() => Game1.gameState == GameState.Race && Tournament.tournamentType == Tournament.TournamentType.TestDrive, 300, "the test drive");
			Car car = Game1.cars[0];
			bool repeated = false;
			// The loop ends when the final message shows up, or after 20,000 steps so a stuck
			// lesson cannot hang the test.
			for (int i = 0; i < 20000 && Game1.message.getTitle() != "That's It!"; i++)
			{
				if (Game1.message.counter != 0)
				{
					// A message still opening or open takes A. At counter 1 the loop only steps a
					// frame while it closes.
					if (Game1.message.counter > 1)
						runner.press(Button.A);
					else
						runner.frame();
					continue;
				}
				int progress = car.testDriveProgress;
				// The first time progress reaches 605, X restarts the lesson and progress falls
				// below it. After that, 605 takes Y like the other values on the next line.
				if (progress == 605 && !repeated)
				{
					// X goes back to the start of the lesson.
					runner.press(Button.X);
					Assert.True(car.testDriveProgress < 605);
					repeated = true;
				}
				else if (progress == 304 || progress == 605 || progress == 1056 || progress == 1179 || progress == 1299 || progress == 1600 || progress == 1901)
					runner.press(Button.Y);
				else if (progress == 306)
				{
					KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 0);
					KeyboardGamePad.move(KeyboardGamePad.Axis.LeftTrigger, 1);
					runner.frames(5);
					KeyboardGamePad.move(KeyboardGamePad.Axis.LeftTrigger, 0);
				}
				else if (progress == 608 && car.speed > Car.terminalVelocity[Race.CC] * 0.8f)
				{
					KeyboardGamePad.move(KeyboardGamePad.Axis.LeftTrigger, 1);
					KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, -1);
					runner.frames(5);
					KeyboardGamePad.move(KeyboardGamePad.Axis.LeftTrigger, 0);
				}
				else if (progress == 1060)
					runner.press(Button.A);
				else if (progress == 1302)
					runner.press(Button.B);
				else if (progress == 1602)
					runner.press(Button.LeftShoulder);
				else
					runner.driveFrame();
			}
			// The restart with X has to have happened at least once for the test to pass.
			Assert.True(repeated);
			runner.answer("That's It!", Button.A);
			runner.runUntil(() => Game1.message.counter == 0, 100, "the message closes");
			runner.press(Button.Start);
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 0, 600, "the main menu");
		}

		[Fact]
		public void whatPlayingChangedIsReadBackFromTheSave()
		{
			// Checks, after reading the save back, what the chain has changed so far: the unlocked
			// track, the sound volume, the power-up count, the records, and the ghost car file
			// written earlier.
			Storage.GameSaveData played = Game1.mainStorage.gameSaveData;
			Assert.True(played.track6Unlocked);
			Assert.True(played.powerUpsUsedHuman > 0);
			runner.reload(Game1.mainStorage, "storage reloads");
			Storage.GameSaveData loaded = Game1.mainStorage.gameSaveData;
			Assert.True(loaded.track6Unlocked);
			Assert.Equal(played.mirrorAndReverseUnlocked, loaded.mirrorAndReverseUnlocked);
			Assert.Equal(played.soundEffectVolume, loaded.soundEffectVolume);
			Assert.Equal(played.powerUpsUsedHuman, loaded.powerUpsUsedHuman);
			Assert.Equal(played.trackRecords[1][0][0], loaded.trackRecords[1][0][0]);
			Assert.Equal(played.TTRacesBeatenTime[1][0], loaded.TTRacesBeatenTime[1][0]);
			Assert.True(File.Exists(Path.Combine(GameRunner.allPlayersFolder, "gc0.dat")));
		}

		[Fact]
		public void signedInPlayerJoinsAndSavesInTheirOwnFolder()
		{
			runner.choose(0, 4, "the quick race settings");
			runner.settingsToPlayerSelection();
			runner.press(Button.A);

			// Controller two joins: its gamertag replaces "Player 2" and its own storage is used.
			runner.press(Button.Start, 1);
			Assert.Equal(1, Input.playerControllers[1]);
			Assert.Equal(0, Game1.message.counter);
			Assert.Equal("Tester", Input.getGamerTag(1));
			Assert.Equal("Player 1", Input.getGamerTag(0));
			runner.runUntil(() => Game1.playerStorage[1].storageDeviceState == Storage.StorageDeviceState.Idle, 100, "the player's storage");
			// A signed-in player's storage is a folder named after their slot, inside the game's
			// folder under the save root.
			string playerFolder = Path.Combine(GameRunner.saveFolder, "Avatar Grand Prix", "Player2");
			Assert.True(Directory.Exists(playerFolder));

			// Two players race on a split screen.
			runner.press(Button.A);
			runner.press(Button.A, 1);
			runner.runUntil(() => Game1.gameState == GameState.Race, 600, "the race starts");
			Assert.Equal(2, Camera.activeCameras);
			// Two players split the screen. With vertical split turned off in the options test,
			// each viewport is 360 high.
			Assert.Equal(360, Camera.getViewport(0, false).Height);
			int cameraAngle = Game1.playerStorage[1].playerSaveData.cameraAngle;
			runner.runUntil(() => Game1.animationLoopCounter > 200, 300, "the lights");
			// Player two's camera changes after the lights, and that change, along with the frames
			// played, shows up in their own save after the race.
			runner.press(Button.LeftShoulder, 1);
			runner.driveRace();
			runner.runUntil(() => Game1.gameState == GameState.RaceResults, 600, "the race results");
			runner.leaveResults();
			runner.runUntil(() => Game1.gameState == 1 && GameRunner.menu == 3, 600, "the menu after a quick race");
			runner.runUntil(() => File.Exists(Path.Combine(playerFolder, "save.dat")), 300, "the player's save");
			runner.frames(10);

			runner.reload(Game1.playerStorage[1], "the player's storage reloads");
			Assert.Equal((cameraAngle + 1) % 3, Game1.playerStorage[1].playerSaveData.cameraAngle);
			Assert.True(Game1.playerStorage[1].playerSaveData.totalFrames > 0);

			// Signing out at any time drops the gamertag and the player's storage; signing in again
			// on a controller in the game loads that storage again.
			runner.type("sign out 2");
			runner.runUntil(() => Input.getGamerTag(1) == "Player 2", 30, "signed out");
			Assert.False(Game1.playerStorage[1].active);
			runner.type("sign in 2 Tester");
			runner.runUntil(() => Input.getGamerTag(1) == "Tester", 30, "signed in again");
			Assert.True(Game1.playerStorage[1].active);
			runner.runUntil(() => Game1.playerStorage[1].storageDeviceState == Storage.StorageDeviceState.Idle, 100, "the player's storage loads again");
			runner.choose(2, 0, "the main menu");
		}

		[Fact]
		public void storageErrorsAskWhatToDo()
		{
			Storage.GameSaveData played = Game1.mainStorage.gameSaveData;

			// An unreadable save and ghost car: Reselect loads again, Reset Game Save Data writes
			// fresh data.
			File.WriteAllText(saveFile, "not a save");
			File.WriteAllText(Path.Combine(GameRunner.allPlayersFolder, "gc1.dat"), "not a ghost car");
			// An answer set here is taken by the next message box, which then goes back to null.
			// Answer 0 reselects, so the box opens again, and answer 2 resets the save data.
			Guide.nextMessageBoxAnswer = 0;
			Game1.mainStorage.resetStorage();
			runner.runUntil(() => Guide.nextMessageBoxAnswer == null, 10, "Failed to Load Game Data");
			Guide.nextMessageBoxAnswer = 2;
			runner.runUntil(() => Guide.nextMessageBoxAnswer == null, 10, "asked again after reselecting");
			// Fresh data drops the unlocked track and clears the Test Drive flag, so the offer
			// comes back.
			Assert.False(Game1.mainStorage.gameSaveData.track6Unlocked);
			// Fresh data asks about the Test Drive again.
			runner.answer("Test Drive", Button.B);
			runner.answer("If You Change Your Mind...", Button.A);
			runner.reload(Game1.mainStorage, "the fresh save loads");
			Assert.False(Game1.mainStorage.gameSaveData.track6Unlocked);

			// No storage device where the save folder cannot be made: Reselect asks again, Disable
			// Saving goes on without saving. The answers are typed, as a user would.
			FieldInfo disableSaving = typeof(Storage).GetField("disableSaving", BindingFlags.Static | BindingFlags.NonPublic);
			// The save root is pointed inside a file, so the folder cannot be created.
			Environment.SetEnvironmentVariable("SAVE_FOLDER", Path.Combine(saveFile, "saves"));
			Game1.mainStorage.resetStorage();
			runner.runUntil(() => Guide.IsVisible && Game1.mainStorage.storageDeviceState == Storage.StorageDeviceState.SelectStorageDeviceError, 10, "Failed to Select a Storage Device");
			runner.frames(5);
			Assert.True(Guide.IsVisible);
			// Here the answers are typed: 1 reselects and fails again, 2 turns saving off. The
			// flag is read by reflection, then put back together with the folder.
			runner.type("1");
			runner.runUntil(() => Game1.mainStorage.storageDeviceState != Storage.StorageDeviceState.SelectStorageDeviceError, 30, "Reselect Storage Device");
			runner.runUntil(() => Guide.IsVisible, 10, "asked again after reselecting");
			runner.type("2");
			runner.runUntil(() => Game1.mainStorage.storageDeviceState == Storage.StorageDeviceState.Idle, 30, "Disable Saving");
			Assert.True((bool)disableSaving.GetValue(null));
			Environment.SetEnvironmentVariable("SAVE_FOLDER", GameRunner.saveFolder);
			disableSaving.SetValue(null, false);
			runner.reload(Game1.mainStorage, "the save loads again");

			// A ghost car file that cannot be written is written by Retry Save once it can be.
			string ghostFile = Path.Combine(GameRunner.allPlayersFolder, "gc2.dat");
			File.Delete(ghostFile);
			// A folder under the ghost car's file name makes writing that file fail.
			Directory.CreateDirectory(ghostFile);
			Game1.mainStorage.gameSaveDataGhostCar[2].changed = true;
			Storage.performSave();
			runner.runUntil(() => Guide.IsVisible, 100, "Failed to Save Game Data");
			Directory.Delete(ghostFile);
			runner.type("1");
			FieldInfo isSaving = typeof(Storage).GetField("isSaving", BindingFlags.Static | BindingFlags.NonPublic);
			// Done only when the file exists and the save has stopped, so the next part does not
			// start while this save is still running.
			runner.runUntil(() => File.Exists(ghostFile) && !(bool)isSaving.GetValue(null), 100, "the ghost car is written on retrying");

			// An unwritable save: Retry Save tries again, Disable Saving stops all saving.
			Game1.mainStorage.gameSaveData = played;
			File.Delete(saveFile);
			// The same folder trick blocks save.dat. Answer 0 retries and is asked again, and
			// answer 1 turns saving off.
			Directory.CreateDirectory(saveFile);
			Guide.nextMessageBoxAnswer = 0;
			Storage.performSave();
			runner.runUntil(() => Guide.nextMessageBoxAnswer == null, 100, "Failed to Save Game Data");
			Guide.nextMessageBoxAnswer = 1;
			runner.runUntil(() => Guide.nextMessageBoxAnswer == null, 100, "asked again after retrying");
			Directory.Delete(saveFile);
			// With the folder gone, this save writes nothing because saving is off.
			Storage.performSave();
			runner.frames(30);
			Assert.False(File.Exists(saveFile));

			// Saving is turned back on for the last job, as a restart would.
			foreach (string name in new[] { "disableSaving", "saveError" })
				typeof(Storage).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}

		[Fact]
		public void quitGameSavesAndExits()
		{
			File.Delete(saveFile);
			runner.choose(8);
			// Item 8 on the main menu quits. It sets the exit flag and the save in the same step.
			runner.runUntil(() => Storage.gameShouldExit, 300, "the game exits");
			// The save runs on its own thread, started together with the exit.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(saveFile), 10000), "the save is written");
		}
	}
}
