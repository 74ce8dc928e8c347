// Stand-in for the console's GamerServices (XNA 3.1 Microsoft.Xna.Framework.GamerServices):
// sign-in, the Guide's system dialogs, the storage device selector, trial mode and the
// marketplace, which MonoGame does not have. The Guide's screens are the console the game was
// started from (standard input): a message box is printed with its buttons numbered from 1 and
// stays open until a line is typed (a number, or an empty line for the focused button); with no
// box open, "sign in N gamertag" and "sign out N" sign controller N in or out. Where standard
// input is closed or at its end, every box is answered with its focused button at once, and a
// test's Guide.nextMessageBoxAnswer answers the next box at once. Profiles signed in at the start
// come from the SIGNED_IN_GAMERTAGS environment setting (comma-separated, one per controller in
// order). The storage device selector hands back no device when the save folder cannot be made.
// The billing side answers trial (unpaid); only a test's own call to Guide.SimulateTrialMode
// changes that.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum NotificationPosition { TopLeft, TopCenter, TopRight, CenterLeft, Center, CenterRight, BottomLeft, BottomCenter, BottomRight }

	public enum MessageBoxIcon { None, Error, Warning, Alert }

	public enum GamerPresenceMode { AtMenu, Paused, PracticeMode, TimeAttack, FreePlay, CampaignMode, SinglePlayer, Multiplayer }

	public class GamerServicesComponent : GameComponent
	{
		bool started;

		public GamerServicesComponent(Game game)
			: base(game)
		{
		}

		public override void Update(GameTime gameTime)
		{
			if (!started)
			{
				started = true;
				foreach (SignedInGamer gamer in Gamer.SignedInGamers)
				{
					SignedInGamer.raiseSignedIn(gamer);
				}
				Guide.readConsole();
			}
			Guide.update();
		}
	}

	public class GamerProfile
	{
		public Texture2D GamerPicture { get { return null; } }
	}

	public class GameDefaults
	{
		public bool AccelerateWithButtons { get { return false; } }
		public bool BrakeWithButtons { get { return false; } }
	}

	public class GamerPresence
	{
		public GamerPresenceMode PresenceMode { get; set; }
	}

	public class SignedInEventArgs : EventArgs
	{
		public SignedInGamer Gamer { get; internal set; }
	}

	public class SignedOutEventArgs : EventArgs
	{
		public SignedInGamer Gamer { get; internal set; }
	}

	public abstract class Gamer
	{
		public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

		public string Gamertag { get; protected set; }
	}

	public class SignedInGamer : Gamer
	{
		public static event EventHandler<SignedInEventArgs> SignedIn;
		public static event EventHandler<SignedOutEventArgs> SignedOut;

		public PlayerIndex PlayerIndex { get; private set; }
		public GameDefaults GameDefaults { get; private set; }
		public GamerPresence Presence { get; private set; }
		public AvatarDescription Avatar { get; private set; }

		public SignedInGamer(string gamertag, PlayerIndex playerIndex)
		{
			Gamertag = gamertag;
			PlayerIndex = playerIndex;
			GameDefaults = new GameDefaults();
			Presence = new GamerPresence();
			Avatar = new AvatarDescription(new byte[0]);
		}

		public GamerProfile GetProfile()
		{
			return new GamerProfile();
		}

		internal static void raiseSignedIn(SignedInGamer gamer)
		{
			if (SignedIn != null) SignedIn(null, new SignedInEventArgs { Gamer = gamer });
		}

		internal static void signIn(PlayerIndex player, string gamertag)
		{
			signOut(player);
			SignedInGamers[player] = new SignedInGamer(gamertag, player);
			raiseSignedIn(SignedInGamers[player]);
		}

		internal static void signOut(PlayerIndex player)
		{
			SignedInGamer gamer = SignedInGamers[player];
			if (gamer == null) return;
			SignedInGamers[player] = null;
			if (SignedOut != null) SignedOut(null, new SignedOutEventArgs { Gamer = gamer });
		}
	}

	public class SignedInGamerCollection : IEnumerable<SignedInGamer>
	{
		SignedInGamer[] gamers = new SignedInGamer[4];

		public SignedInGamerCollection()
		{
			string setting = Environment.GetEnvironmentVariable("SIGNED_IN_GAMERTAGS");
			string[] gamertags = string.IsNullOrEmpty(setting) ? new string[0] : setting.Split(',');
			for (int i = 0; i < 4 && i < gamertags.Length; i++)
			{
				if (gamertags[i].Trim() != "") gamers[i] = new SignedInGamer(gamertags[i].Trim(), (PlayerIndex)i);
			}
		}

		public SignedInGamer this[PlayerIndex index]
		{
			get { return gamers[(int)index]; }
			internal set { gamers[(int)index] = value; }
		}

		public IEnumerator<SignedInGamer> GetEnumerator()
		{
			foreach (SignedInGamer gamer in gamers)
			{
				if (gamer != null) yield return gamer;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A system dialog, carrying its answer once it is completed.
	/// </summary>
	class GuideResult : IAsyncResult
	{
		public object result;
		public AsyncCallback callback;
		public string[] buttons;
		public int focusButton;
		public object AsyncState { get; set; }
		public WaitHandle AsyncWaitHandle { get { return null; } }
		public bool CompletedSynchronously { get { return IsCompleted; } }
		public bool IsCompleted { get; set; }
	}

	public static class Guide
	{
		/// <summary>
		/// The billing service's answer: trial (unpaid) unless a test switches it.
		/// </summary>
		public static bool SimulateTrialMode = true;

		/// <summary>
		/// Set by a test to answer the next message box; otherwise the focused button is chosen.
		/// </summary>
		public static int? nextMessageBoxAnswer;

		static bool visible;

		/// <summary>
		/// The lines typed on the console, read on a thread of their own; consoleEnded once
		/// standard input is closed or at its end.
		/// </summary>
		static ConcurrentQueue<string> consoleLines = new ConcurrentQueue<string>();
		static volatile bool consoleEnded;
		static GuideResult openBox;

		public static bool IsTrialMode { get { return SimulateTrialMode; } }

		public static bool IsVisible { get { return visible; } }

		public static NotificationPosition NotificationPosition { get; set; }

		public static void ShowMarketplace(PlayerIndex player)
		{
			Console.WriteLine("Marketplace (" + player + "): no purchase can be made here.");
		}

		public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
		{
			return completed(new GuideResult { callback = callback, AsyncState = state }, selectDevice(null));
		}

		public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			return completed(new GuideResult { callback = callback, AsyncState = state }, selectDevice(player));
		}

		/// <summary>
		/// No device (null) when the save folder cannot be made, as when the console has none.
		/// </summary>
		static StorageDevice selectDevice(PlayerIndex? player)
		{
			try
			{
				Directory.CreateDirectory(StorageDevice.baseFolder);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return null;
			}
			return new StorageDevice(player);
		}

		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			return (StorageDevice)((GuideResult)result).result;
		}

		public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			if (openBox != null) throw new InvalidOperationException("A message box is already open.");
			GuideResult box = openBox = new GuideResult { callback = callback, AsyncState = state, buttons = buttons.ToArray(), focusButton = focusButton };
			visible = true;
			Console.WriteLine("[" + icon + "] " + title + ": " + text);
			for (int i = 0; i < box.buttons.Length; i++)
			{
				Console.WriteLine("  " + (i + 1) + ". " + box.buttons[i] + (i == focusButton ? " (focused)" : ""));
			}
			if (nextMessageBoxAnswer.HasValue || (consoleEnded && consoleLines.IsEmpty))
			{
				int answer = nextMessageBoxAnswer ?? focusButton;
				nextMessageBoxAnswer = null;
				close(answer);
			}
			return box;
		}

		public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
		}

		public static int? EndShowMessageBox(IAsyncResult result)
		{
			return (int?)((GuideResult)result).result;
		}

		/// <summary>
		/// Completes a dialog with its answer and calls its callback.
		/// </summary>
		static IAsyncResult completed(GuideResult result, object answer)
		{
			result.result = answer;
			result.IsCompleted = true;
			if (result.callback != null) result.callback(result);
			return result;
		}

		/// <summary>
		/// Answers the open message box; the box counts as visible until its callback returns.
		/// </summary>
		static void close(int answer)
		{
			GuideResult box = openBox;
			openBox = null;
			Console.WriteLine("Answered: " + box.buttons[answer]);
			try
			{
				completed(box, answer);
			}
			finally
			{
				visible = false;
			}
		}

		internal static void readConsole()
		{
			new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) consoleLines.Enqueue(line);
				consoleEnded = true;
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// On the game's thread, once a frame: one typed line answers the open box, or signs a
		/// profile in or out.
		/// </summary>
		internal static void update()
		{
			bool ended = consoleEnded;
			string line;
			if (!consoleLines.TryDequeue(out line))
			{
				if (ended && openBox != null) close(openBox.focusButton);
				return;
			}
			string[] words = line.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
			int number;
			if (openBox != null)
			{
				if (words.Length == 0) close(openBox.focusButton);
				else if (int.TryParse(words[0], out number) && number >= 1 && number <= openBox.buttons.Length) close(number - 1);
				else Console.WriteLine("Type a button's number, or an empty line for the focused button.");
			}
			else if (words.Length == 4 && words[0] == "sign" && words[1] == "in" && int.TryParse(words[2], out number) && number >= 1 && number <= 4)
			{
				SignedInGamer.signIn((PlayerIndex)(number - 1), words[3].Trim());
			}
			else if (words.Length == 3 && words[0] == "sign" && words[1] == "out" && int.TryParse(words[2], out number) && number >= 1 && number <= 4)
			{
				SignedInGamer.signOut((PlayerIndex)(number - 1));
			}
			else
			{
				Console.WriteLine("Type \"sign in N gamertag\" or \"sign out N\" (N: controller 1-4).");
			}
		}
	}
}
