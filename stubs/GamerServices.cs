// Stand-in for the console's GamerServices (XNA 3.1 Microsoft.Xna.Framework.GamerServices):
// sign-in, the Guide's system dialogs, the storage device selector, trial mode and the
// marketplace, which MonoGame does not have. Profiles are signed in only from the
// SIGNED_IN_GAMERTAGS environment setting (comma-separated, one per controller in order).
// The billing side answers trial (unpaid); only a test's own call to Guide.SimulateTrialMode
// changes that. Message boxes are written to the console and answered with the focused button,
// or with the answer a test set in Guide.nextMessageBoxAnswer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum NotificationPosition { TopLeft, TopCenter, TopRight, CenterLeft, Center, CenterRight, BottomLeft, BottomCenter, BottomRight }

	public enum MessageBoxIcon { None, Error, Warning, Alert }

	public enum GamerPresenceMode { AtMenu, Paused, Practicing, TimeAttack, FreePlay, CampaignMode, SinglePlayer, Multiplayer }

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
			}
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
	/// A finished system dialog: completes at once, carrying its answer.
	/// </summary>
	class GuideResult : IAsyncResult
	{
		public object result;
		public object AsyncState { get; set; }
		public WaitHandle AsyncWaitHandle { get { return null; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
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

		public static bool IsTrialMode { get { return SimulateTrialMode; } }

		public static bool IsVisible { get { return visible; } }

		public static NotificationPosition NotificationPosition { get; set; }

		public static void ShowMarketplace(PlayerIndex player)
		{
			Console.WriteLine("Marketplace (" + player + "): no purchase can be made here.");
		}

		public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
		{
			return completed(new StorageDevice(null), callback, state);
		}

		public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			return completed(new StorageDevice(player), callback, state);
		}

		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			return (StorageDevice)((GuideResult)result).result;
		}

		public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			Console.WriteLine("[" + icon + "] " + title + ": " + text + " (" + string.Join(" / ", buttons) + ")");
			int? answer = nextMessageBoxAnswer ?? focusButton;
			nextMessageBoxAnswer = null;
			Console.WriteLine("Answered: " + answer);
			visible = true;
			try
			{
				return completed(answer, callback, state);
			}
			finally
			{
				visible = false;
			}
		}

		public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
		{
			return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
		}

		public static int? EndShowMessageBox(IAsyncResult result)
		{
			return (int?)((GuideResult)result).result;
		}

		static IAsyncResult completed(object answer, AsyncCallback callback, object state)
		{
			GuideResult result = new GuideResult { result = answer, AsyncState = state };
			if (callback != null) callback(result);
			return result;
		}
	}
}
