// Stand-in for a gamepad, a device these machines do not have: a virtual game controller
// attached through SDL2, the same library MonoGame has loaded, and driven from the keyboard.
// MonoGame sees it as a pad plugged in (PlayerIndex.One when no real pad came first), so the
// game's own input code reads it with GamePad.GetState. Tests plug in more of them and press
// their buttons directly.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarGrandPrix
{
	public static class KeyboardGamePad
	{
		// SDL's order for a virtual game controller's buttons and axes.
		public enum Button { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight }
		public enum Axis { LeftX, LeftY, RightX, RightY, LeftTrigger, RightTrigger }

		static readonly Keys[] buttonKeys = { Keys.Z, Keys.X, Keys.A, Keys.S, Keys.Back, Keys.None, Keys.Enter, Keys.None, Keys.None, Keys.Q, Keys.W, Keys.Up, Keys.Down, Keys.Left, Keys.Right };

		static List<IntPtr> pads = new List<IntPtr>();

		[DllImport("SDL2")] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
		[DllImport("SDL2")] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
		[DllImport("SDL2")] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
		[DllImport("SDL2")] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
		[DllImport("SDL2")] static extern void SDL_JoystickUpdate();

		/// <summary>
		/// Attaches the controller (SDL must be started, as the Game constructor does) and syncs
		/// it with the keyboard on the window's key events.
		/// </summary>
		public static void start(Game game)
		{
			IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
			NativeLibrary.SetDllImportResolver(typeof(KeyboardGamePad).Assembly, (name, assembly, path) => name == "SDL2" ? sdl : IntPtr.Zero);
			plugIn();
			game.Window.KeyDown += (sender, e) => sync();
			game.Window.KeyUp += (sender, e) => sync();
		}

		/// <summary>
		/// Attaches one more controller and returns its number; the keyboard drives number 0.
		/// </summary>
		public static int plugIn()
		{
			pads.Add(SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0)));
			return pads.Count - 1;
		}

		public static void press(Button button, bool down, int pad = 0)
		{
			SDL_JoystickSetVirtualButton(pads[pad], (int)button, (byte)(down ? 1 : 0));
			SDL_JoystickUpdate();
		}

		/// <summary>
		/// value runs from -1 to 1 (SDL's stick Y points down; triggers run from 0 to 1).
		/// </summary>
		public static void move(Axis axis, float value, int pad = 0)
		{
			SDL_JoystickSetVirtualAxis(pads[pad], (int)axis, (short)(value * 32767));
			SDL_JoystickUpdate();
		}

		static void sync()
		{
			KeyboardState keys = Keyboard.GetState();
			for (int b = 0; b < buttonKeys.Length; b++)
				press((Button)b, buttonKeys[b] != Keys.None && keys.IsKeyDown(buttonKeys[b]));
			move(Axis.LeftX, (keys.IsKeyDown(Keys.Right) ? 1 : 0) - (keys.IsKeyDown(Keys.Left) ? 1 : 0));
			move(Axis.LeftY, (keys.IsKeyDown(Keys.Down) ? 1 : 0) - (keys.IsKeyDown(Keys.Up) ? 1 : 0));
			move(Axis.RightX, (keys.IsKeyDown(Keys.L) ? 1 : 0) - (keys.IsKeyDown(Keys.J) ? 1 : 0));
			move(Axis.RightY, (keys.IsKeyDown(Keys.K) ? 1 : 0) - (keys.IsKeyDown(Keys.I) ? 1 : 0));
			move(Axis.LeftTrigger, keys.IsKeyDown(Keys.E) ? 1 : 0);
			move(Axis.RightTrigger, keys.IsKeyDown(Keys.R) ? 1 : 0);
		}
	}
}
