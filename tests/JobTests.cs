using System.IO;
using AvatarGrandPrix;
using Xunit;
using Button = AvatarGrandPrix.KeyboardGamePad.Button;

namespace Tests
{
	/// <summary>
	/// One test a job, each playing the shared game on from where the one before left it.
	/// </summary>
	[Collection("game")]
	[TestCaseOrderer("Tests.ByName", "Tests")]
	public class JobTests
	{
		GameRunner runner;
		string saveFile = Path.Combine(GameRunner.allPlayersFolder, "save.dat");

		public JobTests(GameRunner runner)
		{
			this.runner = runner;
		}

		[Fact]
		public void J01_firstRunLoadsAndShowsTheSafeAreaScreen()
		{
			runner.runUntil(() => Game1.gameState == 5, 600, "reaches the safe-area screen");
			Assert.Equal(Storage.StorageDeviceState.Idle, Game1.mainStorage.storageDeviceState);
			Assert.True(Game1.mainStorage.gameSaveData.firstRun);
			Assert.False(File.Exists(saveFile));
		}

		[Fact]
		public void J02_safeAreaIsSavedAndTheNextStartSkipsIt()
		{
			runner.press(Button.DPadRight);
			Assert.Equal(65, Game1.mainStorage.gameSaveData.horizontalCutOff);
			runner.press(Button.B);
			runner.press(Button.DPadLeft);
			runner.press(Button.A);
			Assert.Equal(0, Game1.gameState);
			runner.runUntil(() => File.Exists(saveFile), 300, "save.dat is written");
			runner.frames(10);

			// Loading again through the game's own storage reads what a next start reads.
			Game1.mainStorage.resetStorage();
			runner.runUntil(() => Game1.mainStorage.storageDeviceState == Storage.StorageDeviceState.Idle, 100, "storage reloads");
			Assert.False(Game1.mainStorage.gameSaveData.firstRun);
			Assert.Equal(63, Game1.mainStorage.gameSaveData.horizontalCutOff);
		}

		[Fact]
		public void J03_introCanBeSkippedOnlyAfterFrame300()
		{
			runner.press(Button.Start);
			Assert.Equal(0, Game1.gameState);
			runner.runUntil(() => Game1.animationLoopCounter > 300, 400, "the intro runs");
			runner.press(Button.Start);
			runner.runUntil(() => Game1.gameState == 1, 100, "the title screen");
		}

		[Fact]
		public void J04_startJoinsAsPlayerOne()
		{
			runner.runUntil(() => Game1.animationLoopCounter > 120, 200, "Press Start is shown");
			runner.press(Button.Start);
			Assert.Equal(0, Input.playerControllers[0]);
			Assert.Equal("You are not Signed In!", Game1.message.getTitle());
			runner.runUntil(() => Game1.message.counter > 1, 10, "the message takes input");
			runner.press(Button.A);
			runner.runUntil(() => Game1.message.counter == 0, 60, "the message closes");
		}

		[Fact]
		public void J05_testDriveIsOfferedOnce()
		{
			runner.runUntil(() => Game1.message.getTitle() == "Test Drive" && Game1.message.counter > 1, 200, "the offer");
			runner.press(Button.B);
			runner.runUntil(() => Game1.message.getTitle() == "If You Change Your Mind..." && Game1.message.counter > 1, 100, "the reminder");
			runner.press(Button.A);
			Assert.True(Game1.mainStorage.gameSaveData.askedAboutInitialTestDrive);

			// B on the main menu releases the pad; joining again makes no new offer.
			runner.runUntil(() => Game1.message.counter == 0 && Game1.animationLoopCounter > 110, 200, "the main menu");
			runner.press(Button.B);
			runner.runUntil(() => Input.playerControllers[0] == -1, 100, "the pad is released");
			runner.frames(30);
			runner.press(Button.Start);
			runner.runUntil(() => Game1.message.getTitle() == "You are not Signed In!" && Game1.message.counter > 1, 30, "joined again");
			runner.press(Button.A);
			runner.frames(60);
			Assert.NotEqual("Test Drive", Game1.message.getTitle());
		}

		[Fact]
		public void J25_controlsScreen()
		{
			runner.choose(5);
			runner.runUntil(() => GameRunner.menu == 11, 200, "the controls screen");
			runner.pressOnMenu(Button.B);
			runner.runUntil(() => GameRunner.menu == 0, 200, "back on the main menu");
		}
	}
}
