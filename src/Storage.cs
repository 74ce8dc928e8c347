/*
 * Loads and saves game data for one storage owner as an XNA game component. The instance with no
 * player index holds game-wide settings, statistics and per-track ghost cars, and each instance
 * with a player index holds that player's own statistics. Update runs a state machine that asks
 * the Guide for a storage device, loads gzip-compressed XML files from it, and reports selection,
 * load and save failures in Guide message boxes whose callbacks move the state on. The static
 * performSave runs a background thread that saves Game1.mainStorage and then Game1.playerStorage.
 * The static flags isSaving, disableSaving, saveError and gameShouldExit are shared by every
 * instance, and Draw shows a disk icon from the main instance while its state is not Idle or a
 * save runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix
{
	public class Storage: Microsoft.Xna.Framework.DrawableGameComponent
	{
		/// <summary>
		/// Both loadGameData and saveGameData pass this name to OpenContainer, so both address the
		/// same container on the chosen device.
		/// </summary>
		const string storageContainerName = "Avatar Grand Prix";
        /// <summary>
        /// Ghost slots use files named "gc" + slot + ".dat" in the same container, so slot 3 is
        /// gc3.dat.
        /// </summary>
        const string saveDataFilename = "save.dat";

        /// <summary>
        /// Set in the Load state from the selector result. Load and save open their container on
        /// it, so neither may run before a device has been chosen.
        /// </summary>
        StorageDevice storageDevice;

        /// <summary>
        /// Filled only on the instance with no playerIndex. Draw reads its cut-off margins through
        /// Game1.mainStorage.
        /// </summary>
        public GameSaveData gameSaveData;
        /// <summary>
        /// One entry per track slot, each stored in its own file. Only the main instance reads or
        /// writes them, and saveGameData writes only the entries whose changed flag is set.
        /// </summary>
        public GameSaveDataGhostCar[] gameSaveDataGhostCar = new GameSaveDataGhostCar[TrackConstants.totalTracks];
        /// <summary>
        /// Read and written only by instances constructed with a player index. Update replaces it
        /// with fresh defaults before each load.
        /// </summary>
        public PlayerSaveData playerSaveData = new PlayerSaveData(true);

		/// <summary>
		/// Starts at SelectStorageDevice, the enum's first member, so an instance constructed
		/// active begins device selection on its first Update. Both Update and the message-box
		/// callbacks write it.
		/// </summary>
		public StorageDeviceState storageDeviceState;
        /// <summary>
        /// Handle from BeginShowStorageDeviceSelector. The Load state polls it until IsCompleted
        /// and then passes it to EndShowStorageDeviceSelector.
        /// </summary>
        IAsyncResult storageSelectionResult;

        /// <summary>
        /// Null marks the main, game-wide instance. A value marks a per-player instance and is
        /// passed to the Guide so the selector and message boxes are shown for that player.
        /// </summary>
        PlayerIndex? playerIndex;

        /// <summary>
        /// While false, Update returns at once and the save thread skips this instance.
        /// </summary>
        public bool active;

        /// <summary>
        /// Shared by all instances: once a dialog choice sets it, Update stops on every instance
        /// and performSave starts no thread. Nothing in this class sets it back to false.
        /// </summary>
        static bool disableSaving = false;

        Game game;

        /// <summary>
        /// True from the moment performSave starts a thread until that thread ends. It blocks a
        /// second save, pauses Update on every instance and keeps the disk icon visible.
        /// </summary>
        static bool isSaving = false;

        /// <summary>
        /// Set by performSave(true). Update calls game.Exit when it sees the flag.
        /// </summary>
        public static bool gameShouldExit;

        /// <summary>
        /// Loaded by the first constructor and shared by every instance after that.
        /// </summary>
        static private Texture2D disk;

        /// <summary>
        /// Set by the save thread when any instance fails to save. While it stays true, the main
        /// instance's Update shows the save-failure dialog.
        /// </summary>
        static bool saveError = false;

        static Thread saveThread;

        /// <summary>
        /// Stores the owning game and player index only. The device is chosen later, by Update,
        /// once active is true and the state is SelectStorageDevice.
        /// </summary>
        public Storage(Game game, PlayerIndex? playerIndex, bool active)
            : base(game)
        {
            this.game = game;
            this.playerIndex = playerIndex;

            this.active = active;

            if (disk == null)
            {
                // Loaded through Program.game's content manager rather than the game argument, and
                // only while the shared field is still null.
                disk = Program.game.Content.Load<Texture2D>("images\\disk");
            }
        }

        /// <summary>
        /// Restarts the flow from device selection: the next Update opens the selector and resets
        /// the in-memory data to defaults before loading. The dialog callbacks call it when the
        /// result is choice 0 or no choice at all.
        /// </summary>
        public void resetStorage()
        {
            active = true;
            storageDeviceState = StorageDeviceState.SelectStorageDevice;
        }

        /// <summary>
        /// Reads this instance's data from the chosen device and returns false on any exception,
        /// after which Update moves to LoadError. The main instance reads save.dat into
        /// gameSaveData and then every ghost slot file that exists, while a player instance reads
        /// save.dat into playerSaveData. A missing file is not an error: the defaults set by Update
        /// before the load stay in place, so a first run returns true with fresh data.
        /// </summary>
        public bool loadGameData()
        {
            bool success = true;

			GZipStream gzipStream = null;
			StorageContainer container = null;

            try
            {
                // Open a storage container
                container = storageDevice.OpenContainer(storageContainerName);

                // Get the path of the save game to read
                string filePath = Path.Combine(container.Path, saveDataFilename);

                // Open the file
                if (File.Exists(filePath))
                {
                    // The stream decompresses while XmlSerializer reads from it.
                    gzipStream = new GZipStream(File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read), CompressionMode.Decompress);

                    if (!playerIndex.HasValue)
                    {
                        // The expected version is read from the in-memory instance before it is
                        // replaced, and Update has just reset that instance to the constructor's
                        // defaults. As a result, a file with any other version throws and the load
                        // fails: a file saved as version 17 against the default 18 ends in
                        // LoadError.
                        int expectedFileVersion = gameSaveData.fileVersion;

                        // Read the data
                        XmlSerializer serializer = new XmlSerializer(typeof(GameSaveData));
                        gameSaveData = (GameSaveData)serializer.Deserialize(gzipStream);

                        if (expectedFileVersion != gameSaveData.fileVersion)
                        {
                            throw new Exception("BS: file versions incompatible");
                        }

                        // Applied again now that the loaded data has replaced the defaults they
                        // were last applied to in Update.
                        Audio.setMediaPlayerVolume();
                        Audio.setSoundEffectVolume();

                        // Counts this load as one more run. A file saved with gameRuns 3 becomes 4
                        // in memory and is saved that way on the next save.
                        gameSaveData.gameRuns++;
                    }
                    else
                    {
                        // The same version check as the main branch, made against PlayerSaveData's
                        // default version.
                        int expectedFileVersion = playerSaveData.fileVersion;

                        // Read the data
                        XmlSerializer serializer = new XmlSerializer(typeof(PlayerSaveData));
                        playerSaveData = (PlayerSaveData)serializer.Deserialize(gzipStream);

                        if (expectedFileVersion != playerSaveData.fileVersion)
                        {
                            throw new Exception("BS: file versions incompatible");
                        }
                    }

                    gzipStream.Close();
                }

                // Ghost cars load even when save.dat is missing. A slot with no file keeps its
                // default entry.
                if (!playerIndex.HasValue)
                {
                    for (int slotNumber = 0; slotNumber < TrackConstants.totalTracks; slotNumber++)
                    {
                        // Slot 0 reads gc0.dat, slot 1 reads gc1.dat, and so on up to totalTracks
                        // - 1.
                        filePath = Path.Combine(container.Path, "gc" + slotNumber + ".dat");

                        if (File.Exists(filePath))
                        {
                            gzipStream = new GZipStream(File.Open(filePath, FileMode.OpenOrCreate, FileAccess.Read), CompressionMode.Decompress);

                            XmlSerializer serializer = new XmlSerializer(typeof(GameSaveDataGhostCar));
                            gameSaveDataGhostCar[slotNumber] = (GameSaveDataGhostCar)serializer.Deserialize(gzipStream);

                            gzipStream.Close();
                        }
                    }
                }
            }
            catch
            {
                // Any exception ends up here, including a version mismatch or a read error. Data
                // deserialized before the failure stays in the fields.
                success = false;
            }
			finally
			{
				// Runs on every path, so a stream left open by an exception is closed and the
				// container is released. Closing a GZipStream that the try block already closed
				// has no further effect.
				if(gzipStream != null) gzipStream.Close();
				if(container != null) container.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Starts a background save of every active, idle instance unless saving is disabled or a
        /// save is already running, and can also ask the game to exit. For example, calling
        /// performSave(true) while a save thread runs starts no new thread but still sets
        /// gameShouldExit.
        /// </summary>
        public static void performSave(bool andExitGame = false)
        {
            if (!disableSaving && !isSaving)
            {
                // Set on the calling thread before the new thread starts, so a second call in the
                // same frame already sees it and starts no second thread.
                isSaving = true;

                saveThread = new Thread(saveGameDataInThread);
                saveThread.Start();
            }

            // The exit request does not depend on whether a save started, so it is set even when
            // saving is disabled.
            if (andExitGame)
            {
                gameShouldExit = true;
            }
        }

        /// <summary>
        /// Thread body: saves the main instance first, then players 0 to 3, each only if it is
        /// active and in the Idle state. Once any save fails, the remaining players are skipped and
        /// the shared saveError stays true for the main instance's Update to report.
        /// </summary>
        static private void saveGameDataInThread()
        {
            // Cleared at the start of each attempt, so a retry from the dialog begins with no
            // error recorded.
            saveError = false;

            try
            {
                if (Game1.mainStorage.active && Game1.mainStorage.storageDeviceState == StorageDeviceState.Idle)
                {
                    if (!Game1.mainStorage.saveGameData())
                    {
                        saveError = true;
                    }
                }
                // Indexes four entries of Game1.playerStorage, so that array must hold at least
                // four instances.
                for (int player = 0; player < 4; player++)
                {
                    if (Game1.playerStorage[player].active && !saveError && Game1.playerStorage[player].storageDeviceState == StorageDeviceState.Idle)
                    {
                        if (!Game1.playerStorage[player].saveGameData())
                        {
                            saveError = true;
                        }
                    }
                }
            }
            finally
            {
                // Kept in finally so that an exception escaping the loop cannot leave isSaving
                // true, which would block every later save and pause Update on all instances.
                isSaving = false;
            }
        }

        /// <summary>
        /// Writes this instance's data to the chosen device and returns false on any exception; the
        /// save thread records that in saveError. The main instance writes gameSaveData to save.dat
        /// and then each changed ghost slot, while a player instance writes playerSaveData. It runs
        /// on the save thread, not on the game thread.
        /// </summary>
        bool saveGameData()
        {
            bool success = true;

			GZipStream gzipStream = null;
			StorageContainer container = null;
			
			try
            {
                // Open a storage container
                container = storageDevice.OpenContainer(storageContainerName);

                // Get the path of the save game to write
                string filePath = Path.Combine(container.Path, saveDataFilename);

                // Delete the file first so that it is written from scratch
                File.Delete(filePath);

                // Open the file, creating it if necessary
                gzipStream = new GZipStream(File.Open(filePath, FileMode.Create), CompressionMode.Compress);

                // The same playerIndex split as loadGameData, so each instance writes the type it
                // reads back.
                if (!playerIndex.HasValue)
                {
                    // Convert the object to XML data and put it in the stream
                    XmlSerializer serializer = new XmlSerializer(typeof(GameSaveData));
                    serializer.Serialize(gzipStream, gameSaveData);
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(PlayerSaveData));
                    serializer.Serialize(gzipStream, playerSaveData);
                }

                // Close the file
                gzipStream.Close();

                // Ghost slots are written only after save.dat succeeds. An exception while writing
                // save.dat skips all of them.
                if (!playerIndex.HasValue)
                {
                    for (int slotNumber = 0; slotNumber < TrackConstants.totalTracks; slotNumber++)
                    {
                        // Only changed slots are rewritten. Untouched ghost files stay as they are
                        // on the device. The file holds the flag cleared, and the slot's own
                        // flag is cleared only once the write succeeds, so a retry writes it again.
                        if (gameSaveDataGhostCar[slotNumber].changed)
                        {
                            // GameSaveDataGhostCar is a struct, so this is a copy. Its ghostCar
                            // array reference still points at the same arrays as the slot, and
                            // only the changed field is separate.
                            GameSaveDataGhostCar ghostCar = gameSaveDataGhostCar[slotNumber];
                            ghostCar.changed = false;

                            filePath = Path.Combine(container.Path, "gc" + slotNumber + ".dat");
                            // Deleting first and then creating leaves a file that holds only the
                            // new data.
                            File.Delete(filePath);
                            gzipStream = new GZipStream(File.Open(filePath, FileMode.Create), CompressionMode.Compress);

                            XmlSerializer serializer = new XmlSerializer(typeof(GameSaveDataGhostCar));
                            serializer.Serialize(gzipStream, ghostCar);

                            gzipStream.Close();
                            gameSaveDataGhostCar[slotNumber].changed = false;
                        }
                    }
                }
            }
            catch
            {
                // Files already written before the failure stay on the device. Slots whose write
                // did not finish keep changed set to true.
                success = false;
            }
			finally
			{
				// Closes whichever stream was open when an exception hit, and always releases the
				// container.
				if(gzipStream != null) gzipStream.Close();
				if(container != null) container.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Runs once per frame: it exits the game on request and then advances this instance's
        /// device state machine by one step. A Guide call that throws makes the frame return with
        /// the state unchanged, so the same step is tried again on the next Update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Checked ahead of the early returns, so the exit happens even while the Guide is
            // visible, a save runs or saving is disabled.
            if (gameShouldExit)
            {
                game.Exit();
            }

            // While any of these holds, nothing below runs: there is no state change and no time
            // counting, and base.Update is skipped.
            if (Guide.IsVisible || !active || isSaving || disableSaving)
            {
                return;
            }

            if (!playerIndex.HasValue)
            {
                // Adds elapsed game time in ticks of 100 nanoseconds, so at 60 frames per second
                // each frame adds about 166,667. Time is counted in every state, not only Idle,
                // once the main instance is active.
                gameSaveData.timeRunning += gameTime.ElapsedGameTime.Ticks;
            }

            switch (storageDeviceState)
            {
                case StorageDeviceState.SelectStorageDevice:
                {
                    try
                    {
                        if (!playerIndex.HasValue)
                        {
                            storageSelectionResult = Guide.BeginShowStorageDeviceSelector(null, null);
                        }
                        else
                        {
                            // The overload that takes a player index shows the selector for that
                            // player.
                            storageSelectionResult = Guide.BeginShowStorageDeviceSelector(playerIndex.Value, null, null);
                        }
                    }
                    catch
                    {
                        return;
                    }

                    // The data is reset right after the selector opens and before the load.
                    // Whatever loadGameData does not replace keeps these defaults, and a reselect
                    // discards anything held from the previous device.
                    if (!playerIndex.HasValue)
                    {
                        gameSaveData = new GameSaveData(true);
                        for (int slotNumber = 0; slotNumber < TrackConstants.totalTracks; slotNumber++)
                        {
                            gameSaveDataGhostCar[slotNumber] = new GameSaveDataGhostCar(true);
                        }
                        Audio.setMediaPlayerVolume();
                        Audio.setSoundEffectVolume();
                    }
                    else
                    {
                        playerSaveData = new PlayerSaveData(true);
                    }

                    // Later Updates poll the selector in the Load state.
                    storageDeviceState = StorageDeviceState.Load;
                    break;
                }

                case StorageDeviceState.Load:
                {
                    // Polled every frame, and nothing happens until the player finishes with the
                    // selector.
                    if (storageSelectionResult.IsCompleted)
                    {
                        try
                        {
                            storageDevice = Guide.EndShowStorageDeviceSelector(storageSelectionResult);
                        }
                        catch
                        {
                            return;
                        }

                        // With no device returned, the flow goes to the selection-error dialog
                        // instead of loading.
                        if (storageDevice == null)
                        {
                            storageDeviceState = StorageDeviceState.SelectStorageDeviceError;
                            return;
                        }

                        // Reaching Idle is what lets the save thread write this instance.
                        if (loadGameData())
                        {
                            storageDeviceState = StorageDeviceState.Idle;
                        }
                        else
                        {
                            storageDeviceState = StorageDeviceState.LoadError;
                        }
                    }
                    break;
                }

                case StorageDeviceState.SelectStorageDeviceError:
                {
                    // The choices map by index in storageDeviceErrorResponse: 0 reselects a device
                    // and 1 disables saving. The state stays here until that callback changes it.
                    string title = "Failed to Select a Storage Device";
                    string message = "There was a problem selecting the storage device to save the game data.";
                    string[] choices = { "Reselect Storage Device", "Disable Saving" };
                    try
                    {
                        if (!playerIndex.HasValue)
                        {
                            Guide.BeginShowMessageBox(title, message, choices, 0, MessageBoxIcon.Error, storageDeviceErrorResponse, null);
                        }
                        else
                        {
                            Guide.BeginShowMessageBox(playerIndex.Value, title, message, choices, 0, MessageBoxIcon.Error, storageDeviceErrorResponse, null);
                        }
                    }
                    catch
                    {
                        return;
                    }
                    break;
                }

                case StorageDeviceState.LoadError:
                {
                    string title = "Failed to Load Game Data";
                    string message = "There was a problem loading the game data. This could occur if you removed the storage device after selecting it, or the data has somehow become corrupted.";
                    // The choices map by index in loadErrorResponse: 0 reselects a device, 1
                    // disables saving and 2 resets the data.
                    string[] choices = { "Reselect Storage Device", "Disable Saving", "Reset Game Save Data" };
                    try
                    {
                        if (!playerIndex.HasValue)
                        {
                            Guide.BeginShowMessageBox(title, message, choices, 0, MessageBoxIcon.Error, loadErrorResponse, null);
                        }
                        else
                        {
                            Guide.BeginShowMessageBox(playerIndex.Value, title, message, choices, 0, MessageBoxIcon.Error, loadErrorResponse, null);
                        }
                    }
                    catch
                    {
                        return;
                    }
                    break;
                }

                // Reached in Idle. Only the main instance shows the save dialog, because saveError
                // is shared and also covers failures of player instances.
                default:
                {
                    if (!playerIndex.HasValue && saveError)
                    {
                        string title = "Failed to Save Game Data";
                        string message = "There was a problem saving the game data. This could occur if you removed a storage device.";
                        string[] choices = { "Retry Save", "Disable Saving" };
                        try
                        {
                            Guide.BeginShowMessageBox(title, message, choices, 0, MessageBoxIcon.Error, saveErrorResponse, null);
                        }
                        catch
                        {
                            return;
                        }
                    }

                    break;
                }
            }

            // Reached only when no early return was taken.
            base.Update(gameTime);
        }

        /// <summary>
        /// Choice 1 marks this instance Idle and turns off saving for every instance. Choice 0, or
        /// a dialog closed without a choice, restarts device selection through resetStorage.
        /// </summary>
        void storageDeviceErrorResponse(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);

            if (choice == 1)
            {
                storageDeviceState = StorageDeviceState.Idle;
                disableSaving = true;
            }
            else
            {
                resetStorage();
            }
        }

        /// <summary>
        /// Works like storageDeviceErrorResponse, with one more option. Choice 2 replaces this
        /// instance's data with defaults, marks it Idle and starts a save, so the unreadable files
        /// on the device are overwritten. For the main instance that covers save.dat and every
        /// ghost slot.
        /// </summary>
        void loadErrorResponse(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);

            if (choice == 1)
            {
                storageDeviceState = StorageDeviceState.Idle;
                disableSaving = true;
            }
            else if (choice == 2)
            {
                // Idle is set before performSave because the save thread writes only instances in
                // the Idle state.
                storageDeviceState = StorageDeviceState.Idle;
                if (!playerIndex.HasValue)
                {
                    gameSaveData = new GameSaveData(true);
                    // Every ghost slot is written afresh too, so an unreadable ghost file does not
                    // fail the next load again.
                    for (int slotNumber = 0; slotNumber < TrackConstants.totalTracks; slotNumber++)
                    {
                        gameSaveDataGhostCar[slotNumber] = new GameSaveDataGhostCar(true);
                        gameSaveDataGhostCar[slotNumber].changed = true;
                    }
                }
                else
                {
                    playerSaveData = new PlayerSaveData(true);
                }
                performSave(false);
            }
            else
            {
                resetStorage();
            }
        }

        /// <summary>
        /// Choice 1 disables saving on every instance. Choice 0, or no choice, starts another save
        /// attempt, and that thread clears saveError first.
        /// </summary>
        void saveErrorResponse(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);

            if (choice == 1)
            {
                storageDeviceState = StorageDeviceState.Idle;
                disableSaving = true;
            }
            else
            {
                performSave(false);
            }
        }

        /// <summary>
        /// Only the main instance draws, so the icon appears once however many player instances
        /// exist. It shows during device selection, loading, error dialogs and any background save.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
			if(!playerIndex.HasValue)	// yes its a bit unwieldy
            {
                if (storageDeviceState != StorageDeviceState.Idle || isSaving)
                {
                    Game1.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                    // Placed 64 pixels in from the bottom-right corner, plus the main data's
                    // cut-off margins. On a 1280 by 720 screen with the default cut-offs of 64 and
                    // 36, it lands at (1152, 620).
                    Game1.spriteBatch.Draw(disk, new Vector2(Game1.SW - 64 - Game1.mainStorage.gameSaveData.horizontalCutOff, Game1.SH - 64 - Game1.mainStorage.gameSaveData.verticalCutOff), Color.White);

                    Game1.spriteBatch.End();
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Game-wide save record, written as XML to save.dat by the main instance. Create it
        /// through the constructor rather than default(GameSaveData), because only the constructor
        /// sets the version and fills the arrays.
        /// </summary>
        [Serializable] public struct GameSaveData
        {
            public int fileVersion;

            public long gameRuns;
            public long timeRunning;
            public long timePlayed;

            public bool firstRun;

            public bool askedAboutInitialTestDrive;

            public int soundEffectVolume;
            public int musicVolume;

            public bool inGameMusic;

            public int horizontalCutOff;
            public int verticalCutOff;

            public bool verticalSplitScreen;

            public int quickRaceCPUCars;
            public int quickRacePowerUps;
            public int quickRaceStartingGrid;
            public int quickRaceNumberOfLaps;
            public int quickRaceCC;

            public bool track6Unlocked, track7Unlocked;
            public int mirrorAndReverseUnlocked;

            public int[][][] singlePlayerRacesStarted;
            public int[][][] multiplayerRacesStarted;
            public int[][][] lapsCompletedHumanPlayers;
            public int[][][] qualifyingLaps;
            public long[][][] totalTrackTime;
            public long[][][] trackRecords;
            public DateTime[][][] trackRecordDTs;
            public string[][][] trackRecordHolders;

            public int powerUpsCollectedHuman;
            public int powerUpsCollectedCPU;
            public int powerUpsUsedHuman;
            public int powerUpsUsedCPU;
            public int powerUpsCarsTakenOutHuman;
            public int powerUpsCarsTakenOutCPU;

            public int[][] GPTournamentsStarted;
            public int[][] GPTournamentsWonByPlayer;
            public int[][] GPRacesStarted;
            public int[][] GPRacesWonByPlayer;
            public int[][] GPBestPosition;
            public int[][] GPBestPositionPoints;
            public string[][] GPBestPositionWho;
            public DateTime[][] GPBestPositionWhen;

            public int[][] TTTournamentsStarted;
            public int[][] TTTournamentsWonByPlayer;
            public int[][] TTRacesStarted;
            public int[][] TTRacesBeatenTime;
            public long[][] TTBestTotalTime;
            public string[][] TTBestTotalTimeWho;
            public DateTime[][] TTBestTotalTimeWhen;

            public int extraInt1;
            public int extraInt2;
            public int extraInt3;
            public string extraString1;
            public string extraString2;
            public string extraString3;

            public GameSaveData(bool newInstance)
            {
                // loadGameData compares this with the version read from the file. Changing it
                // makes every save.dat written with the old value fail to load and bring up the
                // load-error dialog.
                fileVersion = 18;

                // Starts at 1 for the current run, and loadGameData adds one for each load of an
                // existing file.
                gameRuns = 1;
                timeRunning = 0;
                timePlayed = 0;

                firstRun = true;

                askedAboutInitialTestDrive = false;

                musicVolume = 50;
                soundEffectVolume = 50;

                inGameMusic = true;

                // Margins that Draw subtracts from the screen size when placing the disk icon.
                horizontalCutOff = 64;
                verticalCutOff = 36;

                verticalSplitScreen = false;

                quickRaceCPUCars = 3;
                quickRacePowerUps = 1;
                quickRaceStartingGrid = 1;
                quickRaceNumberOfLaps = 3;
                quickRaceCC = 1;

                track6Unlocked = false;
                track7Unlocked = false;

                mirrorAndReverseUnlocked = 0;

                // Track statistics are jagged arrays indexed [CC][mirrorAndReverse][track] and
                // sized 3 by 4 by TrackConstants.totalTracks. If totalTracks were 8, each would
                // hold 96 values.
                singlePlayerRacesStarted = new int[3][][];
                multiplayerRacesStarted = new int[3][][];
                lapsCompletedHumanPlayers = new int[3][][];
                qualifyingLaps = new int[3][][];
                totalTrackTime = new long[3][][];
                trackRecords = new long[3][][];
                trackRecordDTs = new DateTime[3][][];
                trackRecordHolders = new string[3][][];

                for (int CC = 0; CC < 3; CC++)
                {
                    singlePlayerRacesStarted[CC] = new int[4][];
                    multiplayerRacesStarted[CC] = new int[4][];
                    lapsCompletedHumanPlayers[CC] = new int[4][];
                    qualifyingLaps[CC] = new int[4][];
                    totalTrackTime[CC] = new long[4][];
                    trackRecords[CC] = new long[4][];
                    trackRecordDTs[CC] = new DateTime[4][];
                    trackRecordHolders[CC] = new string[4][];

                    for (int mirrorAndReverse = 0; mirrorAndReverse < 4; mirrorAndReverse++)
                    {
                        singlePlayerRacesStarted[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        multiplayerRacesStarted[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        lapsCompletedHumanPlayers[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        qualifyingLaps[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        totalTrackTime[CC][mirrorAndReverse] = new long[TrackConstants.totalTracks];
                        trackRecords[CC][mirrorAndReverse] = new long[TrackConstants.totalTracks];
                        trackRecordDTs[CC][mirrorAndReverse] = new DateTime[TrackConstants.totalTracks];
                        trackRecordHolders[CC][mirrorAndReverse] = new string[TrackConstants.totalTracks];

                        for (int track = 0; track < TrackConstants.totalTracks; track++)
                        {
                            singlePlayerRacesStarted[CC][mirrorAndReverse][track] = 0;
                            multiplayerRacesStarted[CC][mirrorAndReverse][track] = 0;
                            lapsCompletedHumanPlayers[CC][mirrorAndReverse][track] = 0;
                            qualifyingLaps[CC][mirrorAndReverse][track] = 0;
                            totalTrackTime[CC][mirrorAndReverse][track] = 0;
                            trackRecords[CC][mirrorAndReverse][track] = 3000000001L;
                            // Set to the construction time because DateTime is a value type and
                            // cannot be left null.
                            trackRecordDTs[CC][mirrorAndReverse][track] = DateTime.Now;
                            trackRecordHolders[CC][mirrorAndReverse][track] = "";
                        }
                    }
                }

                powerUpsCollectedHuman = 0;
                powerUpsCollectedCPU = 0;
                powerUpsUsedHuman = 0;
                powerUpsUsedCPU = 0;
                powerUpsCarsTakenOutHuman = 0;
                powerUpsCarsTakenOutCPU = 0;

                // Tournament statistics drop the track level and are indexed
                // [CC][mirrorAndReverse], 3 by 4.
                GPTournamentsStarted = new int[3][];
                GPTournamentsWonByPlayer = new int[3][];
                GPRacesStarted = new int[3][];
                GPRacesWonByPlayer = new int[3][];
                GPBestPosition = new int[3][];
                GPBestPositionPoints = new int[3][];
                GPBestPositionWho = new string[3][];
                GPBestPositionWhen = new DateTime[3][];

                TTTournamentsStarted = new int[3][];
                TTTournamentsWonByPlayer = new int[3][];
                TTRacesStarted = new int[3][];
                TTRacesBeatenTime = new int[3][];
                TTBestTotalTime = new long[3][];
                TTBestTotalTimeWho = new string[3][];
                TTBestTotalTimeWhen = new DateTime[3][];
                
                for (int CC = 0; CC < 3; CC++)
                {
                    GPTournamentsStarted[CC] = new int[4];
                    GPTournamentsWonByPlayer[CC] = new int[4];
                    GPRacesStarted[CC] = new int[4];
                    GPRacesWonByPlayer[CC] = new int[4];
                    GPBestPosition[CC] = new int[4];
                    GPBestPositionPoints[CC] = new int[4];
                    GPBestPositionWho[CC] = new string[4];
                    GPBestPositionWhen[CC] = new DateTime[4];

                    TTTournamentsStarted[CC] = new int[4];
                    TTTournamentsWonByPlayer[CC] = new int[4];
                    TTRacesStarted[CC] = new int[4];
                    TTRacesBeatenTime[CC] = new int[4];
                    TTBestTotalTime[CC] = new long[4];
                    TTBestTotalTimeWho[CC] = new string[4];
                    TTBestTotalTimeWhen[CC] = new DateTime[4];

                    for (int mirrorAndReverse = 0; mirrorAndReverse < 4; mirrorAndReverse++)
                    {
                        GPTournamentsStarted[CC][mirrorAndReverse] = 0;
                        GPTournamentsWonByPlayer[CC][mirrorAndReverse] = 0;
                        GPRacesStarted[CC][mirrorAndReverse] = 0;
                        GPRacesWonByPlayer[CC][mirrorAndReverse] = 0;
                        GPBestPosition[CC][mirrorAndReverse] = 9;
                        GPBestPositionPoints[CC][mirrorAndReverse] = 0;
                        GPBestPositionWho[CC][mirrorAndReverse] = "";
                        GPBestPositionWhen[CC][mirrorAndReverse] = DateTime.Now;

                        TTTournamentsStarted[CC][mirrorAndReverse] = 0;
                        TTTournamentsWonByPlayer[CC][mirrorAndReverse] = 0;
                        TTRacesStarted[CC][mirrorAndReverse] = 0;
                        TTRacesBeatenTime[CC][mirrorAndReverse] = 0;
                        // Best total times start at long.MaxValue, the largest value a long holds,
                        // rather than at zero.
                        TTBestTotalTime[CC][mirrorAndReverse] = long.MaxValue;
                        TTBestTotalTimeWho[CC][mirrorAndReverse] = "";
                        TTBestTotalTimeWhen[CC][mirrorAndReverse] = DateTime.Now;
                    }
                }

                extraInt1 = 0;
                extraInt2 = 0;
                extraInt3 = 0;
                extraString1 = "";
                extraString2 = "";
                extraString3 = "";
            }
        }

        /// <summary>
        /// One track slot's ghost data, stored in its own gc file. saveGameData writes a slot only
        /// when its changed flag is set.
        /// </summary>
        [Serializable] public struct GameSaveDataGhostCar
        {
            /// <summary>
            /// loadErrorResponse's reset sets it to true, and saveGameData clears it after the
            /// slot's file is written.
            /// </summary>
            public bool changed;

            public long[][][] ghostCar;

            public GameSaveDataGhostCar(bool newInstance)
            {
                changed = false;

                // Only the first two levels are built, 3 by 4, and the third level stays null
                // after construction.
                ghostCar = new long[3][][];

                for (int CC = 0; CC < 3; CC++)
                {
                    ghostCar[CC] = new long[4][];
                }
            }
        }

        /// <summary>
        /// Per-player save record, written to save.dat by instances with a player index. It keeps
        /// statistics in the same index layout as GameSaveData, plus driving counters, but has no
        /// holder names and no game-wide settings.
        /// </summary>
        [Serializable] public struct PlayerSaveData
        {
            public int fileVersion;

            public int cameraAngle;

            public int[][][] singlePlayerRacesStarted;
            public int[][][] multiplayerRacesStarted;
            public int[][][] completedLaps;
            public int[][][] qualifyingLaps;
            public int[][][] multiplayerRaceWins;
            public int[][][] turboStarts;
            public long[][][] totalRacingTime;
            public long[][][] trackRecords;
            public DateTime[][][] trackRecordDTs;

            public int powerUpsCollected;
            public int powerUpsUsed;
            public int powerUpsOtherCarsTakenOut;
            public int powerUpsSelfTakenOut;
            public int powerUpsOtherCarsTakenYouOut;

            public int[][] GPTournamentsStarted;
            public int[][] GPTournamentsWon;
            public int[][] GPRacesStarted;
            public int[][] GPRacesWon;
            public int[][] GPBestPosition;
            public int[][] GPBestPositionPoints;
            public DateTime[][] GPBestPositionWhen;

            public int[][] TTTournamentsStarted;
            public int[][] TTTournamentsWon;
            public int[][] TTRacesStarted;
            public int[][] TTRacesBeatenTime;
            public long[][] TTBestTotalTime;
            public DateTime[][] TTBestTotalTimeWhen;

            public int totalFrames;
            public int accelerateFrames;
            public int brakeFrames;
            public int driftFrames;
            public int drifts;
            public int driftBoosts;
            public int timesOvertaken;
            public int overtakes;

            public PlayerSaveData(bool newInstance)
            {
                // loadGameData checks it the same way as GameSaveData's version, and the two
                // versions are independent of each other.
                fileVersion = 15;

                cameraAngle = 1;

                // The same [CC][mirrorAndReverse][track] layout as GameSaveData, sized 3 by 4 by
                // TrackConstants.totalTracks.
                singlePlayerRacesStarted = new int[3][][];
                multiplayerRacesStarted = new int[3][][];
                completedLaps = new int[3][][];
                qualifyingLaps = new int[3][][];
                multiplayerRaceWins = new int[3][][];
                turboStarts = new int[3][][];
                totalRacingTime = new long[3][][];
                trackRecords = new long[3][][];
                trackRecordDTs = new DateTime[3][][];
                for (int CC = 0; CC < 3; CC++)
                {
                    singlePlayerRacesStarted[CC] = new int[4][];
                    multiplayerRacesStarted[CC] = new int[4][];
                    completedLaps[CC] = new int[4][];
                    qualifyingLaps[CC] = new int[4][];
                    multiplayerRaceWins[CC] = new int[4][];
                    turboStarts[CC] = new int[4][];
                    totalRacingTime[CC] = new long[4][];
                    trackRecords[CC] = new long[4][];
                    trackRecordDTs[CC] = new DateTime[4][];
                    for (int mirrorAndReverse = 0; mirrorAndReverse < 4; mirrorAndReverse++)
                    {
                        singlePlayerRacesStarted[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        multiplayerRacesStarted[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        completedLaps[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        qualifyingLaps[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        multiplayerRaceWins[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        turboStarts[CC][mirrorAndReverse] = new int[TrackConstants.totalTracks];
                        totalRacingTime[CC][mirrorAndReverse] = new long[TrackConstants.totalTracks];
                        trackRecords[CC][mirrorAndReverse] = new long[TrackConstants.totalTracks];
                        trackRecordDTs[CC][mirrorAndReverse] = new DateTime[TrackConstants.totalTracks];
                        for (int track = 0; track < TrackConstants.totalTracks; track++)
                        {
                            singlePlayerRacesStarted[CC][mirrorAndReverse][track] = 0;
                            multiplayerRacesStarted[CC][mirrorAndReverse][track] = 0;
                            completedLaps[CC][mirrorAndReverse][track] = 0;
                            qualifyingLaps[CC][mirrorAndReverse][track] = 0;
                            multiplayerRaceWins[CC][mirrorAndReverse][track] = 0;
                            turboStarts[CC][mirrorAndReverse][track] = 0;
                            totalRacingTime[CC][mirrorAndReverse][track] = 0;
                            trackRecords[CC][mirrorAndReverse][track] = 3000000001L;
                            trackRecordDTs[CC][mirrorAndReverse][track] = DateTime.Now;
                        }
                    }
                }

                powerUpsCollected = 0;
                powerUpsUsed = 0;
                powerUpsOtherCarsTakenOut = 0;
                powerUpsSelfTakenOut = 0;
                powerUpsOtherCarsTakenYouOut = 0;

                GPTournamentsStarted = new int[3][];
                GPTournamentsWon = new int[3][];
                GPRacesStarted = new int[3][];
                GPRacesWon = new int[3][];
                GPBestPosition = new int[3][];
                GPBestPositionPoints = new int[3][];
                GPBestPositionWhen = new DateTime[3][];

                TTTournamentsStarted = new int[3][];
                TTTournamentsWon = new int[3][];
                TTRacesStarted = new int[3][];
                TTRacesBeatenTime = new int[3][];
                TTBestTotalTime = new long[3][];
                TTBestTotalTimeWhen = new DateTime[3][];

                // Tournament statistics are indexed [CC][mirrorAndReverse], 3 by 4, as in
                // GameSaveData.
                for (int CC = 0; CC < 3; CC++)
                {
                    GPTournamentsStarted[CC] = new int[4];
                    GPTournamentsWon[CC] = new int[4];
                    GPRacesStarted[CC] = new int[4];
                    GPRacesWon[CC] = new int[4];
                    GPBestPosition[CC] = new int[4];
                    GPBestPositionPoints[CC] = new int[4];
                    GPBestPositionWhen[CC] = new DateTime[4];

                    TTTournamentsStarted[CC] = new int[4];
                    TTTournamentsWon[CC] = new int[4];
                    TTRacesStarted[CC] = new int[4];
                    TTRacesBeatenTime[CC] = new int[4];
                    TTBestTotalTime[CC] = new long[4];
                    TTBestTotalTimeWhen[CC] = new DateTime[4];

                    for (int mirrorAndReverse = 0; mirrorAndReverse < 4; mirrorAndReverse++)
                    {
                        GPTournamentsStarted[CC][mirrorAndReverse] = 0;
                        GPTournamentsWon[CC][mirrorAndReverse] = 0;
                        GPRacesStarted[CC][mirrorAndReverse] = 0;
                        GPRacesWon[CC][mirrorAndReverse] = 0;
                        GPBestPosition[CC][mirrorAndReverse] = 9;
                        GPBestPositionPoints[CC][mirrorAndReverse] = 0;
                        GPBestPositionWhen[CC][mirrorAndReverse] = DateTime.Now;

                        TTTournamentsStarted[CC][mirrorAndReverse] = 0;
                        TTTournamentsWon[CC][mirrorAndReverse] = 0;
                        TTRacesStarted[CC][mirrorAndReverse] = 0;
                        TTRacesBeatenTime[CC][mirrorAndReverse] = 0;
                        TTBestTotalTime[CC][mirrorAndReverse] = long.MaxValue;
                        TTBestTotalTimeWhen[CC][mirrorAndReverse] = DateTime.Now;
                    }
                }

                totalFrames = 0;
                accelerateFrames = 0;
                brakeFrames = 0;
                driftFrames = 0;
                drifts = 0;
                driftBoosts = 0;
                timesOvertaken = 0;
                overtakes = 0;
            }
        }

		/// <summary>
		/// States of each instance's device flow, advanced by Update and the dialog callbacks. Only
		/// Idle lets the save thread write an instance, and Draw shows the icon in every other
		/// state.
		/// </summary>
		public enum StorageDeviceState
		{
			SelectStorageDevice,
			SelectStorageDeviceError,
			Load,
			LoadError,
			Idle,
        }
    }
}
