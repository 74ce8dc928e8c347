using System.IO;
using AvatarGrandPrix;
using Xunit;

namespace Tests
{
	[Collection("game")]
	public class StartTests
	{
		GameRunner runner;

		public StartTests(GameRunner runner)
		{
			this.runner = runner;
		}

		[Fact]
		public void firstRunLoadsAndShowsTheSafeAreaScreen()
		{
			runner.runUntil(() => Game1.gameState == 5, 600, "reaches the safe-area screen");
			Assert.Equal(Storage.StorageDeviceState.Idle, Game1.mainStorage.storageDeviceState);
			Assert.Equal(18, Game1.mainStorage.gameSaveData.fileVersion);
			Assert.False(File.Exists(Path.Combine(GameRunner.allPlayersFolder, "save.dat")));
		}
	}
}
