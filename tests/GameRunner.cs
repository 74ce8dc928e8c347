using System;
using System.Collections.Generic;
using System.IO;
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

		public GameRunner()
		{
			setenv("SDL_VIDEODRIVER", "offscreen", 1);
			setenv("ALSOFT_DRIVERS", "null", 1);
			Environment.SetEnvironmentVariable("SAVE_FOLDER", saveFolder);
			game = Program.game = new Game1();
			KeyboardGamePad.start(game);
			game.RunOneFrame();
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
		/// Holds a button for a few frames, then lets it go.
		/// </summary>
		public void press(KeyboardGamePad.Button button)
		{
			KeyboardGamePad.press(button, true);
			frames(3);
			KeyboardGamePad.press(button, false);
			frames(3);
		}

		/// <summary>
		/// Moves to an item of the current menu and presses A.
		/// </summary>
		public void choose(int item)
		{
			select(item);
			pressOnMenu(KeyboardGamePad.Button.A);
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
			Car car = Game1.cars[0];
			float steer = Car.angleDifference((float)trackAngleActual.GetValue(car) + (backwards ? MathHelper.Pi : 0), car.carModel.yaw) * 3 + (car.onRightSideOfTrack ? -1 : 1) * car.distanceFromCentre;
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, MathHelper.Clamp(steer, -1, 1) * (Race.mirrorMode ? -1 : 1));
			KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 1);
			frame();
		}

		/// <summary>
		/// Drives until the condition holds, then lets go of the controls.
		/// </summary>
		public void driveUntil(Func<bool> condition, int maxFrames, string what, bool backwards = false)
		{
			for (int i = 0; i < maxFrames && !condition(); i++)
				driveFrame(backwards);
			KeyboardGamePad.move(KeyboardGamePad.Axis.LeftX, 0);
			KeyboardGamePad.move(KeyboardGamePad.Axis.RightTrigger, 0);
			Assert.True(condition(), what);
		}

		/// <summary>
		/// Presses A through the race results until they close.
		/// </summary>
		public void leaveResults()
		{
			for (int i = 0; i < 10 && Game1.gameState == 4; i++)
			{
				press(KeyboardGamePad.Button.A);
				frames(20);
			}
			runUntil(() => Game1.gameState != 4, 200, "the results close");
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
