using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        public const int SW = 1280;
        public const int SH = 720;

        GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        // The dim overlay draws only where the stencil is 1.
        static readonly DepthStencilState dimStencil = new DepthStencilState { StencilEnable = true, StencilFunction = CompareFunction.Equal, ReferenceStencil = 1 };
		
		static Song logoSong;
		static Song titleSong;
		static Song raceStartSong;
		static Song podiumSong;
        static Song loseLifeSong;
        public static Song raceEndGoodSong;
        public static Song raceEndBadSong;
        public static Song lastLapSong;
        public static Song inRaceSong;
        public static Song inRaceFastSong;
        public static Song raceEndNeutralSong;
		
		static SoundEffect engineStartSound;
		static SoundEffect menuItemSound;
        static SoundEffect menuBackSound;
		public static SoundEffect engineSound;
		public static SoundEffect skidSound;
		public static SoundEffect lightningSound;
		public static SoundEffect rainbowSound;
		public static SoundEffect itemSound;
		public static SoundEffect explosionSound;
		public static SoundEffect lightOnSound;
        public static SoundEffect lightOffSound;
		public static SoundEffect rocketSound;
		public static SoundEffect fireRocketSound;
		public static SoundEffect shieldOnSound;
        public static SoundEffect shieldOffSound;
		public static SoundEffect menuSelectSound;
		public static SoundEffect messageBoxSound;
		
		public static Storage mainStorage;
		
		public static Texture2D whiteScreen;
		static Texture2D bsLogo;
		
		static Texture2D gameLogoFlag;
		static Texture2D gameLogoAvatar;
		static Texture2D gameLogoGrand;
		static Texture2D gameLogoPrix;
		
		public static GameModel car;
		public static Car inactiveCar;
		public static Car inactiveParticleCar;
		
		static GameModel grid;
		
		public static ParticleEngine particleEngine;
		
		public static GameModel podium;
		
        static Texture2D playerSelectionBorder;
        static Texture2D splitScreenIcons;
        static Texture2D playerBox;
		static Texture2D avatars;
		
		public static Texture2D guideButtonImage;
		public static Texture2D buttonAImage;
        public static Texture2D buttonBImage;
        static Texture2D buttonXImage;
        static Texture2D buttonYImage;
        static Texture2D buttonLeftShoulderImage;
        static Texture2D buttonRightShoulderImage;
        static Texture2D buttonStartImage;
        static Texture2D controller;
		
		static Texture2D racePositionImages;
		static Texture2D positionChangeArrow;
		
		public static Message message;
		
		public static Texture2D messageBox;
		public static Texture2D messageBoxBackground;
		
		static Texture2D menuIcons;
		
		static Texture2D powerUpBackground;
		static Texture2D powerUpIcons;
		
		static Texture2D wrongWayImage;
		static Texture2D wrongWayBoxLarge;
		static Texture2D wrongWayBoxSmall;
		
		static Texture2D rainbowImage;
		
		static Texture2D volume;

		static Texture2D CPUChip;
		static Texture2D padlock;
		static Texture2D trialPadlock;
		
		static Texture2D mapCar;
		static Texture2D mapPowerUp;
		static Texture2D mapStartFinishLine;
		
		static int menuItemSelected = 0;
        static int titleScreenMenu = 0;
        static bool optionsChanged = false;

        static int statisticsSelected = 0;
        static int statisticsPlayerSelected = 0;
        static int statisticsSpeedSelected = 0;
        static int statisticsOrientationSelected = 0;
        public static int pausedMenuOption = 0;
		
		static int allReadyToRace;
		static bool playerSelectAButtonPressed;
		
        public Game1()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

            graphics.PreferredBackBufferWidth = SW;
            graphics.PreferredBackBufferHeight = SH;
            // A stencil format is required because Draw clears and tests the stencil buffer for
            // the screen dimming overlay.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
        }
		
        protected override void Initialize()
        {
            base.Initialize();
            Microsoft.Xna.Framework.GamerServices.Guide.NotificationPosition = Microsoft.Xna.Framework.GamerServices.NotificationPosition.CenterRight;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Text.largeFont = Content.Load<SpriteFont>("fonts\\large");
            Text.mediumFont = Content.Load<SpriteFont>("fonts\\medium");
            Text.smallFont = Content.Load<SpriteFont>("fonts\\small");
			
			logoSong = Content.Load<Song>("audio\\logo");
			titleSong = Content.Load<Song>("audio\\title");
			raceEndGoodSong = Content.Load<Song>("audio\\raceendgood");
			raceEndBadSong = Content.Load<Song>("audio\\raceendbad");
			raceStartSong = Content.Load<Song>("audio\\racestart");
			lastLapSong = Content.Load<Song>("audio\\lastlap");
			inRaceSong = Content.Load<Song>("audio\\inrace");
			inRaceFastSong = Content.Load<Song>("audio\\inracefast");
			
			engineStartSound = Content.Load<SoundEffect>("audio\\enginestart");
			engineSound = Content.Load<SoundEffect>("audio\\engine");
			skidSound = Content.Load<SoundEffect>("audio\\skid");
			lightningSound = Content.Load<SoundEffect>("audio\\lightning");
			rainbowSound = Content.Load<SoundEffect>("audio\\rainbow");
			itemSound = Content.Load<SoundEffect>("audio\\item");
			explosionSound = Content.Load<SoundEffect>("audio\\explosion");
			podiumSong = Content.Load<Song>("audio\\podium");
			lightOnSound = Content.Load<SoundEffect>("audio\\lighton");
			lightOffSound = Content.Load<SoundEffect>("audio\\lightoff");
            rocketSound = Content.Load<SoundEffect>("audio\\rocket");
            fireRocketSound = Content.Load<SoundEffect>("audio\\firerocket");
            shieldOnSound = Content.Load<SoundEffect>("audio\\shieldon");
            shieldOffSound = Content.Load<SoundEffect>("audio\\shieldoff");
			raceEndNeutralSong = Content.Load<Song>("audio\\raceendneutral");
            loseLifeSong = Content.Load<Song>("audio\\loselife");
			
			menuItemSound = Content.Load<SoundEffect>("audio\\menuitem");
            menuSelectSound = Content.Load<SoundEffect>("audio\\menuselect");
            messageBoxSound = Content.Load<SoundEffect>("audio\\messagebox");
            menuBackSound = Content.Load<SoundEffect>("audio\\menuback");
		
		    whiteScreen = Content.Load<Texture2D>("images\\whitescreen");
		    bsLogo = Content.Load<Texture2D>("images\\bslogo");
            playerSelectionBorder = Content.Load<Texture2D>("images\\playerselectionborder");			
			guideButtonImage = Content.Load<Texture2D>("images\\buttons\\guide");
			
			splitScreenIcons = Content.Load<Texture2D>("images\\splitscreens");
			playerBox = Content.Load<Texture2D>("images\\playerbox");
			
			buttonAImage = Content.Load<Texture2D>("images\\buttons\\buttonA");
            buttonBImage = Content.Load<Texture2D>("images\\buttons\\buttonB");
            buttonXImage = Content.Load<Texture2D>("images\\buttons\\buttonX");
            buttonYImage = Content.Load<Texture2D>("images\\buttons\\buttonY");
			
			racePositionImages = Content.Load<Texture2D>("images\\racepositionimages");
			positionChangeArrow = Content.Load<Texture2D>("images\\positionchangearrow");

            for (int i = 0; i < TrackConstants.totalTracks; i++)
            {
				raceMaps[i] = Content.Load<Texture2D>("images\\map" + i);
            }
			mapCar = Content.Load<Texture2D>("images\\mapcar");
			mapPowerUp = Content.Load<Texture2D>("images\\mappowerup");
			
			gameLogoFlag = Content.Load<Texture2D>("images\\logoflag");
			gameLogoAvatar = Content.Load<Texture2D>("images\\logoavatar");
			gameLogoGrand = Content.Load<Texture2D>("images\\logogrand");
			gameLogoPrix = Content.Load<Texture2D>("images\\logoprix");
			
			buttonLeftShoulderImage = Content.Load<Texture2D>("images\\buttons\\leftshoulder");
            buttonRightShoulderImage = Content.Load<Texture2D>("images\\buttons\\rightshoulder");
			
			menuIcons = Content.Load<Texture2D>("images\\menuicons");
			
			powerUpBackground = Content.Load<Texture2D>("images\\powerup");
			powerUpIcons = Content.Load<Texture2D>("images\\powerupicons");
			
			wrongWayImage = Content.Load<Texture2D>("images\\wrongway");
			wrongWayBoxLarge = Content.Load<Texture2D>("images\\wrongwayboxlarge");
			wrongWayBoxSmall = Content.Load<Texture2D>("images\\wrongwayboxsmall");
			
			rainbowImage = Content.Load<Texture2D>("images\\rainbow");
			
			volume = Content.Load<Texture2D>("images\\volume");
			
			messageBox = Content.Load<Texture2D>("images\\messagebox");
			mapStartFinishLine = Content.Load<Texture2D>("images\\mapstartfinishline");
			
			buttonStartImage = Content.Load<Texture2D>("images\\buttons\\buttonstart");
			messageBoxBackground = Content.Load<Texture2D>("images\\messageboxbackground");

			CPUChip = Content.Load<Texture2D>("images\\cpuchip");
			padlock = Content.Load<Texture2D>("images\\locked");
			trialPadlock = Content.Load<Texture2D>("images\\lockedtrial");
			
			controller = Content.Load<Texture2D>("images\\controller");
			avatars = Content.Load<Texture2D>("images\\avatars");
			
			//models
			car = new GameModel(this, Content.Load<Model>("models\\car"), true, false, 0, false);

            for (int i = 0; i < TrackConstants.totalTracks; i++)
            {
            	trackModelSkies[i] = new GameModel(this, Content.Load<Model>("models\\track" + i + "sky"), false, false, 0, false);
	            Components.Add(trackModelSkies[i]);
	            // DrawOrder -3 makes sky, track, grid and podium draw before the cars and the
	            // particle engine (DrawOrder 1), so transparent effects blend over the scenery.
	            trackModelSkies[i].DrawOrder = -3;
            
				trackModels[i] = new GameModel(this, Content.Load<Model>("models\\track" + i), true, false, 0, true);
	            Components.Add(trackModels[i]);
	            trackModels[i].DrawOrder = -3;
	            
            	// Shadow models keep the default DrawOrder and pass 15 where the other models pass
            	// 0.
            	trackModelShadows[i] = new GameModel(this, Content.Load<Model>("models\\track" + i + "shadow"), false, false, 15, false);
	            Components.Add(trackModelShadows[i]);
	            
				overheadTrackImages[i] = Content.Load<Texture2D>("images\\trackoverhead" + i);
            }
            
			grid = new GameModel(this, Content.Load<Model>("models\\grid"), false, false, 0, true);
            Components.Add(grid);
            grid.DrawOrder = -3;
			
			podium = new GameModel(this, Content.Load<Model>("models\\podium"), true, false, 0, true);
            Components.Add(podium);
            podium.DrawOrder = -3;
        }

        protected override void Update(GameTime gameTime)
        {
			globalAnimationLoopCounter++;
			
			Input.setKeyboardAndGamePadStates();
			
			// Negative states below -2 are startup delay frames: each Update only counts up by one
			// and returns before input-driven logic, storage or base.Update run, so the loading
			// screen shows for that many frames before setup begins.
			if (gameState < -2)
			{
				gameState++;
				return;
			}
			
			// One-time setup on the frame gameState reaches -2. Storage, cars, cameras, particles
			// and the message box are created here instead of in LoadContent; the increment at the
			// end moves to -1 so this block never runs twice.
			if (gameState == -2)
			{
				mainStorage = new Storage(this, null, true);
				playerStorage[0] = new Storage(this, PlayerIndex.One, false);
				playerStorage[1] = new Storage(this, PlayerIndex.Two, false);
				playerStorage[2] = new Storage(this, PlayerIndex.Three, false);
				playerStorage[3] = new Storage(this, PlayerIndex.Four, false);
				
				Components.Add(mainStorage);
				for (int i = 0; i < playerStorage.Length; i++)
				{
					Components.Add(playerStorage[i]);
				}
			
				for (int i = 0; i < cars.Length; i++)
				{
					cars[i] = new Car(this, i);
					Components.Add(cars[i]);
					
					// Only the first four cars get a camera, one per possible local split-screen
					// player; the remaining cars are driven without a view.
					if (i < 4)
					{
						cameras[i] = new Camera(this, Vector3.Zero, Vector3.Zero, i);
						Components.Add(cameras[i]);
						cameras[i].followingCar = cars[i];
					}
				}
				// Index 99 marks cars outside the cars array, used as placeholders where a real
				// car is not wanted.
				inactiveCar = new Car(this, 99);
				inactiveParticleCar = new Car(this, 99);
				
				particleEngine = new ParticleEngine(this);
				particleEngine.DrawOrder = 1;
    	        Components.Add(particleEngine);
        
    	        message = new Message(this);
        		Components.Add(message);
				
				// These two reads are otherwise unused; touching the static arrays forces
				// TrackConstants and Race to run their static initialisers during the loading
				// screen rather than on first use mid-game.
				_ = TrackConstants.minTrackX[0];
				_ = Race.gridPositions[0];
				
				gameState++;
			}
			
			if (gameState >= -1)
			{
				// While the window is inactive, storage is busy, or an exit is pending, game logic
				// is frozen but base.Update still runs so components such as storage and
				// GamerServices keep working. A running, unpaused race with no message showing is
				// paused here so focus loss never leaves a race running.
				if (!this.IsActive || mainStorage.storageDeviceState != Storage.StorageDeviceState.Idle || Storage.gameShouldExit)
				{
					if (gameState == GameState.Race && paused == -1 && message.counter == 0)
					{
						pauseGame(0);
					}
					base.Update(gameTime);
					return;
				}
				
				// An open message blocks every screen's input; only components update until it
				// closes.
				if (message.counter != 0)
				{
					base.Update(gameTime);
					return;
				}
				
				if (gameState == -1)
				{
					// Leaving -1 happens once storage is idle, because firstRun comes from loaded
					// save data: a first run goes to the TV safe-area screen (5), otherwise to the
					// intro (0).
					gameState = mainStorage.gameSaveData.firstRun ? 5 : GameState.Intro;
				}
			}
			
			if (gameState == GameState.Intro)
			{
				updateIntro();
			}
			else if (gameState == 1)
			{
				updateTitleScreen();
			}
			else if (gameState == 2)
			{
				updatePlayerSelection();
			}
			else if (gameState == GameState.Race)
			{
				// paused == -1 means not paused. Play time, the race animation counter and race
				// logic advance only then, while updatePaused runs every race frame so the pause
				// menu can still respond.
				if (paused == -1)
				{
					// Stored in ticks (100 ns each); one 60 Hz frame adds about 166,667.
					mainStorage.gameSaveData.timePlayed += gameTime.ElapsedGameTime.Ticks;
					animationLoopCounter++;
					Race.updateRace();
				}
				updatePaused();
			}
			else if (gameState == GameState.RaceResults)
			{
				updateRaceResults();
			}
			else if (gameState == 5)
			{
				updateTVSafeArea();
			}
			else if (gameState == 6)
			{
				updateLifeLost();
			}
			else if (gameState == 7)
			{
				updatePodium();
			}
			
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
        	GraphicsDevice.Clear(Color.Black);
        	// The stencil is cleared to 0 every frame; the dim overlay below only shows where
        	// drawing this frame wrote stencil value 1.
        	GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
        	
        	GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        	GraphicsDevice.BlendState = BlendState.NonPremultiplied;

			GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        	
        	// Mirror mode flips the track, which reverses triangle winding, so the cull direction
        	// is swapped to keep front faces visible. Outside a race normal culling applies.
        	if (Race.mirrorMode && gameState == GameState.Race)
        	{
				GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
			}
			else
			{
        		GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        	}
			
			// On player selection the 3D components are drawn later, under the fade, and only once
			// the ready countdown starts; with a message open they are drawn here as normal.
			if (gameState != 2 || message.counter != 0)
			{
				base.Draw(gameTime);
			}
			
			GraphicsDevice.Viewport = Camera.fullScreenViewport;
			
			// Screens that show the 3D world get a translucent black (alpha 64 of 255) over pixels
			// where the stencil equals 1, drawn before the HUD so text is not darkened.
			if (gameState == GameState.Intro || gameState == 1 || gameState == GameState.Race || gameState == GameState.RaceResults || gameState == 6 || gameState == 7)
			{
        		spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, dimStencil, null);
        		
				spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(0, 0, 0, 64));
        		
        		spriteBatch.End();
        	}
        	
        	spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        	
        	if (gameState < 0)
        	{
				// -999999 as the x coordinate is passed to Text.drawText for both loading lines;
				// the returned early End keeps Begin/End balanced.
				Text.drawText("Loading", 2, -999999, 250, new Color(192, 192, 255));
				Text.drawText("Please wait...", 1, -999999, 360, Color.White);
        	
        		spriteBatch.End();
				return;
        	}
			else if (gameState == GameState.Intro)
			{
				drawIntro();
			}
			else if (gameState == 1)
			{
				drawTitleScreen();
			}
			else if (gameState == 2)
			{
				drawPlayerSelection();
			}
			else if (gameState == GameState.Race)
			{
				drawPowerUpEffects();
				drawInGameStatus();
				drawPaused();
			}
			else if (gameState == GameState.RaceResults)
			{
				drawRaceResults();
			}
			else if (gameState == 5)
			{
				drawTVSafeArea();
			}
			else if (gameState == 6)
			{
				drawLifeLost();
			}
			else if (gameState == 7)
			{
				drawPodium();
			}
			
			// The message is also drawn while fadeIn is false so it can finish fading out after
			// counter reaches 0.
			if (message.counter != 0 || !message.fadeIn)
			{
				message.draw();
			}
        		
        	spriteBatch.End();
        	
			//Fade to black if all players are ready to race and an exra 150 frames has passed
			if (gameState == 2 && message.counter == 0 && animationLoopCounter > 150)
			{
				base.Draw(gameTime);
			
				GraphicsDevice.Viewport = Camera.fullScreenViewport;
        	
        		spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        		
        		// Fade alpha goes from 0 to 1 as allReadyToRace runs from 50 to 100; for example
        		// 75 gives (75-50)/50 = 0.5, and values of 100 and above stay fully black.
        		spriteBatch.Draw(whiteScreen, Vector2.Zero, new Color(Color.Black, MathHelper.Clamp(allReadyToRace - 50, 0, 50) / 50f));
				
				if (message.counter != 0 || !message.fadeIn)
				{
					message.draw();
				}
        		
        		spriteBatch.End();
			}
        }
 
 		/// <summary>
 		/// Returns to the title menu from any state. rightBackToStart picks the starting animation
 		/// counter, 50 instead of 100, and menu chooses which title submenu opens.
 		/// </summary>
 		public static void backToTitleScreen(bool rightBackToStart, int menu)
 		{
 			// The title song is already playing in intro, title, player selection and safe-area
 			// states, so restarting it there is skipped.
 			if (gameState != GameState.Intro && gameState != 1 && gameState != 2 && gameState != 5)
			{
				Audio.playSong(titleSong, true);
				Audio.setMediaPlayerVolume();
			}
 			
 			// Only the top-level menu (0) allows the player line-up to be changed again.
 			if (menu == 0)
 			{
 				Tournament.canChangePlayers = true;
 			}
 			
			gameState = 1;
			menuItemSelected = 0;
			animationLoopCounter = (rightBackToStart ? 50 : 100);
			
			// The previous submenu is kept before being overwritten so the title screen can refer
			// back to it.
			previousTitleScreenMenu = titleScreenMenu;
			titleScreenMenu = menu;
			
			Camera.activeCameras = 1;
			
			// All models are switched off, then only the current track, its sky and shadow stay
			// active as the title-screen backdrop.
			GameModel.deactivateAllModels();
			trackModels[Race.track].active = true;
			trackModelSkies[Race.track].active = true;
			trackModelShadows[Race.track].active = true;

			foreach (SignedInGamer su in SignedInGamer.SignedInGamers)
			{
				// Every signed-in profile's presence is updated; submenu 6 counts as practicing,
				// every other menu as at the menu.
				su.Presence.PresenceMode = titleScreenMenu == 6 ? GamerPresenceMode.PracticeMode : GamerPresenceMode.AtMenu;
			}
		}
    }
}
