using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AvatarGrandPrix;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests
{
	[CollectionDefinition("game")]
	public class GameCollection : ICollectionFixture<GameRunner>
	{
	}

	/// <summary>
	/// The job tests play on from where the one before left the shared game, in the order they
	/// are written.
	/// </summary>
	public class InWrittenOrder : ITestCaseOrderer
	{
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
		{
			return testCases.OrderBy(testCase => testCase.TestMethod.Method.ToRuntimeMethod().MetadataToken);
		}
	}

	/// <summary>
	/// The one running game the job tests share, started headless as Program starts it, with a
	/// save folder of its own; frames are advanced one at a time.
	/// </summary>
	public class GameRunner : IDisposable
	{
		[DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

		public static readonly string saveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		public static string allPlayersFolder { get { return Path.Combine(saveFolder, "Avatar Grand Prix", "AllPlayers"); } }
		public Game1 game;
		StreamWriter console;

		public GameRunner()
		{
			setenv("SDL_VIDEODRIVER", "offscreen", 1);
			setenv("ALSOFT_DRIVERS", "null", 1);
			Environment.SetEnvironmentVariable("SAVE_FOLDER", saveFolder);
			// Controller two has a profile signed in; controller one has none.
			Environment.SetEnvironmentVariable("SIGNED_IN_GAMERTAGS", ",Tester");
			// The Guide reads the lines typed on the console; the tests type them into a pipe.
			AnonymousPipeServerStream pipe = new AnonymousPipeServerStream(PipeDirection.Out);
			Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, pipe.ClientSafePipeHandle)));
			console = new StreamWriter(pipe) { AutoFlush = true };
			game = Program.game = new Game1();
			// One update a frame, however long a frame takes to draw here.
			game.MaxElapsedTime = game.TargetElapsedTime;
			KeyboardGamePad.start(game);
			KeyboardGamePad.plugIn();
			game.RunOneFrame();
		}

		/// <summary>
		/// Types a line on the console the game was started from.
		/// </summary>
		public void type(string line)
		{
			console.WriteLine(line);
		}

		public void frame()
		{
			game.RunOneFrame();
		}

		public void frames(int count)
		{
			for (int i = 0; i < count; i++)
				frame();
		}

		/// <summary>
		/// Runs frames until the condition holds; fails after maxFrames.
		/// </summary>
		public void runUntil(Func<bool> condition, int maxFrames, string what)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
				frame();
			Assert.True(condition(), what);
		}

		/// <summary>
		/// Loads a storage's data again, as the next start would, and waits until it is loaded.
		/// </summary>
		public void reload(Storage storage, string what)
		{
			storage.resetStorage();
			runUntil(() => storage.storageDeviceState == Storage.StorageDeviceState.Idle, 100, what);
		}

		/// <summary>
		/// Holds a button for a few frames, then lets it go.
		/// </summary>
		public void press(KeyboardGamePad.Button button, int pad = 0)
		{
			KeyboardGamePad.press(button, true, pad);
			frames(3);
			KeyboardGamePad.press(button, false, pad);
			frames(3);
		}

		/// <summary>
		/// Moves to an item of the current menu and presses A; given a menu, waits until it shows.
		/// </summary>
		public void choose(int item, int menu = -1, string what = null)
		{
			select(item);
			pressOnMenu(KeyboardGamePad.Button.A);
			if (menu != -1)
				runUntil(() => GameRunner.menu == menu, 300, what);
		}

		public void select(int item)
		{
			for (int i = 0; i < 20 && staticValue<int>("menuItemSelected") != item; i++)
				pressOnMenu(KeyboardGamePad.Button.DPadDown);
			Assert.Equal(item, staticValue<int>("menuItemSelected"));
		}

		/// <summary>
		/// Answers the open message box once it takes input: A for its first option, B for its
		/// second.
		/// </summary>
		public void answer(string title, KeyboardGamePad.Button button)
		{
			runUntil(() => Game1.message.getTitle() == title && Game1.message.counter > 1, 200, title);
			press(button);
		}

		/// <summary>
		/// Presses a button once the title screen's menu takes input.
		/// </summary>
		public void pressOnMenu(KeyboardGamePad.Button button)
		{
			runUntil(() => Game1.animationLoopCounter >= 110 && Game1.message.counter == 0, 300, "the menu takes input");
			press(button);
		}

		static readonly FieldInfo trackAngleActual = typeof(Car).GetField("trackAngleActual", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Drives the first human car for a frame: accelerator held, steering towards the track's
		/// heading and back towards its middle.
		/// </summary>
		public void driveFrame(bool backwards = false)
		{
			for (int c = 0; c < Camera.activeCameras; c++)
			{
				Car car = Game1.cars[c];
				float steer = Car.angleDifference((float)trackAngleActual.GetValue(car) + (backwards ? MathHelper.Pi : 0), car.carModel.yaw) * 3 + (car.onRightSideOfTrack ? -1 : 1) * car.distanceFromCentre;
				int pad = Input.playerControllers[Math.Max(car.playerIndex, 0)];
				KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, MathHelper.Clamp(steer, -1, 1) * (Race.mirrorMode ? -1 : 1), pad);
				KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 1, pad);
			}
			frame();
		}

		/// <summary>
		/// Drives until the condition holds, then lets go of the controls.
		/// </summary>
		public void driveUntil(Func<bool> condition, int maxFrames, string what, bool backwards = false)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
				driveFrame(backwards);
			for (int pad = 0; pad < 2; pad++)
			{
				KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, 0, pad);
				KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 0, pad);
			}
			Assert.True(condition(), what);
		}

		/// <summary>
		/// Presses A through the race results until they close.
		/// </summary>
		public void leaveResults()
		{
			for (int i = 0; i < 10 && Game1.gameState == GameState.RaceResults; i++)
			{
				press(KeyboardGamePad.Button.A);
				frames(20);
			}
			runUntil(() => Game1.gameState != GameState.RaceResults, 200, "the results close");
		}

		/// <summary>
		/// From the quick race settings on through the first track and the normal orientation.
		/// </summary>
		public void settingsToPlayerSelection()
		{
			choose(0, 1, "the track choice");
			choose(0, 2, "the orientation choice");
			choose(0);
			runUntil(() => Game1.gameState == 2 && Game1.animationLoopCounter >= 124, 600, "the player selection");
		}

		/// <summary>
		/// From the player selection screen, player one gets ready and the race starts.
		/// </summary>
		public void readyToRace()
		{
			runUntil(() => Game1.gameState == 2 && Game1.animationLoopCounter >= 124, 600, "the player selection");
			press(KeyboardGamePad.Button.A);
			press(KeyboardGamePad.Button.A);
			runUntil(() => Game1.gameState == GameState.Race, 600, "the race starts");
		}

		/// <summary>
		/// Drives the race to its end, waiting first for the given number of frames on the grid.
		/// </summary>
		public void driveRace(int framesWaited = 0)
		{
			// Revving from the last light gives a turbo start.
			runUntil(() => Game1.animationLoopCounter >= 250, 400, "the last light");
			frames(framesWaited);
			driveUntil(() => Race.raceFinished, 4000, "the race is driven");
			press(KeyboardGamePad.Button.Start);
		}

		public static int menu { get { return staticValue<int>("titleScreenMenu"); } }

		public static T staticValue<T>(string name)
		{
			return (T)typeof(Game1).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
		}

		public void Dispose()
		{
			Directory.Delete(saveFolder, true);
		}
	}
}
