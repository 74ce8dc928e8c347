// Stand-in for the console's storage service (XNA 3.1 Microsoft.Xna.Framework.Storage), which
// MonoGame does not have. A container is a real folder: <base>/<title>/AllPlayers for the
// console-wide storage and <base>/<title>/Player1..Player4 for a player's own. <base> is the
// folder named by the SAVE_FOLDER environment setting, else the user's local application data
// folder + SavedGames.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
	public class StorageDevice
	{
		PlayerIndex? playerIndex;

		public StorageDevice(PlayerIndex? playerIndex)
		{
			this.playerIndex = playerIndex;
		}

		public static string baseFolder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("SAVE_FOLDER");
				return string.IsNullOrEmpty(folder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames") : folder;
			}
		}

		public StorageContainer OpenContainer(string titleName)
		{
			string owner = playerIndex.HasValue ? "Player" + ((int)playerIndex.Value + 1) : "AllPlayers";
			return new StorageContainer(Directory.CreateDirectory(Path.Combine(baseFolder, titleName, owner)).FullName);
		}
	}

	public class StorageContainer : IDisposable
	{
		public string Path { get; private set; }

		public StorageContainer(string path)
		{
			Path = path;
		}

		public void Dispose()
		{
		}
	}
}
