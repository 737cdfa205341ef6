/*
 * Runs the whole game as one XNA Game subclass: the static currentState value decides which block
 * of Update and which block of Draw run each frame, and helper methods such as LoadMap,
 * LoadBattle, LoadTransition and LoadCredits switch that state while they load content. Story
 * progress is kept in the eventHandles integer array and in each NPC's scenePlace value. When a
 * scene or choice ends, its handle string is matched to advance those values, warp the player to
 * another map, open a shop or start a battle. Each frame is drawn into an off-screen render
 * target, then scaled onto the back buffer, and LoadTransition copies that target to animate the
 * next change of state.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DorroTia;

namespace AdventureRpg
{

	/// <summary>
	/// Keeps all game-wide state in fields. LoadContent is used both for the first load and as the
	/// full reset: it rebuilds inventory, flags, player and starting map whenever a new game, a
	/// failed load, a game over or the end of the story needs a clean start.
	/// </summary>
	public class Main : Game
	{
		#region Declarations
		/// <summary>
		/// Update tests currentState against each value in a series of plain ifs, so a block that
		/// changes the state lets a later block for the new state run in the same frame. Transition
		/// and LoadScreen are entered only through LoadTransition and DisplayLoadScreen, never
		/// directly from input.
		/// </summary>
		public enum CurrentState { Start, Title, NameSelect, Explore, Transition, Menu, Tutorial, Credits, Battle, Shop, WorldMap, Pause, LoadScreen, GameOver };
		public enum Difficulty { Easy, Normal, Hard };

		/// <summary>
		/// Public and static, so it can be reached without a Main instance. It starts at Start, the
		/// press-start screen. LoadContent's first map load moves it briefly into Transition, and
		/// the transition then returns to Start.
		/// </summary>
		public static CurrentState currentState = CurrentState.Start;
		/// <summary>
		/// Public static cue names for the cursor and decision sounds, kept as plain strings that
		/// can be handed to the sound player.
		/// </summary>
		public static string cursorSound = "cursor";
		public static string decisionSound = "decision";

		GraphicsDeviceManager graphics;
		SpriteBatch batch;
		/// <summary>
		/// The level being played. LoadMap and LoadSafeMap replace it with a new Map object on
		/// every load, so NPCs, items and enemies added while playing belong to that one instance
		/// only.
		/// </summary>
		Map map;
		Map oldMap;
		Vector2 oldPos;
		Camera camera;
		Player player;
		Font font;
		Window window;
		Menu menu;
		Title title;
		System system;
		Tutorial tutorial;
		Credits credits;
		Transition transition;
		Transition screenFlash;
		/// <summary>
		/// Shared sound player, handed to the title, menu, shop, scenes and player. LoadBattle
		/// reads the name of its current music so that EndBattle can play it again.
		/// </summary>
		TEA.Sound sound = new TEA.Sound();
		/// <summary>
		/// Scene and choice are replaced with new objects whenever a new story step starts. The
		/// handlers in Update compare their handle strings to decide what follows.
		/// </summary>
		Scene scene = new Scene();
		Choice choice = new Choice();
		TEA.Shop shop;
		/// <summary>
		/// Changes the count of a named item in the items list. Story steps pass a negative count
		/// to take key items back.
		/// </summary>
		TEA.Item_Handler item_handler = new TEA.Item_Handler();
		NameSelector nameSelector;
		DorroTia.WorldMap worldMap;
		/// <summary>
		/// Story progress flags, addressed by index. LoadContent creates 200 zeroed slots, and the
		/// save loader overwrites them. Most entries step through small values such as 0 to 5 as
		/// scenes finish, and several warps and scenes act only on an exact value.
		/// </summary>
		public int[] eventHandles;
		/// <summary>
		/// Weapons the player owns. LoadWeapons gives a texture to any entry that has none.
		/// </summary>
		public List<Weapon> weapons;
		/// <summary>
		/// Magicks known to the game as a whole, kept apart from player.magicks. The bed scene adds
		/// to both lists.
		/// </summary>
		public List<Magick> magicks;
		/// <summary>
		/// Holds one entry per row of the item database, including items with a count of zero. Code
		/// therefore tests possession by name together with a count above zero.
		/// </summary>
		public List<Item> items;
		public List<DorroTia.Quest> quests;
		/// <summary>
		/// World map destinations unlocked so far. The WorldMap scene opens the map only when this
		/// list is not empty.
		/// </summary>
		public List<TEA.Location> locations;
		/// <summary>
		/// Load screens read from the data file. DisplayLoadScreen shows one of them at random.
		/// </summary>
		public List<LoadScreen> load_screens;
		DorroTia.QuestHandler quest_handler = new DorroTia.QuestHandler();

		/// <summary>
		/// Separate content managers let each group of assets be released on its own. LoadMap,
		/// LoadBattle, LoadPlayer, LoadTutorial and LoadWorldMap each unload, dispose and recreate
		/// their own manager before loading a new set. Fonts, icons, item textures and weapon
		/// textures stay in the shared Content manager.
		/// </summary>
		ContentManager mapContent;
		ContentManager battleContent;
		ContentManager playerContent;
		ContentManager tutContent;
		ContentManager worldContent;

		// Storage Data
		public StorageContainer container;
		/// <summary>
		/// Storage device chooser, added as a game component. The two handlers below react to its
		/// cancel and disconnect events.
		/// </summary>
		public StorageDeviceManager deviceManager;

		// Default Screensize
		public static Rectangle screenSize;

		// Render Targets
		public RenderTarget2D target;
		/// <summary>
		/// Receives a copy of the render target's pixels in LoadTransition, so the transition can
		/// draw the frame that is leaving.
		/// </summary>
		public Texture2D lastScreen;

		// State of Player before Transition
		public CurrentState lastState;

		// Player Index Used
		public PlayerIndex pIndex;

		// Current Difficulty Setting
		public static Difficulty currentDifficulty;
		public static float difficulty;

		// Identify trial mode
		public static bool trialMode;

		// Identify last played sound
		public string lastSound;

		// Battle noneEscapable Flag - for tutorial impliementation
		public static bool battleNonEscapable;

		// Save Path
		public static string storagePath;

		// Frame Rate Vars
		public int frameRate;
		/// <summary>
		/// GetFrameRate counts this value down in milliseconds. currentFrameRate keeps the number
		/// of frames counted during the last full second.
		/// </summary>
		public int frameRateTimer;
		public int currentFrameRate;

		/// <summary>
		/// Milliseconds left before F1 may toggle full screen again. Each toggle sets it to 300.
		/// </summary>
		public int fullscreenTimer;

		// Force Loading 0
		public bool firstLoadDone = false;

		// To trigger encounters
		public bool mapCaught = false;
		#endregion

		#region Main
		// Constructor
		public Main()
		{
			// The graphics device manager is created in the constructor, so a device is ready when
			// Initialize runs.
			graphics = new GraphicsDeviceManager(this);

			// Content Folder Assignment
			Content.RootDirectory = "Content";

			// New Content Managers
			mapContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
			// Each extra manager shares Content's service provider and root folder but keeps its
			// own cache, so unloading one drops only the assets it loaded.
			battleContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
			playerContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
			tutContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
			worldContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

			// Gamer Service and Guide
			Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));

			// Storage Setup
			deviceManager = new StorageDeviceManager(this);
			// As a registered component, the device manager is updated each frame by base.Update,
			// together with the gamer services component that the Guide trial check needs.
			Components.Add(deviceManager);
			deviceManager.DeviceSelectorCanceled += new EventHandler<StorageDeviceEventArgs>(DeviceSelectorCanceled);
			deviceManager.DeviceDisconnected += new EventHandler<StorageDeviceEventArgs>(DeviceDisconnected);

			firstLoadDone = false;
		}

		/// <summary>
		/// Answers a lost storage device with the Force response. Once the game is past the
		/// press-start screen, it also moves the save menu, or the title's load screen, back to its
		/// hub state, so the player is left on a screen that does not need the device.
		/// </summary>
		void DeviceDisconnected(object sender, StorageDeviceEventArgs e)
		{
			e.EventResponse = StorageDeviceSelectorEventResponse.Force;

			if (currentState != CurrentState.Start)
			{
				if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.Save)
				{
					menu.currentState = Menu.CurrentState.Hub;
				}
				if (currentState == CurrentState.Title && title.currentState == Title.CurrentState.Loading)
				{
					title.currentState = Title.CurrentState.Hub;
				}
			}
		}

		/// <summary>
		/// The same recovery as DeviceDisconnected, used when the player closes the device chooser
		/// without picking a device.
		/// </summary>
		void DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e)
		{
			e.EventResponse = StorageDeviceSelectorEventResponse.Force;

			if (currentState != CurrentState.Start)
			{
				if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.Save)
				{
					menu.currentState = Menu.CurrentState.Hub;
				}
				if (currentState == CurrentState.Title && title.currentState == Title.CurrentState.Loading)
				{
					title.currentState = Title.CurrentState.Hub;
				}
			}
		}

		/// <summary>
		/// Sets up a 640x480 windowed back buffer, creates the render target and the lastScreen
		/// copy at that same size, and sets the inset rectangle used for the final draw.
		/// </summary>
		protected override void Initialize()
		{
			graphics.IsFullScreen = false;

			// The back buffer size. Draw's final pass fills it by scaling the render target into
			// screenSize.
			graphics.PreferredBackBufferHeight = 480;
			graphics.PreferredBackBufferWidth = 640;
			Window.Title = "The Endless Abyss";
			graphics.ApplyChanges();

			// Set Default Screensize
			screenSize = new Rectangle(0, 0, 640, 480);

			// Alter Default Screensize
			screenSize = new Rectangle(16, 16, 608, 448);

			// Render Target Setup
			target = new RenderTarget2D(graphics.GraphicsDevice, 640, 480);
			// lastScreen matches target's 640x480 size, because LoadTransition copies exactly
			// 640*480 pixels from one to the other. The two sizes must change together.
			lastScreen = new Texture2D(graphics.GraphicsDevice, 640, 480);

			// Declare Storage Path
			storagePath = "TEA";
			// In XNA, base.Initialize calls LoadContent. LoadContent's starting map load ends in
			// LoadTransition, which reads target, so both render textures must exist before this
			// call.
			base.Initialize();
		}

		/// <summary>
		/// Runs once at startup through base.Initialize, and again as the full reset after a game
		/// over, a failed load and the end credits. It replaces the inventory lists, flags, menu,
		/// player, shop and map. Callers that then set currentState must do so after calling it.
		/// </summary>
		protected override void LoadContent()
		{			
			// Clear Flags For New game
			mapCaught = false;
			// firstLoadDone stays false for the rest of this method. The NPC data clear below
			// therefore always runs, and the starting map load never shows a load screen.
			firstLoadDone = false;
			// Scene is replaced here, and the choice field is not touched.
			scene = new Scene();
			// New Spritebatch
			if (batch != null) batch.Dispose();
			batch = new SpriteBatch(GraphicsDevice);

			load_screens = new List<LoadScreen>();
			// LoadScreens clears the list and refills it, so repeated resets do not pile up
			// duplicate screens.
			LoadScreens();

			// Add Items to Inventory
			items = new List<Item>();
			// LoadItems fills items with every database entry. AddItem then raises the matching
			// entries, here by four each for the two leaves.
			LoadItems();
			AddItem("Herb Leaf",4);
			AddItem("Ginseng Leaf", 4);

			// Add Weapons
			weapons = new List<Weapon>();
			// The starting pair of owned weapons. LoadWeapons below loads textures for them from
			// the shared Content manager.
			weapons.Add(new Weapon("Osmond's Sword"));
			weapons.Add(new Weapon("Short Bow"));

			LoadWeapons();

			// Add Magicks
			magicks = new List<Magick>();

			// Add Quests
			quests = new List<DorroTia.Quest>();

			// Declare And Load Fonts
			font = new Font(new Color(235, 215, 100));
			// Fonts are loaded through the shared Content manager, which none of the reload
			// methods unload.
			font.small  = Content.Load<SpriteFont>("Fonts/small");
			font.medium = Content.Load<SpriteFont>("Fonts/medium");
			font.large  = Content.Load<SpriteFont>("Fonts/large");
			font.xLarge = Content.Load<SpriteFont>("Fonts/xLarge");

			// Event Handlers Declaration
			eventHandles = new int[200];

			// Declare and Load Camera
			camera = new Camera();

			// Declare And Load Menu
			menu = new Menu();
			// Starting gold for a new game. The player update, the beggar secrets and the shops
			// change it.
			menu.gold = 300;

			title = new Title();
			// Title texture loaded through the shared Content manager.
			title.tex = Content.Load<Texture2D>("System/Title");

			// Declare And Load System
			system = new System();

			// Declare and Load Window
			window = new Window();
			// Window textures are shared by the title, menus, scenes, choices, shop and tutorials,
			// so they stay in the shared Content manager.
			window.windowTex = Content.Load<Texture2D>("System/Window");
			window.frameTex = Content.Load<Texture2D>("System/Frame");
			window.messageTex = Content.Load<Texture2D>("System/MessageWindow");
			window.faceSourceTex = Content.Load<Texture2D>("System/Faces");
			window.cursorTex = Content.Load<Texture2D>("System/Icons/Feather");

			// Declare And Load Player
			player = new Player();

			// Two placeholder weapons give LoadPlayer both slots to load. The new-game branch in
			// Update puts the starting pair in their place before play begins.
			player.weapons[0] = new Weapon();
			player.weapons[1] = new Weapon();

			// LoadPlayer recreates playerContent and reloads the player sprite, weapons and player
			// magicks together.
			LoadPlayer();

			// Load Magicks
			LoadMagicks();

			// Clear NPC Data For A New Game
			try
			{
				// firstLoadDone was cleared above, so stored NPC state is always cleared here. Any
				// storage error is swallowed, so the reset continues without a device.
				if (!firstLoadDone)
				{
					system.ClearNpcData(deviceManager, ref container);
				}
			}
			catch { }

			// Load Map
			LoadSafeMap("Seaplains_Campsite", false);
			// The starting camp is loaded with LoadSafeMap, which has no catch that calls
			// LoadContent. A failure therefore cannot re-enter LoadContent the way LoadMap's catch
			// would. The player is then placed at pixel (160,160).
			player.pos = new Vector2(160, 160);

			// Default shop stock. Scene handlers replace shop before they switch to the Shop
			// state.
			shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Ginseng Leaf" });

			// The name selector starts from the player's current name and edits player.name by
			// reference in the NameSelect block.
			nameSelector = new NameSelector(player.name);

			// No world map destinations are known at the start. Story scenes add them.
			locations = new List<TEA.Location>();
		}

		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Runs every state's logic in a fixed order each frame: timers and audio first, then the
		/// trial and storage checks, input gathering, and one block per state. The blocks are plain
		/// sequential ifs, so a state change made in one block lets a later block for the new state
		/// run in the same frame.
		/// </summary>
		protected override void Update(GameTime gametime)
		{
			// Count down through any timers
			menu.UpdateTimer(gametime);

			// Update Sound Engine
			sound.audio_engine.Update();

			// Update Sound Timers
			sound.Update(gametime);

			// Caps every item count at 50 each frame, after anything that raised it during the
			// previous frame. For example, a count of 57 becomes 50.
			foreach (Item item in items)
			{
				if (item.count > 50)
				{
					item.count = 50;
				}
			}
			#region Trial
			// Runtime the game checks to see if you're in Trial Mode
			trialMode = false;
			// trialMode is worked out again every frame from the gamer services Guide. The Start
			// screen shows a notice while it is set.
			if (Guide.IsTrialMode)
			{
				trialMode = true;
			}
			#endregion

			#region Storage
			// Once past the press-start screen, a device that reports itself disconnected brings
			// up the device prompt again. It also moves the save menu or the title's load screen
			// back to its hub, the same recovery the storage event handlers use.
			if (currentState != CurrentState.Start)
			{
				if (deviceManager.Device != null)
				{
					if (!deviceManager.Device.IsConnected)
					{
						deviceManager.PromptForDevice();

						if (currentState == CurrentState.Menu && menu.currentState == Menu.CurrentState.Save)
						{
							menu.currentState = Menu.CurrentState.Hub;
						}
						if (currentState == CurrentState.Title && title.currentState == Title.CurrentState.Loading)
						{
							title.currentState = Title.CurrentState.Hub;
						}
					}
				}
			}
			#endregion
			#region Expanded Controller Input
			// Get Keyboard State
			KeyboardState keyB = Keyboard.GetState();
			// Get/Set GamePad First State
			GamePadState pad = GamePad.GetState(PlayerIndex.One);

			// Counts the F1 delay down by the elapsed milliseconds and clamps it at zero, so the
			// equality tests below can match.
			if (fullscreenTimer > 0)
			{
				fullscreenTimer -= gametime.ElapsedGameTime.Milliseconds;
				if (fullscreenTimer <= 0)
				{
					fullscreenTimer = 0;
				}
			}

			// F1 toggles full screen. The first branch sets the timer to 300, so the second
			// branch, which needs a zero timer, cannot undo the change in the same frame. While F1
			// is held, nothing changes until 300 ms have passed; then it toggles again.
			if (keyB.IsKeyDown(Keys.F1))
			{

				if (graphics.IsFullScreen == false && fullscreenTimer == 0)
				{
					graphics.IsFullScreen = true;
					fullscreenTimer = 300;
				}

				if (graphics.IsFullScreen == true && fullscreenTimer==0)
				{
					graphics.IsFullScreen = false;
					fullscreenTimer = 300;
				}

				// ApplyChanges runs on every frame F1 is down, even when the timer blocked both
				// branches.
				graphics.ApplyChanges();
			}

			// Player One Controls
			if (currentState != CurrentState.Start)
			{
				// After the Start press, the pad of the player who pressed Start is read. Before
				// it, pad still holds player one's state.
				pad = GamePad.GetState(pIndex);
			}

			// Check For Initial Input From Player
			if (currentState == CurrentState.Start)
			{
				KeyboardState key = Keyboard.GetState();
				// Space on the keyboard, or Start on any of the four pads, leaves the press-start
				// screen.
				if (key.IsKeyDown(Keys.Space) ||
					GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
				{
					// Each later check overwrites the earlier ones, so if several pads press Start
					// at once the highest-numbered pad becomes pIndex. A keyboard press alone
					// leaves pIndex at its default, PlayerIndex.One.
					if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
					{
						pIndex = PlayerIndex.One;
					}

					if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
					{
						pIndex = PlayerIndex.Two;
					}

					if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
					{
						pIndex = PlayerIndex.Three;
					}

					if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
					{
						pIndex = PlayerIndex.Four;
					}

					#region Storage
					// Prompt player for Save Storage Device, Ready load/save menu!
					deviceManager.PlayerToPrompt = pIndex;
					// The device chooser is shown to that same player, so the title's load option
					// and the menu's save option have a device to use.
					deviceManager.PromptForDevice();
					#endregion

					// The opening music starts as the game moves to the title. The new-game and
					// load branches below replace it.
					sound.PlayMusic("Opening");

					currentState = CurrentState.Title;
				}
			}

			// Runtime on Title Screen
			if (currentState == CurrentState.Title)
			{
				// The title's own update handles cursor movement and the save-slot and difficulty
				// screens, with storage and sound passed in.
				title.Update(gametime, pIndex, system, ref container, deviceManager, sound);

				// Determine if the player would like to quit the game.
				if (title.currentState == Title.CurrentState.Hub && title.pos.Y == 2)
				{
					// Row 2 of the title hub is the quit option. Enter or A there ends the
					// program.
					if (keyB.IsKeyDown(Keys.Enter) || pad.IsButtonDown(Buttons.A))
					{
						Exit();
					}
				}

				// Select menu option
				if (title.timer == 0)
				{
					// Selections count only after the title's own input timer has run out. Space
					// or A then confirms either a save slot or a difficulty.
					if (keyB.IsKeyDown(Keys.Space) || pad.IsButtonDown(Buttons.A))
					{
						// Load Saved Game
						if (title.currentState == Title.CurrentState.Loading)
						{
							// The title's cursor row is passed in as the save slot. LoadGame fills
							// the map, player, inventories, flags and gold from storage. Textures
							// are then reloaded, and the saved map is loaded again by name so its
							// tiles and NPCs are rebuilt.
							try
							{
								#region Storage
								// Load all game elements
								system.LoadGame((int)title.pos.Y, map, ref player, items, ref weapons, ref magicks, ref quests, ref locations, menu, ref container, deviceManager, sound, ref eventHandles);
								player.attackTimer = 300;

								// Load Player, Weapons, Magick to Battle
								LoadPlayer();
								LoadWeapons();
								LoadMagicks();
								// firstLoadDone is still false during this LoadMap call. It
								// therefore neither restores stored NPC data nor shows a load
								// screen, and the saved scene positions are applied by index just
								// below.
								LoadMap(map.name, map.hasEncounters);

								// Grant Permission Load Npcs
								firstLoadDone = true;

								// Load Npc Scene Data
								for (int i = 0; i < map.npcs.Count; i++)
								{
									// Each NPC takes the scene position stored at its own index in
									// npcSceneData. A missing or unparsable entry leaves that
									// NPC's value unchanged.
									try
									{
										map.npcs[i].scenePlace = int.Parse(system.npcSceneData[i]);
									}
									catch { }
								}
								#endregion

								// On success the title is moved back to its hub for the next
								// visit, and play continues in Explore.
								title.currentState = Title.CurrentState.Hub;
								currentState = CurrentState.Explore;
							}
							catch 
							{
								// Any failure resets the game through LoadContent and moves the
								// title back to its hub. LoadContent's map load enters a
								// transition whose saved state is Title, so the player returns to
								// the title screen.
								firstLoadDone = false;
								LoadContent();
								title.currentState = Title.CurrentState.Hub;
							}
						}

						// New Game
						if (title.currentState == Title.CurrentState.SelectDifficulty)
						{
							// A new game clears stored NPC data, lets later map loads store and
							// restore NPC data, equips the two starting weapons and reloads the
							// player's textures.
							try
							{
								#region Storage
								// Clear NPC Data For New Game
								system.ClearNpcData(deviceManager, ref container);

								// Give Permission To Load And Set NPC Data
								firstLoadDone = true;

								player.weapons[0] = new Weapon("Osmond's Sword");
								player.weapons[1] = new Weapon("Short Bow");
								LoadPlayer();
								#endregion

								// Music and the wind background sound start before the prologue
								// credits.
								sound.PlayMusic("Lonely Night");
								sound.PlayBGSound("weather_wind");
								// Explore is set first, and LoadCredits then replaces it with
								// Credits. When the prologue credits finish, the Credits block
								// sends the player to name selection.
								currentState = CurrentState.Explore;

								LoadCredits("Prologue");

							}
							catch
							{
								// The same recovery as a failed load: the game is reset and the
								// title returns to its hub.
								firstLoadDone = false;
								LoadContent();
								title.currentState = Title.CurrentState.Hub;
							}
						}
					}
				}
			}
			#endregion

			#region Game
			// Runtime in game
			if (currentState == CurrentState.Explore)
			{
				// Detect Random Encounters in specific maps
				if (!scene.on || (scene.on ==  true && currentState != CurrentState.Explore))
				{
					// Inside the Explore block, the second half of each of these two conditions is
					// always false. Random encounters are therefore checked only while no scene
					// and no choice is active.
					if (!choice.on || (choice.on == true && currentState != CurrentState.Explore))
					{
						if (map.hasEncounters == true)
						{
							// The encounter clock runs only while the player's animation name
							// contains Walk or Run, so standing still never starts a battle.
							if (player.currentAnimation.Contains("Walk") || player.currentAnimation.Contains("Run"))
							{
								// battleTimer counts down in milliseconds and is clamped at zero.
								// At zero, one roll of map.rand.Next(50) is made: a 0, which is
								// one chance in 50, starts an escapable battle. The timer is then
								// reset to 120, so roughly every 120 ms of movement gives a 2
								// percent chance.
								map.battleTimer -= gametime.ElapsedGameTime.Milliseconds;
								if (map.battleTimer <= 0)
								{
									map.battleTimer = 0;
								}
								if (map.battleTimer == 0)
								{
									int i = map.rand.Next(50);
									if (i == 0)
									{
										LoadBattle(false);
									}
									map.battleTimer = 120;
								}
							}
						}
					}
				}
			}

			// Runtime in game
			if (currentState == CurrentState.Explore || currentState == CurrentState.Battle)
			{
				// In Explore the player moves only while no scene or choice is active. In Battle
				// the second half of the test is true, so the player keeps updating even if a
				// scene is marked on.
				if (!scene.on || (scene.on == true && currentState != CurrentState.Explore))
				{
					if (!choice.on || (choice.on == true && currentState != CurrentState.Explore))
					{
						// Gold is passed by reference, so gains and costs inside the player's
						// update change menu.gold directly.
						player.Update(gametime, pIndex, map, ref scene, sound, items, magicks, ref menu.gold);
					}
				}

				if (scene.on == true)
				{
					// While the current scene phase is a MovePlayer step, the scene moves the
					// player instead of input.
					if (scene.header[scene.phase] == "MovePlayer")
					{
						player.UpdateScene(gametime, ref scene);
					}
				}

				// Stats, camera and map update on every Explore and Battle frame, with or without
				// a scene. The camera follows player.pos, and the map also receives whether a
				// scene or choice is showing.
				player.UpdateStats();
				camera.Update(player.pos, map);
				map.Update(gametime, camera, player, scene.on, choice.on);

				// Health at or below zero ends play. The GameOver block waits for Back or Start to
				// reset the game.
				if (player.hp <= 0)
				{
					currentState = CurrentState.GameOver;
				}

				// Load Enemy textures and coordinates for battle
				foreach (Enemy enemy in map.enemies)
				{
					// Any enemy that still has no texture gets its own texture and its first
					// weapon's texture. It is then placed at a random spot up to 320 pixels left
					// or right and 240 up or down from the player, and placed again until it is
					// clear of collidable tiles.
					if (enemy.tex == null)
					{
						enemy.tex = battleContent.Load<Texture2D>("Enemies/" + enemy.texPath);
						enemy.weapons[0].tex = battleContent.Load<Texture2D>("Enemies/Weapons/" + enemy.weapons[0].texPath);
						enemy.pos = new Vector2(player.pos.X + map.rand.Next(640) - 320, player.pos.Y + map.rand.Next(480) - 240);

						// Move Enemy If Collision Happens
						// Check if it touches walls
						bool collision = true;
						foreach (Tile collisionTile in map.tiles)
						{
							if (collisionTile.collidable == true)
							{
								if (enemy.collision.Intersects(collisionTile.collision))
								{
									collision = true;
								}
							}
						}
						// Each try picks a new random offset, clamps it inside the map, rebuilds
						// the collision box from the current animation frame and checks it against
						// every collidable tile. The loop ends only when no collidable tile
						// overlaps.
						while (collision == true)
						{
							enemy.pos = new Vector2(player.pos.X + map.rand.Next(640) - 320, player.pos.Y + map.rand.Next(480) - 240);

							// Keep Enemy Inside The Near Map Edges
							if (enemy.pos.X <= enemy.animations[enemy.currentAnimation].result.Width / 2)
								enemy.pos.X = enemy.animations[enemy.currentAnimation].result.Width / 2;

							// Positions are foot points. X is raised to at least half the frame
							// width, and Y to at least the full frame height, so the box, which
							// reaches left by half the width and up by the full height, starts
							// inside the map. For a 48x64 frame, (10,30) becomes (24,64).
							if (enemy.pos.Y <= enemy.animations[enemy.currentAnimation].result.Height)
								enemy.pos.Y = enemy.animations[enemy.currentAnimation].result.Height;

							// Keep Enemy Inside The Far Map Edges
							if (enemy.pos.X >= map.size.X - (enemy.animations[enemy.currentAnimation].result.Width / 2))
								enemy.pos.X = map.size.X - (enemy.animations[enemy.currentAnimation].result.Width / 2);

							// At the far edges, X is held to at most the map width minus half the
							// frame, and Y to at most the map height.
							if (enemy.pos.Y >= map.size.Y) enemy.pos.Y = map.size.Y;

							// The box runs from X minus half the width to X plus half, and from Y
							// minus the frame height down to Y. For example, a 48x64 frame at
							// (100,200) gives the rectangle (76,136,48,64).
							enemy.collision = new Rectangle(
								(int)enemy.pos.X - enemy.animations[enemy.currentAnimation].result.Width / 2,
								(int)enemy.pos.Y - enemy.animations[enemy.currentAnimation].result.Height,
								enemy.animations[enemy.currentAnimation].result.Width,
								enemy.animations[enemy.currentAnimation].result.Height);

							// Check if it touches walls
							collision = false;
							foreach (Tile collisionTile in map.tiles)
							{
								if (collisionTile.collidable == true)
								{
									if (enemy.collision.Intersects(collisionTile.collision))
									{
										collision = true;
									}
								}
							}
						}
					}
				}
				// These loaders skip anything that already has a texture. Calling them every frame
				// therefore only loads magicks, enemy magicks and map items added since the
				// previous frame.
				LoadEnemyMagicks();
				LoadMagicks();

				LoadMapItems();

				if (currentState == CurrentState.Battle)
				{
					// A flee timer of 5000 or more ends an escapable battle by emptying the enemy
					// list; non-escapable battles ignore it. An empty list, whether the enemies
					// fled or were defeated, plays the music from before the battle again and
					// returns to Explore.
					if (player.battleFleeTimer >= 5000 && battleNonEscapable == false)
					{
						map.enemies = new List<Enemy>();
					}
					if (map.enemies.Count <= 0)
					{
						EndBattle();
						currentState = CurrentState.Explore;
					}
				}

				// Runtime while exploring
				if (currentState == CurrentState.Explore)
				{
					#region Start Button
					// Get Status Report
					if (keyB.IsKeyDown(Keys.M) || pad.IsButtonDown(Buttons.Start))
					{
						// M or Start opens the menu only when no scene or choice is showing. Owned
						// weapons are reloaded first, so any weapon gained since the last load has
						// a texture.
						if (!scene.on && !choice.on)
						{
							currentState = CurrentState.Menu;
							// ReLoad Weapon if New Equipped
							LoadWeapons();
						}
					}
					#endregion

					#region Choice
					// choice.Update runs on every Explore frame. Once a choice reports end while
					// it is still on, its handle and choiceMade, counted from 0, select the
					// outcome below.
					choice.Update(gametime, pIndex);

					if (choice.end)
					{
						if (choice.on)
						{
							if (choice.handle == "Bandit Battle")
							{
								if (choice.choiceMade == 0)
								{
									// Option 0 accepts the challenge and starts an escapable
									// battle.
									LoadBattle(false);
								}
							}
							if (choice.handle == "Bandit Sleep")
							{
								if (choice.choiceMade == 0)
								{
                                    // Sleeping moves the player to the dream map at tile (25,48)
                                    // and starts its scene. LoadMap runs first, because positions
                                    // are tile counts multiplied by the tileSize of the newly
                                    // loaded map.
                                    LoadMap("DreamScape", false);
                                    player.pos = new Vector2(map.tileSize * 25, map.tileSize * 48);
                                    scene = new Scene("Premonition");
								}
							}
							if (choice.handle == "Sorceress Wish")
							{
								// Either of the two options leads to the same scene.
								if (choice.choiceMade == 0 || choice.choiceMade == 1)
								{
									scene = new Scene("Battle Of Choice");
								}
							}
							if (choice.handle == "Guild Choice")
							{
								if (choice.choiceMade == 0)
								{
									// Guild rank sets the size of the quest board. Ranks 0 to 4
									// get 7 quests, 5 to 11 get 16, and 12 and above get all 25;
									// each list extends the one before. A negative rank opens no
									// board, and the state stays Explore.
									if (menu.guildRank >= 0 && menu.guildRank < 5)
									{
										// The quest-board shop receives quests by reference, so
										// quests taken from it end up in the shared list.
										shop = new TEA.Shop(ref quests, new string[] { "G. Gardener", "B. Gardener", "Bone Finder", "Bow Seeker I", "Sword Seeker I", "Dagger Expert I", "The Mage I"});
										currentState = CurrentState.Shop;
									}
									if (menu.guildRank >= 5 && menu.guildRank < 12)
									{
										shop = new TEA.Shop(ref quests, new string[] { "G. Gardener", "B. Gardener", "Bone Finder", "Bow Seeker I", "Sword Seeker I", "Dagger Expert I", "The Mage I", 
																					   "Sword Seeker II", "G. Gardener II", "B. Gardener II", "Bone Finder II", "Fang Finder", "Fang Finder II", "Skinner", 
																					   "Bow Seeker II", "Dagger Expert II"});
										currentState = CurrentState.Shop;
									}
									if (menu.guildRank >= 12)
									{
										shop = new TEA.Shop(ref quests, new string[] {"G. Gardener", "B. Gardener", "Bone Finder", "Bow Seeker I", "Sword Seeker I", "Dagger Expert I", "The Mage I", 
																					   "Sword Seeker II", "G. Gardener II", "B. Gardener II", "Bone Finder II", "Fang Finder", "Fang Finder II", "Skinner", 
																					   "Bow Seeker II", "Dagger Expert II", "G. Gardener III", "B. Gardener III", "Bone Finder III", "Fang Finder III",
																					   "Bow Seeker III", "Dagger Expert III", "The Mage II", "Sword Seeker III", "The Mage III"});
										currentState = CurrentState.Shop;
									}
								}
								// Options 1 and 2 play explanation scenes in place of the board.
								if (choice.choiceMade == 1)
								{
									scene = new Scene("Guild Rank Explanation");
								}
								if (choice.choiceMade == 2)
								{
									scene = new Scene("Guild Explanation");
								}
							}
							if (choice.handle == "Beggar Secrets")
							{
								if (choice.choiceMade == 0)
								{
									// The three paid secrets cost 1, 5 and 10 gold. Without enough
									// gold, the same refusal scene plays and nothing is charged.
									if(menu.gold>=1)
									{
										scene = new Scene("Unfair Taxes");
										--menu.gold;
									}else
									{
										scene = new Scene("Not Enough Gold");
									}
								}
								if (choice.choiceMade == 1)
								{
									if(menu.gold>=5)
									{
										scene = new Scene("Royal Isolation");
										menu.gold-=5;
									}else
									{
										scene = new Scene("Not Enough Gold");
									}
								}
								if (choice.choiceMade == 2)
								{
									if(menu.gold>=10)
									{
										scene = new Scene("Secret Entrance");
										// Buying the third secret sets flag 3. The sewer entrance
										// warp needs that flag before it checks for the key.
										eventHandles[3] = 1;
										menu.gold-=10;
									}else
									{
										scene = new Scene("Not Enough Gold");
									}
								}
							}
							if (choice.handle == "Giving Beggar")
							{
								if (choice.choiceMade == 0)
								{
									// The player must hold at least two of the pelt item. On
									// success, two pelts are taken, one sewer key is added, and
									// the NPC named LesanUrchin001 moves to scene position 3.
									// Otherwise the refusal scene plays.
									bool has = false;
									foreach (Item item in items)
									{
										if (item.name == "Fox Pelt")
										{
											if (item.count >= 2)
											{
												has = true;

											}
										}
									}
									if (has)
									{
										scene = new Scene("Key To The City");
										foreach (Item item in items)
										{
											if (item.name == "Fox Pelt")
											{
												item.count -= 2;
											}
											if (item.name == "Sewer Key")
											{
												item.count++;
											}
										}
										foreach (Npc npc in map.npcs)
										{
											if (npc.name == "LesanUrchin001")
											{
												npc.scenePlace = 3;
											}
										}
									}
									else
									{
										scene = new Scene("Dont Lie To Me");
									}
								}
							}
							if (choice.handle == "NomadHint")
							{
								// Option 1 plays the hint, moves the NPC named MaracanNoble002 to
								// scene position 1 and unlocks a world map destination. Any other
								// option gets the dismissal scene.
								if (choice.choiceMade == 1)
								{
									scene = new Scene("Thieving Grounds");
									foreach(Npc npc in map.npcs)
									{
										if (npc.name == "MaracanNoble002")
										{
											npc.scenePlace = 1;
										}
									}
									locations.Add(new TEA.Location("Nomad Caverns"));
								}
								else
								{
									scene = new Scene("Be Gone Commoner");
								}
							}
							#region Heart Pieces
							if (choice.handle == "BearOffering")
							{
								if (choice.choiceMade == 0)
								{	
									// Each shrine offering takes five of that shrine's item, adds
									// one fragment, sets the shrine's flag (20, 21 or 22) and
									// starts a non-escapable battle. Without five of the item
									// nothing happens, and the choice simply closes.
									bool offeringMade = false;
									foreach (Item item in items)
									{
										if (item.count >= 5 && item.name == "Gold Medal")
										{
											offeringMade = true;
											item.count -= 5;
										}
									}
									if (offeringMade == true)
									{
										foreach (Item item in items)
										{
											if (item.name == "Fragment A")
											{
												item.count++;
											}
										}
										eventHandles[20] = 1;
										LoadBattle(true);
									}
								}
							}
							if (choice.handle == "BirdOffering")
							{
								if (choice.choiceMade == 0)
								{	
									bool offeringMade = false;
									foreach (Item item in items)
									{
										if (item.count >= 5 && item.name == "Adamant Fang")
										{
											offeringMade = true;
											item.count -= 5;
										}
									}
									if (offeringMade == true)
									{
										foreach (Item item in items)
										{
											if (item.name == "Fragment B")
											{
												item.count++;
											}
										}
										eventHandles[21] = 1;
										LoadBattle(true);
									}
								}
							}
							if (choice.handle == "CatOffering")
							{
								if (choice.choiceMade == 0)
								{	
									bool offeringMade = false;
									foreach (Item item in items)
									{
										if (item.count >= 5 && item.name == "Fox Pelt")
										{
											offeringMade = true;
											item.count -= 5;
										}
									}
									if (offeringMade == true)
									{
										foreach (Item item in items)
										{
											if (item.name == "Fragment C")
											{
												item.count++;
											}
										}
										eventHandles[22] = 1;
										LoadBattle(true);
									}
								}
							}
							#endregion Heart Pieces
							// Clearing on keeps this outcome from running again while end stays
							// set.
							choice.on = false;
						}
					}
					#endregion Choice

					#region Scene
					// Runtime during scenes with options to switch player control over to scene events
					scene.Update(gametime, pIndex, eventHandles, sound);

					// Outcomes run only on a frame where the scene has ended and the flag named by
					// its event_handle_switch is still below 1. Handlers run in file order, and
					// several replace scene, so later handlers in the same pass see the new
					// scene's handle and end flag. The last check resets any scene still marked
					// ended.
					if (scene.end && eventHandles[scene.event_handle_switch] < 1)
					{
						#region Intro Scenes
						if (scene.handle == "Meet Alice")
						{
							if (scene.end)
							{
								// Finishing this scene moves the NPC with the matching name to
								// scene position 1, so talking to it again plays its next scene.
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "JamesConrad")
									{
										npc.scenePlace = 1;
									}
								}
							}
						}
						
						if (scene.handle == "Can You Hear Them")
						{
							if (scene.end)
							{
								// Opens the combat tutorial. When it ends, the Tutorial block
								// starts a non-escapable battle and then the follow-up scene.
								LoadTutorial("Combat Basics");
							}
						}

						if (scene.handle == "New Allies")
						{
							if (scene.end)
							{
								// The battle starts and the next scene is queued in the same
								// frame. Scenes update only in Explore, so the queued scene plays
								// after the battle returns there.
								LoadBattle(true);
								scene = new Scene("Taken Captive");
							}
						}

						if (scene.handle == "Taken Captive")
						{
							if (scene.end)
							{
								// After the capture, the player wakes in the camp's north sector
								// at tile (25,2), and the next scene and music start.
								LoadMap("BanditCamp_NorthSector", false);
								player.pos = new Vector2(map.tileSize * 25, map.tileSize * 2);
								scene = new Scene("Take A Rest");
								sound.PlayMusic("Solitude");
							}
						}

						if (scene.handle == "Wanna Battle")
						{
							if (scene.end)
							{
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "BattleBandit")
									{
										npc.scenePlace = 1;
									}
								}
							}
						}

						if (scene.handle == "Lets Battle")
						{
							if (scene.end)
							{
								// Choices are shown at pixel (32,320) with up to three labels. The
								// last argument is how many labels are used, and an empty label
								// fills the unused third slot.
								choice = new Choice(new Vector2(32, 320), "Bandit Battle", "Yes", "No", "", 2);
							}
						}

						if (scene.handle == "DreamCrystal001")
						{
							if (scene.end)
							{
								// The dream crystal moves the player into the second prison tent
								// and starts the next scene there.
								LoadMap("BanditCamp_PrisonTentB", false);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize);

								scene = new Scene("Troubling Events");
								sound.PlayMusic("Sorcery");
							}
						}

						if (scene.handle=="I Have Come For You")
						{
							if (scene.end)
							{
								// Both options of this choice lead to the same battle scene,
								// handled under "Sorceress Wish".
								choice = new Choice(new Vector2(32, 320), "Sorceress Wish", "If it will spare lives", "Eat those words", "", 2);
							}
						}

						if (scene.handle == "Battle Of Choice")
						{
							if (scene.end)
							{
								LoadBattle(true);
								scene = new Scene("See You Next Time");
							}
						}

						if (scene.handle == "See You Next Time")
						{
							if (scene.end)
							{
								// After the battle the player wakes in the castle room. The
								// credits run first, and the awakening scene waits until Explore
								// resumes.
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 3);

								LoadCredits("Awakening Self");
								scene = new Scene("Awakening");
								// Flag 1 becomes 1 here. The report, bed, new mission and world
								// map steps later raise it to 2, 3, 4 and 5.
								eventHandles[1] = 1;
								sound.PlayMusic("Shining Castle");
								sound.StopBGSound();
							}
						}

						if (scene.handle == "Awakening Part Two")
						{
							if (scene.end)
							{
								// Flag 2 lets this cast happen only once. A particle is launched
								// from the player with the selected magick's speed and cast life,
								// and its sound is taken from the shared magicks list at the same
								// index.
								if (eventHandles[2] == 0)
								{
									player.magicks[player.selectedMagick].particles.Add(
									new Particle(player.pos, player.currentAnimation, player.magicks[player.selectedMagick].speed, player.magicks[player.selectedMagick].castLife));

									sound.PlaySfx(magicks[player.selectedMagick].attackSound);

									eventHandles[2] = 1;
									scene = new Scene("Was That Magick");
								}
							}
						}

						if (scene.handle == "Was That Magick")
						{
							if (scene.end)
							{
								// Every player particle is marked done, so the cast effect is gone
								// before the room is loaded again.
								foreach (Magick magick in player.magicks)
								{
									foreach (Particle particle in magick.particles)
									{
										particle.isDone = true;
									}
								}
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 3);
							}
						}

						if (scene.handle == "Keeping Secrets")
						{
							if (scene.end)
							{
								choice = new Choice(new Vector2(32, 320), "Beggar Secrets", "1G", "5G", "10G",  3);
							}
						}

						if (scene.handle == "Sewer Key")
						{
							if (scene.end)
							{
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "LesanUrchin001")
									{
										// Finishing this scene moves the NPC named LesanUrchin001
										// to position 2, so its next talk offers the key exchange.
										npc.scenePlace = 2;
									}
								}
							}
						}

						if (scene.handle == "Give Sewer Key")
						{
							if (scene.end)
							{
								choice = new Choice(new Vector2(32, 320), "Giving Beggar", "Here.", "Not yet", "", 2);
							}
						}

						if (scene.handle == "Seen")
						{
							if (scene.end)
							{
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "LesanGuard")
									{
										// The guard NPCs are hidden and replaced by a
										// non-escapable battle against guard enemies.
										npc.isDone = true;
									}
								}
								LoadBattle(true);
							}
						}

						if (scene.handle == "Waking Dream")
						{
							if (scene.end)
							{
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Prince Kardak")
									{
										// The named NPC is hidden for the battle. Flags 7 and 8
										// become 1: flag 7 opens the castle entrance warp and
										// closes the sewer entry, and flag 8 starts the second
										// report cycle.
										npc.isDone = true;
									}
								}
								LoadBattle(true);
								eventHandles[7] = 1;
								eventHandles[8] = 1;
								scene = new Scene("Prince Renewed");
							}
						}

						if (scene.handle == "Prince Renewed")
						{
							if (scene.end)
							{
								// A red transition plays, and the NPC hidden for the battle is
								// shown again before the next scene.
								LoadTransition(0, Color.Red, 3);
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Prince Kardak")
									{
										npc.isDone = false;
									}
								}
								scene = new Scene("In Your Debt");
							}
						}

						if (scene.handle == "In Your Debt")
						{
							if (scene.end)
							{
								// The reward ring is added here and taken back when the second
								// mission report plays.
								item_handler.Add("Seer Ring", 1, items);
								LoadMap("LesanCity_PlazaNorth", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 2);
								sound.PlayMusic("Peoples March");
							}
						}

						if (scene.handle == "DreamCrystal002")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 3);
								scene = new Scene("Woke Up");
							}
						}
						#endregion

						#region Caines Ruins
						if (scene.handle == "Switch CaynRuins")
						{
							if (scene.end)
							{
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Switch CaynRuins")
									{
										npc.isDone = true;
									}
								}

								// The crypt key is spawned only when none is held. LoadMapItems
								// then loads the icon of the new map item.
								bool has = false;
								foreach (Item item in items)
								{
									if (item.name == "Crypt Key" && item.count > 0)
									{
										has = true;
									}
								}
								if (has == false)
								{
									map.SpawnItem("Crypt Key", 100, new Vector2(map.tileSize * 11, map.tileSize * 12));
									LoadMapItems();
								}
							}
						}
						#endregion

						#region Lex Junas Maracas
						if (scene.handle == "An Odd Trinket")
						{
							if (scene.end)
							{
								// Flag 13 is tested for 1 before the 0 branch sets it to 1. The
								// first visit therefore plays only the discovery scene, and later
								// visits play only the short reply.
								if (eventHandles[13] == 1)
								{
									scene = new Scene("Its Nothing");

								}
								if (eventHandles[13] == 0)
								{
									scene = new Scene("Thieves");
									eventHandles[13] = 1;
									locations.Add(new TEA.Location("Port Maracas"));
								}
							}
						}
						#endregion

						#region Nomad
						// NomadHint
						if (scene.handle == "Vile Creatures")
						{
							if (scene.end)
							{
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "MaracanWoman")
									{
										npc.scenePlace = 1;
									}
								}
								// Flag 14 lets the "New Information" scene offer its three-way
								// choice.
								eventHandles[14] = 1;
							}
						}
						if (scene.handle == "New Information")
						{
							if (scene.end)
							{
								if (eventHandles[14] == 1)
								{
									// The choice appears only after flag 14 was set by the earlier
									// scene.
									choice = new Choice(new Vector2(32, 320), "NomadHint", "Bandits?", "Nomads?", "Monsters?", 3);
								}
							}
						}
						if (scene.handle == "Grave Despair")
						{
							if (scene.end)
							{
								LoadBattle(true);
								scene = new Scene("Solemn Offering");
							}
						}
						if (scene.handle == "Solemn Offering")
						{
							if (scene.end)
							{
								// Flag 18 becomes 1, which the next mission report picks up.
								eventHandles[18] = 1;
								item_handler.Add("Illum Scepter", 1, items);
							}
						}
						if (scene.handle == "Secret Meeting")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 4);
								scene = new Scene("Just A Dream");
								// Flag 18 moves to 3, so the next "Give Me Time" and "New Mission"
								// steps can advance it.
								eventHandles[18] = 3;
							}
						}
						#endregion

						#region Heart Pieces
						if (scene.handle == "The Sages")
						{
							if (scene.end)
							{
								// Flag 27 opens the cave entrance warp. The shaman NPC advances
								// only from position 0, so hearing this scene again does not undo
								// a later position.
								eventHandles[27] = 1;
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "TolakShaman")
									{
										if (npc.scenePlace == 0)
										{
											npc.scenePlace = 1;
										}
									}
								}
							}
						}
						if (scene.handle == "Toppling Sages")
						{
							if (scene.end)
							{
								// Counts how many of the three fragment names are held with a
								// count above zero, and only all three pass. Then the fragments
								// are set to zero, one Medallion is added, the shaman moves to
								// position 2, and flag 25 becomes 1.
								bool pass = false;

								int numPieces = 0;
								foreach (Item item in items)
								{
									if (item.count > 0)
									{
										if (item.name == "Fragment A")
										{
											numPieces++;
										}
										if (item.name == "Fragment B")
										{
											numPieces++;
										}
										if (item.name == "Fragment C")
										{
											numPieces++;
										}
									}
								}
								if (numPieces == 3)
								{
									pass = true;
								}

								if (pass == true)
								{
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "TolakShaman")
										{
											npc.scenePlace = 2;
										}
									}
									foreach (Item item in items)
									{
										if (item.name == "Fragment A")
										{
											item.count = 0;
										}
										if (item.name == "Fragment B")
										{
											item.count = 0;
										}
										if (item.name == "Fragment C")
										{
											item.count = 0;
										}
										if (item.name == "Medallion")
										{
											item.count++;
										}
									}
									scene = new Scene("Joining Pieces");
									eventHandles[25] = 1;
								}
							}
						}
						if (scene.handle == "BearShrine")
						{
							if (scene.end)
							{
								// Each shrine offers its choice only while its flag is still 0, so
								// a shrine that already received an offering stays quiet.
								if (eventHandles[20] == 0)
								{
									scene = new Scene("BearOffering");
								}
							}
						}
						if (scene.handle == "BearOffering")
						{
							if (scene.end)
							{
								choice = new Choice(new Vector2(32, 320), "BearOffering", "Yes", "No", "", 2);
							}
						}
						if (scene.handle == "BirdShrine")
						{
							if (scene.end)
							{
								if (eventHandles[21] == 0)
								{
									scene = new Scene("BirdOffering");
								}
							}
						}
						if (scene.handle == "BirdOffering")
						{
							if (scene.end)
							{
								choice = new Choice(new Vector2(32, 320), "BirdOffering", "Yes", "No", "", 2);
							}
						}
						if (scene.handle == "CatShrine")
						{
							if (scene.end)
							{
								if (eventHandles[22] == 0)
								{
									scene = new Scene("CatOffering");
								}
							}
						}
						if (scene.handle == "CatOffering")
						{
							if (scene.end)
							{
								choice = new Choice(new Vector2(32, 320), "CatOffering", "Yes", "No", "", 2);
							}
						}
						if (scene.handle == "DreamCrystal003")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 3);
							}
						}
						if (scene.handle == "Final Mission")
						{
							if (scene.end)
							{
								LoadTransition(0, Color.Violet, 2);

								// The new NPC has no texture yet, so every NPC without one gets
								// its texture from mapContent.
								map.npcs.Add(new Npc("Sorceress002", new Vector2(map.tileSize * 5, map.tileSize * 4), map.tileSize));
								foreach (Npc npc in map.npcs)
								{
									if (npc.tex == null)
									{
										npc.tex = mapContent.Load<Texture2D>("Npcs/" + npc.texPath);
									}
								}

								scene = new Scene("Master Plan");
								sound.PlayMusic("Sorcery");
							}
						}

						if (scene.handle == "Master Plan")
						{
							if (scene.end)
							{
								// The player's own magick list is replaced with an empty one
								// before the battle. The shared magicks list stays as it is.
								player.magicks = new List<Magick>();

								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Sorceress002")
									{
										// The NPC is hidden while the non-escapable battle runs,
										// and shown again by "Sorceress Renewed".
										npc.isDone = true;
									}
								}
								LoadBattle(true);
								scene = new Scene("Sorceress Renewed");
							}
						}

						if (scene.handle == "Sorceress Renewed")
						{
							if (scene.end)
							{
								LoadTransition(0, Color.Violet, 3);
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Sorceress002")
									{
										npc.isDone = false;
									}
								}
								scene = new Scene("Blown Away");
							}
						}

						if (scene.handle == "Blown Away")
						{
							if (scene.end)
							{
								// Each step of this sequence plays a coloured transition before
								// starting the next scene.
								LoadTransition(0, Color.Green, 6);
								scene = new Scene("What Is This Power");
							}
						}

						if (scene.handle == "What Is This Power")
						{
							if (scene.end)
							{
								LoadTransition(0, Color.Violet, 2);

								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Sorceress002")
									{
										npc.isDone = true;
									}
								}

								scene = new Scene("After Glow");
								sound.PlayMusic("Shining Castle");
							}
						}

						if (scene.handle == "Vessel")
						{
							if (scene.end)
							{
								// Flag 26 is tested for 0 before 2, so one finished scene moves it
								// at most one step: 0 to 1 shows the empty vessel, and 2 to 3
								// grants the three key items. The meeting scene below moves it
								// from 1 to 2, and from 3 to 4.
								if (eventHandles[26] == 0)
								{
									scene = new Scene("Empty Vessel");
									eventHandles[26] = 1;
								}
								if (eventHandles[26] == 2)
								{
									eventHandles[26] = 3;
									scene = new Scene("Grab The Jewels");
									item_handler.Add("Medallion", 1, items);
									item_handler.Add("Seer Ring", 1, items);
									item_handler.Add("Illum Scepter", 1, items);
								}
							}
						}

						if (scene.handle == "Meet Kardak")
						{
							if (scene.end)
							{
								// Values of flag 26 other than 1 and 3 leave the meeting scene
								// without a follow-up.
								switch (eventHandles[26])
								{
									case 1:
										scene = new Scene("Tools We Will Need");
										eventHandles[26] = 2;
										break;
									case 3:
										eventHandles[26] = 4;
										scene = new Scene("Open The Gate");
										// Adding -1 of each item takes back the three items
										// granted at step 3.
										item_handler.Add("Medallion", -1, items);
										item_handler.Add("Seer Ring", -1, items);
										item_handler.Add("Illum Scepter", -1, items);
										break;
								}
							}
						}

						if (scene.handle == "Open The Gate")
						{
							if (scene.end)
							{
								// The gate warp is added as an NPC at tile (5,8) and gets its
								// texture directly, because LoadMap has already run for this map.
								map.npcs.Add(new Npc("Warp EndlessAbyss_Entrance_West", new Vector2(map.tileSize * 5, map.tileSize * 8), map.tileSize));
								map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
								scene = new Scene("The Gate Is Open");

								LoadTransition(0, Color.Green, 2);
							}
						}

						if (scene.handle == "Isaac Dead")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize * 5);
								scene = new Scene("New Beginnings");
								LoadCredits("Epilogue");
								// Flag 28 reaches 3 at the end of the final sequence.
								eventHandles[28] = 3;
								sound.PlayMusic("Closing Dream");
							}
						}

						if (scene.handle == "New Beginnings")
						{
							if (scene.end)
							{
								// LoadContent resets all game state here, and the end credits then
								// run. When they finish, the Credits block resets once more and
								// returns to the press-start screen.
								LoadContent();
								firstLoadDone = false;
								LoadCredits("End Credits");
							}
						}
						#endregion
						#region Combat Basics
						if (scene.handle == "Fight Or Flee")
						{
							if (scene.end)
							{
								// After the combat tutorial's battle, the player goes to the
								// winding path with random encounters on.
								LoadMap("Seaplains_WindingPath", true);
								player.pos = new Vector2(map.tileSize * 49, map.tileSize * 12);
							}
						}
						#endregion
						#region Final Battle
						if (scene.handle == "Penultimate Battle")
						{
							if (scene.end)
							{
								// Each final battle is non-escapable, hides the matching NPC and
								// queues the next scene for when Explore resumes.
								LoadBattle(true);
								scene = new Scene("Wary Of Death");

								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Sorceress002")
									{
										npc.isDone = true;
									}
								}
							}
						}

						if (scene.handle == "Ultimate Battle")
						{
							if (scene.end)
							{
								LoadBattle(true);
								scene = new Scene("Isaac Dead");

								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Isaac")
									{
										npc.isDone = true;
									}
								}
							}
						}

						#endregion
						#region WarpScene
						// Ignore enter zones for several warps
						if (scene.handle != null)
						{
							// Any finished scene whose handle starts with Warp is a map exit.
							// attackTimer is set to 300, and every weapon and weapon-particle
							// collision box is set to zero size, so no hit box from the old map
							// carries over to the new position.
							if (scene.handle.StartsWith("Warp") && scene.end)
							{
								player.attackTimer = 300;

								foreach (Weapon weapon in player.weapons)
								{
									weapon.attackCollision = new Rectangle(0, 0, 0, 0);

									foreach (Particle particle in weapon.particles)
										particle.collision = new Rectangle(0, 0, 0, 0);
								}
							}
						}
						#region Seaplains
						if (scene.handle == "Warp Seaplains_TroddenPath_East")
						{
							if (scene.end)
							{
								// Warp handlers load a map by name, with its random-encounter
								// flag, then set the player's pixel position from tile
								// coordinates. LoadMap must come first, because tileSize is read
								// from the map it creates.
								LoadMap("Seaplains_TroddenPath", true);
								player.pos = new Vector2(map.tileSize * 48, map.tileSize * 12);
							}
						}
						if (scene.handle == "Warp Seaplains_WindingPath_West")
						{
							if (scene.end)
							{
								LoadMap("Seaplains_WindingPath", true);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 12);
							}
						}
						if (scene.handle == "Warp Seaplains_DestroyedPath_North")
						{
							if (scene.end)
							{
								LoadMap("Seaplains_DestroyedPath", true);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 2);
							}
						}
						if (scene.handle == "Warp Seaplains_TroddenPath_South")
						{
							if (scene.end)
							{
								LoadMap("Seaplains_TroddenPath", true);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 23);
							}
						}
						if (scene.handle == "Warp BanditCamp_Outskirts_North")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_Outskirts", false);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 2);

								// Arriving at the outskirts starts the story scene there at once.
								scene = new Scene("New Allies");
							}
						}
						if (scene.handle == "Warp BanditCamp_SouthSector_North")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_SouthSector", false);
								player.pos = new Vector2(map.tileSize * 25, map.tileSize * 2);
							}
						}
						if (scene.handle == "Warp BanditCamp_NorthSector_South")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_NorthSector", false);
								player.pos = new Vector2(map.tileSize * 25, map.tileSize * 28);
							}
						}
						if (scene.handle == "Warp BanditCamp_PrisonTent")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_PrisonTent", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 6);
							}
						}
						if (scene.handle == "Warp BanditCamp_OutsidePrisonTent")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_SouthSector", false);
								player.pos = new Vector2(map.tileSize * 43, map.tileSize * 23);
							}
						}
						if (scene.handle == "Warp BanditCamp_SouthSector_NorthB")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_SouthSectorB", false);
								player.pos = new Vector2(map.tileSize * 25, map.tileSize * 2);
							}
						}
						if (scene.handle == "Warp BanditCamp_NorthSector_SouthB")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_NorthSectorB", false);
								player.pos = new Vector2(map.tileSize * 25, map.tileSize * 28);
							}
						}
						if (scene.handle == "Warp BanditCamp_PrisonTentB")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_PrisonTentB", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 6);
							}
						}
						if (scene.handle == "Warp BanditCamp_OutsidePrisonTentB")
						{
							if (scene.end)
							{
								LoadMap("BanditCamp_SouthSectorB", false);
								player.pos = new Vector2(map.tileSize * 43, map.tileSize * 23);
							}
						}
						#endregion
						#region Junas Castle
						if (scene.handle == "Warp JunasCastle_OutsidePlayersRoom")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_Barracks", false);
								player.pos = new Vector2(map.tileSize * 20, map.tileSize * 5);
							}
						}
						if (scene.handle == "Warp JunasCastle_PlayersRoom_South")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_PlayersRoom", false);
								player.pos = new Vector2(map.tileSize * 6, map.tileSize * 8);
							}
						}
						if (scene.handle == "Warp JunasCastle_DiningHall_West")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_DiningHall", false);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 10);
							}
						}
						if (scene.handle == "Warp JunasCastle_Barracks_East")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_Barracks", false);
								player.pos = new Vector2(map.tileSize * 48, map.tileSize * 8);
							}
						}
						if (scene.handle == "Warp JunasCastle_ThroneRoom_West")
						{
							if (scene.end)
							{
								// Flag 19, set by the bed scene, turns this warp into the night
								// meeting scene in place of entering the throne room. The flag is
								// cleared, so the next use enters normally.
								if (eventHandles[19] == 0)
								{
									LoadMap("JunasCastle_ThroneRoom", false);
									player.pos = new Vector2(map.tileSize * 2, map.tileSize * 7);
								}
								if (eventHandles[19] == 1)
								{
									eventHandles[19] = 0;
									scene = new Scene("Secret Meeting");
								}
							}
						}
						if (scene.handle == "Warp JunasCastle_DiningHall_East")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_DiningHall", false);
								player.pos = new Vector2(map.tileSize * 28, map.tileSize * 10);
							}
						}
						if (scene.handle == "Warp JunasCastle_TrainingYard_West")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_TrainingYard", false);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 7);
							}
						}
						if (scene.handle == "Warp JunasVillage_CastleEntrance_North")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_CastleEntrance", false);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize * 4);
							}
						}
						if (scene.handle == "Warp JunasCastle_ThroneRoom_East")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_ThroneRoom", false);
								player.pos = new Vector2(map.tileSize * 8, map.tileSize * 7);
							}
						}
						if (scene.handle == "Warp JunasCastle_ThroneRoom_South")
						{
							if (scene.end)
							{
								LoadMap("JunasCastle_ThroneRoom", false);
								player.pos = new Vector2(map.tileSize * 6, map.tileSize * 13);
							}
						}
						if (scene.handle == "Warp JunasVillage_Plaza_North")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_Plaza", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 2);
							}
						}
						if (scene.handle == "Warp JunasVillage_CastleEntrance_South")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_CastleEntrance", false);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize * 13);
							}
						}
						if (scene.handle == "Warp JunasVillage_HutA_South")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_HutA", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}
						if (scene.handle == "Warp JunasVillage_OutsideHutA")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_Plaza", false);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 10);
							}
						}
						if (scene.handle == "Warp JunasVillage_HutB_South")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_HutB", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}
						if (scene.handle == "Warp JunasVillage_OutsideHutB")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_Plaza", false);
								player.pos = new Vector2(map.tileSize * 17, map.tileSize * 15);
							}
						}
						if (scene.handle == "Warp JunasVillage_HutC_South")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_HutC", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}
						if (scene.handle == "Warp JunasVillage_OutsideHutC")
						{
							if (scene.end)
							{
								LoadMap("JunasVillage_Plaza", false);
								player.pos = new Vector2(map.tileSize * 13, map.tileSize * 7);
							}
						}
						#endregion
						#region Aurora Pass
						if (scene.handle == "Warp AuroraPass_FrozenPath_North")
						{
							if (scene.end)
							{
								// Aurora Pass maps are loaded with random encounters on, so
								// LoadBattle's Aurora Pass groups can appear there.
								LoadMap("AuroraPass_FrozenPath", true);

								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 2);
							}
						}

						if (scene.handle == "Warp AuroraPass_DropSlope_South")
						{
							if (scene.end)
							{
								LoadMap("AuroraPass_DropSlope", true);

								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 48);
							}
						}

						if (scene.handle == "Warp AuroraPass_BlindingJunction_North")
						{
							if (scene.end)
							{
								LoadMap("AuroraPass_BlindingJunction", true);

								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 2);
							}
						}

						if (scene.handle == "Warp AuroraPass_FrozenPath_South")
						{
							if (scene.end)
							{
								LoadMap("AuroraPass_FrozenPath", true);

								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 48);
							}
						}
						#endregion
						#region Republic of Lesan
						#region Plaza
						if (scene.handle == "Warp LesanCity_Plaza_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Plaza", false);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 23);
							}
						}

						if (scene.handle == "Warp LesanCity_PlazaNorth_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_PlazaNorth", false);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 23);
							}
						}

						if (scene.handle == "Warp LesanCity_HutA_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_HutA", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LesanCity_OutsideHutA")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Plaza", false);
								player.pos = new Vector2(map.tileSize * 7, map.tileSize * 12);
							}
						}

						if (scene.handle == "Warp LesanCity_HutB_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_HutB", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LesanCity_OutsideHutB")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Plaza", false);
								player.pos = new Vector2(map.tileSize * 21, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp LesanCity_Gates_North")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Gates", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 4);
							}
						}

						if (scene.handle == "Warp LesanCity_CastleEntrance_South")
						{
							// This entrance works only after flag 7 is 1, and it leads to the
							// prince's chambers. LoadMap has just replaced map with a new object,
							// so when flag 26 is 4 the gate warp NPC is added again here.
							if (scene.end && eventHandles[7] == 1)
							{
								LoadMap("LesanCastle_PrinceChambers", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 18);
								sound.PlayMusic("Crimson Castle");
								if (eventHandles[26] == 4)
								{
									map.npcs.Add(new Npc("Warp EndlessAbyss_Entrance_West", new Vector2(map.tileSize * 5, map.tileSize * 8), map.tileSize));
									map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
								}
							}
						}

						if (scene.handle == "Warp LesanCity_HutC_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_HutC", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LesanCity_OutsideHutC")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_PlazaNorth", false);
								player.pos = new Vector2(map.tileSize * 17, map.tileSize * 12);
							}
						}

						if (scene.handle == "Warp LesanCity_HutD_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_HutD", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LesanCity_OutsideHutD")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_PlazaNorth", false);
								player.pos = new Vector2(map.tileSize * 3, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp LesanCity_Slums_West")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Slums", false);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 10);

								// A pattern used by several warps: the scene plays on the first
								// arrival, and its flag (here 4) is set to 1 so that it never
								// plays again.
								if (eventHandles[4] == 0)
								{
									scene = new Scene("Something Off");
									eventHandles[4] = 1;
								}

							}
						}

						if (scene.handle == "Warp LesanCity_Plaza_North")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Plaza", false);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 2);
							}
						}

						if (scene.handle == "Warp LesanCity_HutE_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_HutE", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LesanCity_OutsideHutE")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Slums", false);
								player.pos = new Vector2(map.tileSize * 7, map.tileSize * 9);
							}
						}

						if (scene.handle == "Warp LesanCity_HutF_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_HutF", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LesanCity_OutsideHutF")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Slums", false);
								player.pos = new Vector2(map.tileSize * 45, map.tileSize * 11);
							}
						}

						if (scene.handle == "Warp LesanCity_PlazaNorth_East")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_PlazaNorth", false);
								player.pos = new Vector2(map.tileSize * 23, map.tileSize * 12);
							}
						}

						if (scene.handle == "Warp LesanSewers_Entrance_East")
						{
							// The sewer entrance needs flag 3. Without a sewer key, the locked
							// scene plays and the NPC named LesanUrchin001 moves from position 0
							// to 1. With a key, the entrance opens only while flag 7 is still 0.
							if (scene.end && eventHandles[3] == 1)
							{
								bool has = false;
								foreach (Item item in items)
								{
									if (item.name == "Sewer Key" && item.count > 0)
									{
										has = true;
									}
								}
								if (has == false)
								{
									scene = new Scene("Its Locked");
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "LesanUrchin001" && npc.scenePlace == 0)
										{
											npc.scenePlace = 1;
										}
									}
								}
								if (has == true && eventHandles[7] == 0)
								{
									LoadMap("LesanSewers_Entrance", true);
									player.pos = new Vector2(map.tileSize * 23, map.tileSize * 6);
									sound.PlayMusic("Beneath The Lights");
								}

							}
						}

						if (scene.handle == "Warp LesanCity_OutsideSewers")
						{
							if (scene.end)
							{
								LoadMap("LesanCity_Slums", false);
								player.pos = new Vector2(map.tileSize * 35, map.tileSize * 3);
								sound.PlayMusic("Peoples March");
							}
						}

						if (scene.handle == "Warp LesanSewers_Undergrowth_East")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_Undergrowth", true);
								player.pos = new Vector2(map.tileSize * 23, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp LesanSewers_Entrance_West")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_Entrance", true);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp LesanSewers_Junction_East")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_Junction", true);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp LesanSewers_DeadEnd_East")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_DeadEnd", true);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 4);
							}
						}

						if (scene.handle == "Warp LesanSewers_Undergrowth_West")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_Undergrowth", true);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp LesanCastle_Cellar_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_Cellar", false);
								player.pos = new Vector2(map.tileSize * 3, map.tileSize * 6);
								sound.PlayMusic("Crimson Castle");
							}
						}

						if (scene.handle == "Warp LesanSewers_Junction_West")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_Junction", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 4);
							}
						}

						if (scene.handle == "Warp LesanSewers_Junction_North")
						{
							if (scene.end)
							{
								LoadMap("LesanSewers_Junction", true);
								player.pos = new Vector2(map.tileSize * 6, map.tileSize * 5);
								sound.PlayMusic("Beneath The Lights");
							}
						}

						if (scene.handle == "Warp LesanCastle_Dungeon_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_Dungeon", false);
								player.pos = new Vector2(map.tileSize * 42, map.tileSize * 13);
							}
						}

						if (scene.handle == "Warp LesanCastle_Cellar_North")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_Cellar", false);
								player.pos = new Vector2(map.tileSize * 3, map.tileSize * 2);
							}
						}

						if (scene.handle == "Warp LesanCastle_GuardRoom_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_GuardRoom", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 13);

								// On the first entry, while flag 5 is 0, three guard NPCs are
								// added at tiles (3,4), (5,5) and (7,4), given textures, and the
								// spotted scene starts.
								if (eventHandles[5] == 0)
								{
									map.npcs.Add(new Npc("LesanGuard", new Vector2(3 * map.tileSize, 4 * map.tileSize), map.tileSize));
									map.npcs.Add(new Npc("LesanGuard", new Vector2(5 * map.tileSize, 5 * map.tileSize), map.tileSize));
									map.npcs.Add(new Npc("LesanGuard", new Vector2(7 * map.tileSize, 4 * map.tileSize), map.tileSize));

									foreach (Npc npc in map.npcs)
									{
										if (npc.tex == null)
										{
											npc.tex = mapContent.Load<Texture2D>("Npcs/" + npc.texPath);
										}
									}

									scene = new Scene("Seen");

									eventHandles[5] = 1;
								}
							}
						}

						if (scene.handle == "Warp LesanCastle_Dungeon_North")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_Dungeon", false);
								player.pos = new Vector2(map.tileSize * 7, map.tileSize * 5);
							}
						}

						if (scene.handle == "Warp LesanCastle_Courtyard_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_Courtyard", true);
								player.pos = new Vector2(map.tileSize * 15, map.tileSize * 28);

								// The courtyard scene plays once, guarded by flag 6.
								if (eventHandles[6] == 0)
								{
									scene = new Scene("One Of These Rooms");
									eventHandles[6] = 1;
								}
							}
						}

						if (scene.handle == "Warp LesanCastle_GuardRoom_North")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_GuardRoom", true);
								player.pos = new Vector2(map.tileSize * 3, map.tileSize * 1);
							}
						}

						if (scene.handle == "Warp LesanCastle_LockedQuarters")
						{
							if (scene.end)
							{
								// The locked quarters never load a map; they only play the
								// empty-room scene.
								scene = new Scene("Nobody Home");
							}
						}

						if (scene.handle == "Warp LesanCastle_PrinceChambers_South")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_PrinceChambers", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 18);
								scene = new Scene("Waking Dream");
							}
						}

						// The way back out of the chambers acts only once flag 7 is 1.
						if (scene.handle == "Warp LesanCastle_OutsidePrinceChambers" && eventHandles[7] == 1)
						{
							if (scene.end)
							{
								LoadMap("LesanCity_PlazaNorth", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 2);
								sound.PlayMusic("Peoples March");
							}
						}
						#endregion
						#endregion
						#region Locha Chasm
						if (scene.handle == "Warp LochaChasm_WalkWay_East")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_WalkWay", true);
								player.pos = new Vector2(map.tileSize * 28, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LochaChasm_Entrance_West")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_Entrance", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp LochaChasm_WorkArea_South")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_WorkArea", true);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LochaChasm_Junction_East")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_Junction", true);
								player.pos = new Vector2(map.tileSize * 13, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp LochaChasm_DeadEndRoad_South")
						{
							if (scene.end)
							{
								// The road opens only when flag 10 is 1; otherwise a warning scene
								// plays.
								if (eventHandles[10] == 1)
								{
									LoadMap("LochaChasm_DeadEndRoad", true);
									player.pos = new Vector2(map.tileSize * 13, map.tileSize * 8);
								}
								else
								{
									scene = new Scene("Too Dangerous");
								}

							}
						}

						if (scene.handle == "Warp LochaChasm_WalkWay_North")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_WalkWay", true);
								player.pos = new Vector2(map.tileSize * 25, map.tileSize * 1);
							}
						}

						if (scene.handle == "Warp LochaChasm_WalkWay_West")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_WalkWay", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp LochaChasm_DirtDump_North")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_DirtDump", true);
								player.pos = new Vector2(map.tileSize * 3, map.tileSize * 1);
							}
						}

						if (scene.handle == "Warp LochaChasm_Junction_South")
						{
							if (scene.end)
							{
								LoadMap("LochaChasm_Junction", true);
								player.pos = new Vector2(map.tileSize * 7, map.tileSize * 13);
							}
						}
						#endregion
						#region Cayn Ruins
						if (scene.handle == "Warp CaynRuins_EscapePath_West")
						{
							if (scene.end)
							{
								LoadMap("CaynRuins_EscapePath", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 12);
							}
						}

						if (scene.handle == "Warp CaynRuins_Maze_East")
						{
							if (scene.end)
							{
								LoadMap("CaynRuins_Maze", true);
								player.pos = new Vector2(map.tileSize * 28, map.tileSize * 15);
							}
						}

						if (scene.handle == "Warp CaynRuins_Entrance_East")
						{
							if (scene.end)
							{
								LoadMap("CaynRuins_Entrance", true);
								player.pos = new Vector2(map.tileSize * 28, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp CaynRuins_Entrance_West")
						{
							if (scene.end)
							{
								LoadMap("CaynRuins_Entrance", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 22);
							}
						}

						if (scene.handle == "Warp CaynRuins_ThroneRoom_North")
						{
							if (scene.end)
							{
								// The throne room needs a crypt key with a count above zero. The
								// first entry also plays a scene once, guarded by flag 12.
								bool has = false;
								foreach (Item item in items)
								{
									if (item.name == "Crypt Key" && item.count > 0)
									{
										has = true;
									}
								}
								if (has == true)
								{
									LoadMap("CaynRuins_ThroneRoom", false);
									player.pos = new Vector2(map.tileSize * 3, map.tileSize * 2);

									if (eventHandles[12] == 0)
									{
										scene = new Scene("Missing Pieces");
										eventHandles[12] = 1;
									}
								}
								if (has == false)
								{
									scene = new Scene("Its Locked");
								}
							}
						}

						if (scene.handle == "Warp CaynRuins_OutsideThroneRoom")
						{
							if (scene.end)
							{
								LoadMap("CaynRuins_EscapePath", true);
								player.pos = new Vector2(map.tileSize * 2, map.tileSize * 27);
							}
						}
						#endregion
						#region Port Maracas
						if (scene.handle == "Warp PortMaracas_MarketWay_South")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_MarketWay", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 27);
							}
						}

						if (scene.handle == "Warp PortMaracas_Gates_North")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_Gates", false);
								player.pos = new Vector2(map.tileSize * 8, map.tileSize * 4);
							}
						}

						if (scene.handle == "Warp PortMaracas_Docks_South")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_Docks", false);
								player.pos = new Vector2(map.tileSize * 7, map.tileSize * 18);
							}
						}

						if (scene.handle == "Warp PortMaracas_HutA_South")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_HutA", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp PortMaracas_HutB_South")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_HutB", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp PortMaracas_HutC_South")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_HutC", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp PortMaracas_OutsideHutA")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_MarketWay", false);
								player.pos = new Vector2(map.tileSize * 14, map.tileSize * 26);
							}
						}

						if (scene.handle == "Warp PortMaracas_OutsideHutB")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_MarketWay", false);
								player.pos = new Vector2(map.tileSize * 14, map.tileSize * 13);
							}
						}

						if (scene.handle == "Warp PortMaracas_OutsideHutC")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_MarketWay", false);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize * 11);
							}
						}

						if (scene.handle == "Warp PortMaracas_MarketWay_North")
						{
							if (scene.end)
							{
								LoadMap("PortMaracas_MarketWay", false);
								player.pos = new Vector2(map.tileSize * 9, map.tileSize * 1);
							}
						}
						#endregion
						#region Nomad Caverns
						if (scene.handle == "Warp NomadCavern_HighPath_East")
						{
							if (scene.end)
							{
								LoadMap("NomadCavern_HighPath", false);
								player.pos = new Vector2(map.tileSize * 28, map.tileSize * 6);
							}
						}

						if (scene.handle == "Warp NomadCavern_Entrance_West")
						{
							if (scene.end)
							{
								LoadMap("NomadCavern_Entrance", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp NomadCavern_Stash_East")
						{
							if (scene.end)
							{
								LoadMap("NomadCavern_Stash", false);
								player.pos = new Vector2(map.tileSize * 13, map.tileSize * 7);

								// The first arrival at the stash, while flag 17 is 0, plays the
								// scene that leads to its non-escapable battle.
								if (eventHandles[17] == 0)
								{
									scene = new Scene("Grave Despair");
									eventHandles[17] = 1;
								}
							}
						}

						if (scene.handle == "Warp NomadCavern_HighPath_West")
						{
							if (scene.end)
							{
								LoadMap("NomadCavern_HighPath", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 9);
							}
						}
						#endregion
						#region Lalec Rain Forest
						if (scene.handle == "Warp RainForest_WetPath_South")
						{
							if (scene.end)
							{
								LoadMap("RainForest_WetPath", true);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 48);

								// The first arrival on the wet path plays a scene once, guarded by
								// flag 24.
								if (eventHandles[24] == 0)
								{
									scene = new Scene("Treason");
									eventHandles[24] = 1;
								}
							}
						}

						if (scene.handle == "Warp RainForest_Entrance_North")
						{
							if (scene.end)
							{
								LoadMap("RainForest_Entrance", true);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 2);
							}
						}

						if (scene.handle == "Warp RainForest_SignPath_South")
						{
							if (scene.end)
							{
								LoadMap("RainForest_SignPath", true);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 23);
							}
						}

						if (scene.handle == "Warp RainForest_WetPath_North")
						{
							if (scene.end)
							{
								LoadMap("RainForest_WetPath", true);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 2);
							}
						}
						#endregion
						#region Tolak Village
						if (scene.handle == "Warp TolakVillage_HutA_South")
						{
							if (scene.end)
							{
								LoadMap("TolakVillage_HutA", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp TolakVillage_HutB_South")
						{
							if (scene.end)
							{
								LoadMap("TolakVillage_HutB", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp TolakVillage_OutsideHutA")
						{
							if (scene.end)
							{
								LoadMap("TolakVillage_Square", false);
								player.pos = new Vector2(map.tileSize * 3, map.tileSize * 16);
							}
						}

						if (scene.handle == "Warp TolakVillage_OutsideHutB")
						{
							if (scene.end)
							{
								LoadMap("TolakVillage_Square", false);
								player.pos = new Vector2(map.tileSize * 26, map.tileSize * 16);
							}
						}

						if (scene.handle == "Warp TolakCaves_Entrance_East")
						{
							// The cave entrance opens only after flag 27 was set by the sages
							// scene.
							if (scene.end && eventHandles[27]==1)
							{
								LoadMap("TolakCaves_Entrance", true);
								player.pos = new Vector2(map.tileSize * 23, map.tileSize * 5);
							}
						}

						if (scene.handle == "Warp TolakVillage_Square_West")
						{
							if (scene.end)
							{
								LoadMap("TolakVillage_Square", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 11);
							}
						}

						if (scene.handle == "Warp TolakCaves_Junction_East")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Junction", true);
								player.pos = new Vector2(map.tileSize * 18, map.tileSize * 11);
							}
						}

						if (scene.handle == "Warp TolakCaves_Entrance_West")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Entrance", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp TolakCaves_Top_South")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Top", true);
								player.pos = new Vector2(map.tileSize * 5, map.tileSize * 23);
							}
						}

						if (scene.handle == "Warp TolakCaves_Left_East")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Left", true);
								player.pos = new Vector2(map.tileSize * 23, map.tileSize * 8);
							}
						}

						if (scene.handle == "Warp TolakCaves_Bottom_North")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Bottom", true);
								player.pos = new Vector2(map.tileSize * 23, map.tileSize * 1);
							}
						}

						if (scene.handle == "Warp TolakCaves_Junction_North")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Junction", true);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 1);
							}
						}

						if (scene.handle == "Warp TolakCaves_BearShrine_South")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_BearShrine", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 13);
							}
						}

						if (scene.handle == "Warp TolakCaves_Junction_West")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Junction", true);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 10);
							}
						}

						if (scene.handle == "Warp TolakCaves_BirdShrine_East")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_BirdShrine", false);
								player.pos = new Vector2(map.tileSize * 18, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp TolakCaves_Junction_South")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Junction", true);
								player.pos = new Vector2(map.tileSize * 11, map.tileSize * 18);
							}
						}

						if (scene.handle == "Warp TolakCaves_CatShrine_North")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_CatShrine", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 2);
							}
						}

						if (scene.handle == "Warp TolakCaves_Top_North")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Top", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 1);
							}
						}

						if (scene.handle == "Warp TolakCaves_Left_West")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Left", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 7);
							}
						}

						if (scene.handle == "Warp TolakCaves_Bottom_South")
						{
							if (scene.end)
							{
								LoadMap("TolakCaves_Bottom", false);
								player.pos = new Vector2(map.tileSize * 4, map.tileSize * 8);
							}
						}
						#endregion
						#region Endless Abyss
						if (scene.handle == "Warp EndlessAbyss_Entrance_West")
						{
							if (scene.end)
							{
								// Music starts before the map load, so it is already playing
								// during the entrance transition.
								sound.PlayMusic("Opening");
								LoadMap("EndlessAbyss_Entrance", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 13);
							}
						}

						if (scene.handle == "Warp OutsideEndlessAbyss")
						{
							if (scene.end)
							{
								LoadMap("LesanCastle_PrinceChambers", false);
								player.pos = new Vector2(map.tileSize * 10, map.tileSize * 18);
								sound.PlayMusic("Crimson Castle");
								// As at the castle entrance, the gate warp NPC is added again to
								// the freshly loaded chambers map while flag 26 is 4.
								if (eventHandles[26] == 4)
								{
									map.npcs.Add(new Npc("Warp EndlessAbyss_Entrance_West", new Vector2(map.tileSize * 5, map.tileSize * 8), map.tileSize));
									map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
								}
							}
						}

						if (scene.handle == "Warp EndlessAbyss_DownwardSpiral_West")
						{
							if (scene.end)
							{
								LoadMap("EndlessAbyss_DownwardSpiral", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 4);
							}
						}

						if (scene.handle == "Warp EndlessAbyss_Entrance_East")
						{
							if (scene.end)
							{
								LoadMap("EndlessAbyss_Entrance", false);
								player.pos = new Vector2(map.tileSize * 48, map.tileSize * 15);
							}
						}

						if (scene.handle == "Warp EndlessAbyss_Court_West")
						{
							if (scene.end)
							{
								LoadMap("EndlessAbyss_Court", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 7);

								// Flag 28 moves from 0 to 1 here, adding the boss NPC and starting
								// the first final battle. The heart room moves it from 1 to 2 for
								// the last battle.
								if (eventHandles[28] == 0)
								{
									eventHandles[28] = 1;
									map.npcs.Add(new Npc("Sorceress002", new Vector2(map.tileSize * 10, map.tileSize * 5), map.tileSize));
									map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
									scene = new Scene("Penultimate Battle");
								}
							}
						}

						if (scene.handle == "Warp EndlessAbyss_DownwardSpiral_East")
						{
							if (scene.end)
							{
								LoadMap("EndlessAbyss_DownwardSpiral", false);
								player.pos = new Vector2(map.tileSize * 12, map.tileSize * 16);
							}
						}

						if (scene.handle == "Warp EndlessAbyss_HeartRoom_West")
						{
							if (scene.end)
							{
								LoadMap("EndlessAbyss_HeartRoom", false);
								player.pos = new Vector2(map.tileSize * 1, map.tileSize * 15);
								if (eventHandles[28] == 1)
								{
									eventHandles[28] = 2;
									map.npcs.Add(new Npc("Isaac", new Vector2(map.tileSize * 15, map.tileSize * 13), map.tileSize));
									map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
									scene = new Scene("Ultimate Battle");
								}
							}
						}
						#endregion
						#endregion
						#region Shop
						if (scene.handle == "ItemShop001")
						{
							// Shop handlers switch state on the frame the shop scene ends, each
							// building a shop with a fixed stock list.
							shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Ginseng Leaf" });
							currentState = CurrentState.Shop;
						}

						if (scene.handle == "ItemShop002")
						{
							shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Ginseng Leaf" });
							currentState = CurrentState.Shop;
						}

						if (scene.handle == "ItemShop003")
						{
							shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Ginseng Leaf", "Iced Water"});
							currentState = CurrentState.Shop;
						}

						if (scene.handle == "ItemShop004")
						{
							shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Ginseng Leaf", "Iced Water"});
							currentState = CurrentState.Shop;
						}

						if (scene.handle == "ItemShop005")
						{
							shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Herb Root", "Ginseng Leaf", "Ginseng Root", "Iced Water", "Spring Water"});
							currentState = CurrentState.Shop;
						}

						if (scene.handle == "ItemShop006")
						{
							shop = new TEA.Shop(0, new string[] { "Herb Leaf", "Herb Root", "Herb Extract", "Ginseng Leaf", "Ginseng Root", "Gins. Extract", "Iced Water", "Spring Water", "Glacial Water"});
							currentState = CurrentState.Shop;
						}
						#endregion
						#region Game Events
						if (scene.handle == "Inn001")
						{
							if (scene.end)
							{
								// The inn offers a sleep choice, and sleeping leads into the dream
								// map through the "Bandit Sleep" outcome.
								choice = new Choice(new Vector2(32, 320), "Bandit Sleep", "Sleep", "Stay Awake", "", 2);
							}
						}

						if (scene.handle == "PlayersBed")
						{
							if (scene.end)
							{
								// Sleeping advances each cycle waiting at step 2. Flag 1 goes to
								// 3, moves the player to the training yard and teaches the first
								// magick. Flag 8 goes to 3 and opens the second dream. Flag 18 at
								// 2 sets flag 19 for the throne room meeting. Flag 25 goes to 3
								// and opens the third dream.
								if (eventHandles[1] == 2)
								{
									eventHandles[1] = 3;
									LoadMap("JunasCastle_TrainingYard", false);
									player.pos = new Vector2(map.tileSize * 2, map.tileSize * 5);
									scene = new Scene("Awakening Part Two");

									// Both magicks join the shared known list, but only Fire Ball
									// is given to the player. Both loaders run, so their textures
									// are ready.
									magicks.Add(new Magick("Fire Ball"));
									magicks.Add(new Magick("Cure"));

									player.magicks.Add(new Magick("Fire Ball"));
									LoadMagicks();
									LoadPlayerMagicks();
								}
								if (eventHandles[8] == 2)
								{
									eventHandles[8] = 3;
									LoadMap("DreamScape002", false);
									player.pos = new Vector2(map.tileSize * 25, map.tileSize * 48);
									scene = new Scene("Cosmic Motion");
								}
								if (eventHandles[18] == 2)
								{
									eventHandles[19] = 1;
									LoadMap("JunasCastle_PlayersRoom", false);
									player.pos = new Vector2(map.tileSize * 9, map.tileSize * 4);
									scene = new Scene("Up At Night");
								}
								if (eventHandles[25] == 2)
								{
									eventHandles[25] = 3;
									LoadMap("DreamScape003", false);
									player.pos = new Vector2(map.tileSize * 25, map.tileSize * 48);
									scene = new Scene("Cosmic Revival");
								}
							}
						}

						if (scene.handle == "Guild")
						{
							// The guild scene opens its three-way choice as soon as it ends. The
							// outcomes are handled under "Guild Choice".
							choice = new Choice(new Vector2(32, 320), "Guild Choice", "What Jobs Are Available?", "What is Guild Rank?", "What is the Guild?", 3);
						}

						if (scene.handle == "Mission Report")
						{
							if (scene.end)
							{
								// The reporting NPC moves to position 1. Then each cycle waiting
								// at 1 moves to 2 with its own report scene, and the reports for
								// cycles 8, 18 and 25 also take back the item brought from that
								// mission.
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Osmond")
									{
										npc.scenePlace = 1;
									}
								}

								if (eventHandles[1] == 1)
								{
									scene = new Scene("Mission Report 001");
									eventHandles[1] = 2;
								}
								if (eventHandles[8] == 1)
								{
									scene = new Scene("Mission Report 002");
									eventHandles[8] = 2;

									item_handler.Add("Seer Ring", -1, items);
								}
								if (eventHandles[18] == 1)
								{
									scene = new Scene("Mission Report 003");
									eventHandles[18] = 2;

									item_handler.Add("Illum Scepter", -1, items);
								}
								if (eventHandles[25] == 1)
								{
									scene = new Scene("Mission Report 004");
									eventHandles[25] = 2;

									item_handler.Add("Medallion", -1, items);
								}

							}
						}

						if (scene.handle != null)
						{
							// A finished numbered report is replaced with an empty scene while any
							// cycle waits at step 2.
							if (scene.handle.StartsWith("Mission Report"))
							{
								if (scene.end)
								{
									if (eventHandles[1] == 2)
									{
										scene = new Scene();
									}
									if (eventHandles[8] == 2)
									{
										scene = new Scene();
									}
									if (eventHandles[18] == 2)
									{
										scene = new Scene();
									}
									if (eventHandles[25] == 2)
									{
										scene = new Scene();
									}
								}
							}
						}

						if (scene.handle == "Give Me Time")
						{
							if (scene.end)
							{
								// Each cycle at step 3 sets the reporting NPC to position 2 and
								// starts that NPC's scene at index 2 straight away.
								if (eventHandles[1] == 3)
								{
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "Osmond")
										{
											npc.scenePlace = 2;
											scene = new Scene(npc.scenes[npc.scenePlace]);
										}
									}
								}
								if (eventHandles[8] == 3)
								{
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "Osmond")
										{
											npc.scenePlace = 2;
											scene = new Scene(npc.scenes[npc.scenePlace]);
										}
									}
								}
								if (eventHandles[18] == 3)
								{
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "Osmond")
										{
											npc.scenePlace = 2;
											scene = new Scene(npc.scenes[npc.scenePlace]);
										}
									}
								}
								if (eventHandles[25] == 3)
								{
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "Osmond")
										{
											npc.scenePlace = 2;
											scene = new Scene(npc.scenes[npc.scenePlace]);
										}
									}
								}
							}
						}

						if (scene.handle == "New Mission")
						{
							if (scene.end)
							{
								// The next mission for each cycle at step 3: cycles 1, 8 and 18
								// move to 4 and unlock world map destinations. Cycle 25 starts the
								// final mission, moves the NPC to position 4 and sets flag 25 to
								// 4.
								foreach (Npc npc in map.npcs)
								{
									if (npc.name == "Osmond")
									{
										npc.scenePlace = 3;
									}
								}

								if (eventHandles[1] == 3)
								{
									scene = new Scene("New Mission 001");
									eventHandles[1] = 4;

									locations.Add(new TEA.Location("Junas Castle"));
									locations.Add(new TEA.Location("Aurora Pass"));

								}
								if (eventHandles[8] == 3)
								{
									scene = new Scene("New Mission 002");
									eventHandles[8] = 4;

									locations.Add(new TEA.Location("Locha Chasm"));
								}
								if (eventHandles[18] == 3)
								{
									scene = new Scene("New Mission 003");
									eventHandles[18] = 4;

									locations.Add(new TEA.Location("Lalec Rain Forest"));
								}
								if (eventHandles[25] == 3)
								{
									scene = new Scene("Final Mission");
									foreach (Npc npc in map.npcs)
									{
										if (npc.name == "Osmond")
										{
											npc.scenePlace = 4;
										}
									}

									eventHandles[25] = 4;

								}

							}
						}

						if (scene.handle == "Awaiting Mission Report")
						{
							if (scene.end)
							{
								// While a cycle waits at step 1, this scene leads straight into
								// "Mission Report".
								if (eventHandles[8] == 1)
								{
									scene = new Scene("Mission Report");
								}
								if (eventHandles[18] == 1)
								{
									scene = new Scene("Mission Report");

								}
								if (eventHandles[25] == 1)
								{
									scene = new Scene("Mission Report");

								}
							}
						}

						if (scene.handle == "WorldMap")
						{
							if (scene.end)
							{
								// Reaching certain junction maps unlocks a destination once. The
								// check is by world_name, so the same place is never added twice.
								// The world map opens only when at least one destination exists.
								if (map.name == "AuroraPass_BlindingJunction")
								{
									if (!locations.Exists(l1 => l1.world_name == "Republic Of Lesan"))
									{
										locations.Add(new TEA.Location("Republic Of Lesan"));
									}
								}
								if (map.name == "LochaChasm_Junction")
								{
									if (!locations.Exists(l1 => l1.world_name == "Old Cayn Ruins"))
									{
										locations.Add(new TEA.Location("Old Cayn Ruins"));
									}
								}
								if (map.name == "RainForest_SignPath")
								{
									if (!locations.Exists(l1 => l1.world_name == "Tolak Village"))
									{
										locations.Add(new TEA.Location("Tolak Village"));
									}
								}

								if (locations.Count > 0)
								{
									LoadWorldMap("WorldMap");
								}
							}
						}

						if (scene.end)
						{
							// Any scene still marked ended is replaced with an empty scene, so its
							// outcome is not handled again next frame.
							scene = new Scene();
						}
						#endregion
					}
					#endregion

				}
			}

			// Runtime in the status window
			if (currentState == CurrentState.Menu)
			{
				// Stats are updated while the menu is open, so equipment changes show up at once.
				player.UpdateStats();
				if (menu.currentState == Menu.CurrentState.Hub && menu.timer == 0)
				{
					// Escape or B leaves the menu only from the hub, and only after its input
					// timer has run out. The current layer's cursor is reset, and attackTimer is
					// set to 300, as on other returns to play.
					if (keyB.IsKeyDown(Keys.Escape) || pad.IsButtonDown(Buttons.B))
					{
						player.attackTimer = 300;
						// Reset Menu Cursor
						menu.pos[menu.layer] = new Vector2(0, 0);

						currentState = CurrentState.Explore;

					}
				}
				// The menu receives every inventory list, the storage objects and the flags, so
				// its own screens can equip items, save and load.
				menu.Update(gametime, pIndex, window, player, items, magicks, quests, locations, weapons, system, ref container, deviceManager, map, sound, eventHandles);
				// Selections
				if (keyB.IsKeyDown(Keys.Enter) || pad.IsButtonDown(Buttons.A))
				{
					// On the hub, row 6 closes the menu and row 7 quits. Any confirm on the hub
					// then resets the current layer's cursor.
					if (menu.currentState == Menu.CurrentState.Hub)
					{
						// Close Window
						if (menu.pos[menu.layer].Y == 6)
						{
							currentState = CurrentState.Explore;
						}

						//exit game
						if (menu.pos[menu.layer].Y == 7)
						{
							Exit();
						}

						menu.pos[menu.layer] = new Vector2(0,0);
					}
				}
			}

			// Runtime in a shop
			if (currentState == CurrentState.Shop)
			{
				// The shop receives the item handler, the quest handler and the menu, so purchases
				// and quest rewards change the shared lists and gold.
				shop.Update(gametime, pIndex, sound, items, weapons, quests, item_handler, quest_handler, menu);

				// Escape or B leaves the shop at once, without waiting for a timer.
				if (keyB.IsKeyDown(Keys.Escape) || pad.IsButtonDown(Buttons.B))
				{
					currentState = CurrentState.Explore;
					player.attackTimer = 300;
				}
			}

			// Runtime in tutorial
			if (currentState == CurrentState.Tutorial)
			{
				tutorial.Update(gametime, pIndex);

				if (tutorial.end)
				{
					currentState = CurrentState.Explore;

					// Only the combat tutorial leads into a battle when it ends; other tutorials
					// just return to Explore.
					if (tutorial.name == "Combat Basics")
					{
						LoadBattle(true);
						scene = new Scene("Fight Or Flee");
					}
				}
			}

			// Runtime in world map
			if (currentState == CurrentState.WorldMap)
			{
				worldMap.Update(gametime, pIndex);

				if (worldMap.done)
				{
					currentState = CurrentState.Explore;

					if (worldMap.worldSelected)
					{
						// The selected world map row, pos.Y, indexes the location list for the
						// start map, the encounter flag, music, an optional background sound and
						// the start tile. A failure to play the background sound is ignored by the
						// empty catch.
						LoadMap(worldMap.locations[(int)worldMap.pos.Y].start_map, worldMap.locations[(int)worldMap.pos.Y].hasEnemies);
						sound.PlayMusic(worldMap.locations[(int)worldMap.pos.Y].start_music);
						try
						{
							sound.PlayBGSound(worldMap.locations[(int)worldMap.pos.Y].start_bgs);
						}
						catch
						{
						}
						player.pos = new Vector2(map.tileSize * worldMap.locations[(int)worldMap.pos.Y].start_pos.X, map.tileSize * worldMap.locations[(int)worldMap.pos.Y].start_pos.Y);

						// Some destinations fire one-time events keyed by worldID. Destination 1
						// runs credits when flag 1 is at 4 and moves it to 5. Destinations 4, 6
						// and 7 each fire once, under flags 15, 16 and 23.
						if (worldMap.locations[(int)worldMap.pos.Y].worldID == 1)
						{
							if (eventHandles[1] == 4)
							{
								LoadCredits("Journey Begins");
								eventHandles[1] = 5;
							}
						}

						if (worldMap.locations[(int)worldMap.pos.Y].worldID == 4)
						{
							if (eventHandles[15] == 0)
							{
								LoadCredits("Coming Shadow");
								eventHandles[15] = 1;
							}
						}

						if (worldMap.locations[(int)worldMap.pos.Y].worldID == 6)
						{
							if (eventHandles[16] == 0)
							{
								scene = new Scene("Recent Vacance");
								eventHandles[16] = 1;
							}
						}

						if (worldMap.locations[(int)worldMap.pos.Y].worldID == 7)
						{
							if (eventHandles[23] == 0)
							{
								scene = new Scene("In League With Evil");
								eventHandles[23] = 1;
							}
						}
					}
				}
			}

			// Runtime in name select
			if (currentState == CurrentState.NameSelect)
			{
				// Name entry edits player.name by reference.
				nameSelector.Update(gametime, pIndex, ref player.name);
			}
			#endregion

			#region Transition
			// Check if Transition is in Effect
			if (currentState == CurrentState.Transition)
			{
				// Only the transition's update runs here. Draw returns to lastState once the
				// transition reports it is done.
				transition.Update();
			}
			#endregion

			#region Load Screen
			if (currentState == CurrentState.LoadScreen)
			{
				// Every visible load screen is updated. Once its timer reaches zero, Space or A
				// hides it and returns to Explore.
				foreach (LoadScreen load_screen in load_screens)
				{
					if (load_screen.isVisible == true)
					{
						load_screen.Update(gametime);
						if (load_screen.timer == 0)
						{
							if (keyB.IsKeyDown(Keys.Space) || pad.IsButtonDown(Buttons.A)) 
							{
								load_screen.isVisible = false;
								currentState = CurrentState.Explore;
							}
						}
					}
				}
			}
			#endregion

			#region Credits
			// Runtime credits
			if (currentState == CurrentState.Credits)
			{
				credits.Update(gametime, pIndex);

				if (credits.isDone)
				{
					// Finished credits go back to Explore, except that the prologue leads to name
					// entry and the end credits reset the game.
					currentState = CurrentState.Explore;

					if (credits.name == "Prologue")
					{
						currentState = CurrentState.NameSelect;
					}

					if (credits.name == "End Credits")
					{
						// After the end credits the game is reset and sent to the press-start
						// screen, and every NPC in the new starting map has its scene position set
						// to zero.
						firstLoadDone = false;
						LoadContent();
						currentState = CurrentState.Start;
						scene = new Scene();

						foreach (Npc npc in map.npcs)
						{
							npc.scenePlace = 0;
						}

					}
				}
			}
			#endregion

			// Runtime GameOver
			if (currentState == CurrentState.GameOver)
			{
				if (keyB.IsKeyDown(Keys.Back) || pad.IsButtonDown(Buttons.Start))
				{
					// Back or Start on the game over screen resets everything and returns to the
					// press-start screen, after LoadContent's own state change.
					firstLoadDone = false;
					LoadContent();
					currentState = CurrentState.Start;
					scene = new Scene();
				}
			}

			// base.Update updates the registered components, including gamer services and the
			// storage device manager.
			base.Update(gametime);
		}
		#endregion

		#region Draw
		// Runtime Drawing
		protected override void Draw(GameTime gametime)
		{
			// Set Up Target And Clear Buffer
			graphics.GraphicsDevice.SetRenderTarget(target);
			// Everything for this frame is drawn into target first. LoadTransition reads that
			// target to capture the screen that is leaving, and the last pass below scales it onto
			// the back buffer.
			GraphicsDevice.Clear(Color.Black);

			// Start Screen
			if (currentState == CurrentState.Start)
			{
				// The press-start screen draws its text directly, with no assets beyond the fonts.
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				font.Draw(batch, font.xLarge, "The Endless Abyss", new Vector2(96, 96));
				font.Draw(batch, font.large, "Press Start", new Vector2(224, 224));

				if (trialMode == true)
				{
					font.Draw(batch, font.medium, "Trial Mode:  Loading Disabled", new Vector2(160, 320));
				}
				
				batch.End();
			}

			// Title Screen
			if (currentState == CurrentState.Title)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				title.Draw(batch, system, window, font);
				batch.End();
			}

			if (currentState == CurrentState.Explore || currentState == CurrentState.Battle || currentState == CurrentState.Menu)
			{
				// Map and player share one BackToFront batch, so layer depth decides which draws
				// on top. Particles, counters and the HUD, then fog and weather, then scene and
				// choice boxes each draw in later batches, on top of what came before.
				batch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
				// Draw Map Layers
				map.Draw(batch, camera);

				// Draw Player
				player.Draw(batch, camera, map);
				batch.End();

				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				// Draw Player Particles
				player.DrawParticles(batch, camera);

				// Draw Gold and Map Name
				map.DrawCounters(batch, font, camera);

				// Draw Map HUD
				map.DrawStatBars(batch, player, font);
				batch.End();

				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				// Draw Fog And Weather
				map.DrawFog(batch, camera);
				map.DrawWeather(batch, camera);
				batch.End();

				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				// RunTime Scenes
				if (scene.on && currentState == CurrentState.Explore)
				{
					scene.Draw(batch, font, window, player.name);
				}

				if (choice.on && currentState == CurrentState.Explore)
				{
					choice.Draw(batch, window, font);
				}
				batch.End();

				// Runtime Menu
				if (currentState == CurrentState.Menu)
				{
					// The menu draws on top of the map and player, which remain visible behind it.
					batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
					// Draw Menu
					menu.Draw(batch, window, font, player, items, magicks, weapons, system);
					batch.End();
				}
			}

			// Draw Shop
			if (currentState == CurrentState.Shop)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				shop.Draw(batch, gametime, font, menu, items, weapons, window);
				batch.End();
			}

			// Draw Tutorial
			if (currentState == CurrentState.Tutorial)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				tutorial.Draw(batch, font, window);
				batch.End();
			}

			// Draw World Map
			if (currentState == CurrentState.WorldMap)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				worldMap.Draw(batch, font, window);
				batch.End();
			}

			// Draw Credits
			if (currentState == CurrentState.Credits)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				credits.Draw(batch, font);
				batch.End();
			}

			// Name Selector
			if (currentState == CurrentState.NameSelect)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				nameSelector.Draw(batch, window, font);
				batch.End();
			}

			// Draw Transition
			if (currentState == CurrentState.Transition)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				transition.Draw(batch);

				// This state change happens in Draw: once the transition is done, the state saved
				// by LoadTransition comes back.
				if (transition.isDone)
				{
					currentState = lastState;
				}
				batch.End();
			}

			// Load Screen
			if (currentState == CurrentState.LoadScreen)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				foreach (LoadScreen load_screen in load_screens)
				{
					if (load_screen.isVisible == true)
					{
						load_screen.Draw(batch);
					}
				}
				batch.End();
			}


			// Game Over
			if (currentState == CurrentState.GameOver)
			{
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				font.Draw(batch, font.xLarge, "Game Over...", new Vector2(160, 96));
				font.Draw(batch, font.medium, "Press Start to Continue", new Vector2(128, 224));
				batch.End();
			}

			// Set Up Backbuffer and Draw
			batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			// Switching to the back buffer and drawing target into screenSize, the inset rectangle
			// (16,16,608,448), scales the 640x480 frame down and leaves a 16-pixel black border.
			graphics.GraphicsDevice.SetRenderTarget(null);
			graphics.GraphicsDevice.Clear(Color.Black);

			batch.Draw(target, screenSize, Color.White);

			batch.End();
			base.Draw(gametime);
		}
		#endregion
		#region Levels
		/// <summary>
		/// Replaces map with the level named by filename, building tiles, NPCs and collision from
		/// five layout images whose pixel colours select the assets, then ends in LoadTransition.
		/// The old map's NPC state is saved first, and once firstLoadDone is true the new map's
		/// stored NPC state is restored. Any exception resets the game with LoadContent and returns
		/// to the press-start screen.
		/// </summary>
		public void LoadMap(string filename, bool hasEncounters)
		{
			try
			{
				mapCaught = false;

				// Leave Level State
				#region Storage
				// Save Npc Data
				if (map != null || firstLoadDone==true)
				{
					// Saves the NPC state of the map that is leaving. This runs whenever a map
					// exists, so it also runs before firstLoadDone is set.
					system.SaveMapNpcData(map, ref container, deviceManager);
				}
				#endregion

				// Clean up map content
				mapContent.Unload();
				// Unloading and disposing mapContent frees every texture of the previous map,
				// including NPC and map item textures, so nothing from the old map may be drawn
				// afterwards.
				mapContent.Dispose();
				mapContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

				// Open map data
				map = new Map(filename, hasEncounters);

				// Load Ground
				map.groundMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer1(Ground)/" + map.groundMapPath.Replace("Ground ", ""));
				// Each layout image is read into a flat colour array, row by row, so pixel (x,y)
				// is at index x + y*width; in a 20-pixel-wide image, (3,2) is index 43. Each pixel
				// stands for one tile.
				Color[] colors = new Color[(map.groundMap.Width * map.groundMap.Height)];
				map.groundMap.GetData<Color>(colors);
				Color[,] groundMapColors = new Color[map.groundMap.Width, map.groundMap.Height];
				for (int x = 0; x < map.groundMap.Width; ++x)
				{
					for (int y = 0; y < map.groundMap.Height; ++y)
					{
						groundMapColors[x, y] = colors[x + (y * map.groundMap.Width)];
						try
						{
							// Five grey levels choose the ground texture: white (255) is index 0,
							// then 192, 128, 64 and 32 for indexes 1 to 4. Any other colour leaves
							// the tile without a ground texture, and a failing lookup or load is
							// skipped by the catch.
							if (groundMapColors[x, y] == new Color(255, 255, 255))
							{
								map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[0]);
							}
							if (groundMapColors[x, y] == new Color(192, 192, 192))
							{
								map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[1]);
							}
							if (groundMapColors[x, y] == new Color(128, 128, 128))
							{
								map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[2]);
							}
							if (groundMapColors[x, y] == new Color(64, 64, 64))
							{
								map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[3]);
							}
							if (groundMapColors[x, y] == new Color(32, 32, 32))
							{
								map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[4]);
							}
						}
						catch { }
					}
				}

				// Load Overlay
				map.overlayMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer2(Overlay)/" + map.overlayMapPath.Replace("Overlay ", ""));
				colors = new Color[(map.overlayMap.Width * map.overlayMap.Height)];
				map.overlayMap.GetData<Color>(colors);
				Color[,] overlayMapColors = new Color[map.overlayMap.Width, map.overlayMap.Height];
				for (int x = 0; x < map.overlayMap.Width; ++x)
				{
					for (int y = 0; y < map.overlayMap.Height; ++y)
					{
						overlayMapColors[x, y] = colors[x + (y * map.overlayMap.Width)];
						try
						{
							// Overlay tiles on layer 1 use the same five grey levels, matched
							// against overlayPaths.
							if (overlayMapColors[x, y] == new Color(255, 255, 255))
							{
								map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[0]);
							}
							if (overlayMapColors[x, y] == new Color(192, 192, 192))
							{
								map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[1]);
							}
							if (overlayMapColors[x, y] == new Color(128, 128, 128))
							{
								map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[2]);
							}
							if (overlayMapColors[x, y] == new Color(64, 64, 64))
							{
								map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[3]);
							}
							if (overlayMapColors[x, y] == new Color(32, 32, 32))
							{
								map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[4]);
							}
						}
						catch { }
					}
				}

				// Load Objects
				map.objectMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer3(Objects)/" + map.objectMapPath.Replace("Object ", ""));
				colors = new Color[(map.objectMap.Width * map.objectMap.Height)];
				map.objectMap.GetData<Color>(colors);
				Color[,] objectMapColors = new Color[map.objectMap.Width, map.objectMap.Height];
				for (int x = 0; x < map.objectMap.Width; ++x)
				{
					for (int y = 0; y < map.objectMap.Height; ++y)
					{
						objectMapColors[x, y] = colors[x + (y * map.objectMap.Width)];
						try
						{
							// Object tiles on layer 2 use the same grey levels, but load from the
							// Maps/Objects folder.
							if (objectMapColors[x, y] == new Color(255, 255, 255))
							{
								map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[0]);
							}
							if (objectMapColors[x, y] == new Color(192, 192, 192))
							{
								map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[1]);

							}
							if (objectMapColors[x, y] == new Color(128, 128, 128))
							{
								map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[2]);
							}
							if (objectMapColors[x, y] == new Color(64, 64, 64))
							{
								map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[3]);
							}
							if (objectMapColors[x, y] == new Color(32, 32, 32))
							{
								map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[4]);
							}

							// Every non-black object pixel becomes a collidable tile, with its
							// origin a third of the texture width across and its full height down.
							// For tall objects the box ends 32 pixels above the tile's bottom.
							// With tileSize 32, a 64x96 texture at (320,320) gets the box
							// (304,256,64,64); shorter objects get a box of full height ending at
							// the tile's top.
							if (objectMapColors[x, y] != new Color(0, 0, 0))
							{
								map.tiles[2, x, y].origin = new Vector2(
									map.tiles[2, x, y].tex.Width / 3, map.tiles[2, x, y].tex.Height);
								map.tiles[2, x, y].collidable = true;

								if (map.tiles[2, x, y].tex.Height > map.tileSize)
								{
									map.tiles[2, x, y].collision = new Rectangle(
										(int)map.tiles[2, x, y].pos.X + map.tileSize / 2 - map.tiles[2, x, y].tex.Width / 2,
										(int)map.tiles[2, x, y].pos.Y + map.tileSize - map.tiles[2, x, y].tex.Height,
										map.tiles[2, x, y].tex.Width,
										map.tiles[2, x, y].tex.Height - 32);
								}
								else
								{
									map.tiles[2, x, y].collision = new Rectangle(
										(int)map.tiles[2, x, y].pos.X + map.tileSize / 2 - map.tiles[2, x, y].tex.Width / 2,
										(int)map.tiles[2, x, y].pos.Y - map.tiles[2, x, y].tex.Height,
										map.tiles[2, x, y].tex.Width,
										map.tiles[2, x, y].tex.Height);
								}
							}
						}
						catch { }
					}
				}

				// Load Events
				map.eventMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer4(Events)/" + map.eventMapPath.Replace("Event ", ""));
				colors = new Color[(map.eventMap.Width * map.eventMap.Height)];
				map.eventMap.GetData<Color>(colors);
				Color[,] eventMapColors = new Color[map.eventMap.Width, map.eventMap.Height];
				for (int x = 0; x < map.eventMap.Width; ++x)
				{
					for (int y = 0; y < map.eventMap.Height; ++y)
					{
						eventMapColors[x, y] = colors[x + (y * map.eventMap.Width)];
						try
						{
							// Event pixels add NPCs at the pixel's tile position times tileSize.
							// The five grey levels choose eventPaths 0 to 4, and the blue levels
							// (0,0,255) down to (0,0,32) choose 5 to 9. After each pixel, the last
							// NPC in the list gets a texture if it has none; on an empty list this
							// throws, and the catch moves on.
							if (eventMapColors[x, y] == new Color(255, 255, 255))
							{
								map.npcs.Add(new Npc(map.eventPaths[0], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(192, 192, 192))
							{
								map.npcs.Add(new Npc(map.eventPaths[1], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(128, 128, 128))
							{
								map.npcs.Add(new Npc(map.eventPaths[2], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(64, 64, 64))
							{
								map.npcs.Add(new Npc(map.eventPaths[3], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(32, 32, 32))
							{
								map.npcs.Add(new Npc(map.eventPaths[4], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(0, 0, 255))
							{
								map.npcs.Add(new Npc(map.eventPaths[5], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(0, 0, 192))
							{
								map.npcs.Add(new Npc(map.eventPaths[6], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(0, 0, 128))
							{
								map.npcs.Add(new Npc(map.eventPaths[7], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(0, 0, 64))
							{
								map.npcs.Add(new Npc(map.eventPaths[8], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}
							if (eventMapColors[x, y] == new Color(0, 0, 32))
							{
								map.npcs.Add(new Npc(map.eventPaths[9], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
							}

							if (map.npcs[map.npcs.Count - 1].tex == null)
							{
								map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
							}
						}
						catch { }
					}
				}

				// Load Collision
				map.collisionMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer5(Collision)/" + map.collisionMapPath.Replace("Collision ", ""));
				colors = new Color[(map.collisionMap.Width * map.collisionMap.Height)];
				map.collisionMap.GetData<Color>(colors);
				Color[,] collisionMapColors = new Color[map.collisionMap.Width, map.collisionMap.Height];
				for (int x = 0; x < map.collisionMap.Width; ++x)
				{
					for (int y = 0; y < map.collisionMap.Height; ++y)
					{
						collisionMapColors[x, y] = colors[x + (y * map.collisionMap.Width)];
						// Any non-black collision pixel marks the tile on layer 4 as collidable.
						// The enemy placement loops test these tiles, along with the object tiles.
						if (collisionMapColors[x, y] != new Color(0, 0, 0))
						{
							map.tiles[4, x, y].collidable = true;
						}
					}
				}

				// Load Statbar
				map.statBar = mapContent.Load<Texture2D>("System/StatBar");

				// Load Fog
				map.fogTex = mapContent.Load<Texture2D>("Fogs/" + map.fogTexPath);

				// Load Weather
				map.weather = new Weather(map.weatherPath);
				// A weather texture is loaded only when the weather has a particle limit above
				// zero.
				if (map.weather.maxParticles > 0)
				{
					map.weather.tex = mapContent.Load<Texture2D>("Weather/" + map.weather.texPath);
				}

				#region Storage
				// Load Npc Information
				try
				{
					// Stored NPC state is applied only after a new game or a load has started, and
					// any error reading it is ignored.
					if (firstLoadDone == true)
					{
						system.LoadMapNpcData(map, ref container, deviceManager);
					}
				}
				catch { }
				#endregion

				// DisplayLoadScreen may switch to LoadScreen. LoadTransition runs after it and
				// records that state as lastState, so the transition ends on the load screen.
				if (firstLoadDone == true)
				{
					DisplayLoadScreen();
				}
				// Load Transition
				LoadTransition(0, Color.Black, 5);
			}
			catch
			{
				// Any failure resets everything and goes to the press-start screen. This overrides
				// the Transition state that LoadContent's map load has just entered.
				LoadContent();

				// Change Game State
				currentState = CurrentState.Start;
			}
		}

		/// <summary>
		/// Builds a map the same way as LoadMap, but it neither saves nor restores NPC data and has
		/// no catch, so a failure passes to the caller. LoadContent uses it, so a failed load
		/// cannot re-enter LoadContent the way LoadMap's catch does.
		/// </summary>
		public void LoadSafeMap(string filename, bool hasEncounters)
		{
			// Clean up map content
			mapContent.Unload();
			mapContent.Dispose();
			// The recreated mapContent also supplies LoadTransition's overlay texture at the end,
			// so it must exist before that call.
			mapContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

			// Open map data
			map = new Map(filename, hasEncounters);

			// Load Ground
			map.groundMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer1(Ground)/" + map.groundMapPath.Replace("Ground ", ""));
			Color[] colors = new Color[(map.groundMap.Width * map.groundMap.Height)];
			map.groundMap.GetData<Color>(colors);
			Color[,] groundMapColors = new Color[map.groundMap.Width, map.groundMap.Height];
			for (int x = 0; x < map.groundMap.Width; ++x)
			{
				for (int y = 0; y < map.groundMap.Height; ++y)
				{
					groundMapColors[x, y] = colors[x + (y * map.groundMap.Width)];
					try
					{
						if (groundMapColors[x, y] == new Color(255, 255, 255))
						{
							map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[0]);
						}
						if (groundMapColors[x, y] == new Color(192, 192, 192))
						{
							map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[1]);
						}
						if (groundMapColors[x, y] == new Color(128, 128, 128))
						{
							map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[2]);
						}
						if (groundMapColors[x, y] == new Color(64, 64, 64))
						{
							map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[3]);
						}
						if (groundMapColors[x, y] == new Color(32, 32, 32))
						{
							map.tiles[0, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.groundPaths[4]);
						}
					}
					catch { }
				}
			}

			// Load Overlay
			map.overlayMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer2(Overlay)/" + map.overlayMapPath.Replace("Overlay ", ""));
			colors = new Color[(map.overlayMap.Width * map.overlayMap.Height)];
			map.overlayMap.GetData<Color>(colors);
			Color[,] overlayMapColors = new Color[map.overlayMap.Width, map.overlayMap.Height];
			for (int x = 0; x < map.overlayMap.Width; ++x)
			{
				for (int y = 0; y < map.overlayMap.Height; ++y)
				{
					overlayMapColors[x, y] = colors[x + (y * map.overlayMap.Width)];
					try
					{
						if (overlayMapColors[x, y] == new Color(255, 255, 255))
						{
							map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[0]);
						}
						if (overlayMapColors[x, y] == new Color(192, 192, 192))
						{
							map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[1]);
						}
						if (overlayMapColors[x, y] == new Color(128, 128, 128))
						{
							map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[2]);
						}
						if (overlayMapColors[x, y] == new Color(64, 64, 64))
						{
							map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[3]);
						}
						if (overlayMapColors[x, y] == new Color(32, 32, 32))
						{
							map.tiles[1, x, y].tex = mapContent.Load<Texture2D>("Maps/Textures/" + map.overlayPaths[4]);
						}
					}
					catch { }
				}
			}

			// Load Objects
			map.objectMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer3(Objects)/" + map.objectMapPath.Replace("Object ", ""));
			colors = new Color[(map.objectMap.Width * map.objectMap.Height)];
			map.objectMap.GetData<Color>(colors);
			Color[,] objectMapColors = new Color[map.objectMap.Width, map.objectMap.Height];
			for (int x = 0; x < map.objectMap.Width; ++x)
			{
				for (int y = 0; y < map.objectMap.Height; ++y)
				{
					objectMapColors[x, y] = colors[x + (y * map.objectMap.Width)];
					try
					{
						if (objectMapColors[x, y] == new Color(255, 255, 255))
						{
							map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[0]);
						}
						if (objectMapColors[x, y] == new Color(192, 192, 192))
						{
							map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[1]);

						}
						if (objectMapColors[x, y] == new Color(128, 128, 128))
						{
							map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[2]);
						}
						if (objectMapColors[x, y] == new Color(64, 64, 64))
						{
							map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[3]);
						}
						if (objectMapColors[x, y] == new Color(32, 32, 32))
						{
							map.tiles[2, x, y].tex = mapContent.Load<Texture2D>("Maps/Objects/" + map.objectPaths[4]);
						}

						// The same object collision rules as in LoadMap: non-black pixels are
						// collidable, and tall objects get a box 32 pixels shorter than their
						// texture.
						if (objectMapColors[x, y] != new Color(0, 0, 0))
						{
							map.tiles[2, x, y].origin = new Vector2(map.tiles[2, x, y].tex.Width / 3, map.tiles[2, x, y].tex.Height);
							map.tiles[2, x, y].collidable = true;

							if (map.tiles[2, x, y].tex.Height > map.tileSize)
							{
								map.tiles[2, x, y].collision = new Rectangle(
									(int)map.tiles[2, x, y].pos.X + map.tileSize / 2 - map.tiles[2, x, y].tex.Width / 2,
									(int)map.tiles[2, x, y].pos.Y + map.tileSize - map.tiles[2, x, y].tex.Height,
									map.tiles[2, x, y].tex.Width,
									map.tiles[2, x, y].tex.Height - 32);
							}
							else
							{
								map.tiles[2, x, y].collision = new Rectangle(
									(int)map.tiles[2, x, y].pos.X + map.tileSize / 2 - map.tiles[2, x, y].tex.Width / 2,
									(int)map.tiles[2, x, y].pos.Y - map.tiles[2, x, y].tex.Height,
									map.tiles[2, x, y].tex.Width,
									map.tiles[2, x, y].tex.Height);
							}
						}
					}
					catch { }
				}
			}

			// Load Events
			map.eventMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer4(Events)/" + map.eventMapPath.Replace("Event ", ""));
			colors = new Color[(map.eventMap.Width * map.eventMap.Height)];
			map.eventMap.GetData<Color>(colors);
			Color[,] eventMapColors = new Color[map.eventMap.Width, map.eventMap.Height];
			for (int x = 0; x < map.eventMap.Width; ++x)
			{
				for (int y = 0; y < map.eventMap.Height; ++y)
				{
					eventMapColors[x, y] = colors[x + (y * map.eventMap.Width)];
					try
					{
						if (eventMapColors[x, y] == new Color(255, 255, 255))
						{
							map.npcs.Add(new Npc(map.eventPaths[0], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(192, 192, 192))
						{
							map.npcs.Add(new Npc(map.eventPaths[1], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));

						}
						if (eventMapColors[x, y] == new Color(128, 128, 128))
						{
							map.npcs.Add(new Npc(map.eventPaths[2], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(64, 64, 64))
						{
							map.npcs.Add(new Npc(map.eventPaths[3], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(32, 32, 32))
						{
							map.npcs.Add(new Npc(map.eventPaths[4], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(0, 0, 255))
						{
							map.npcs.Add(new Npc(map.eventPaths[5], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(0, 0, 192))
						{
							map.npcs.Add(new Npc(map.eventPaths[6], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(0, 0, 128))
						{
							map.npcs.Add(new Npc(map.eventPaths[7], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(0, 0, 64))
						{
							map.npcs.Add(new Npc(map.eventPaths[8], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}
						if (eventMapColors[x, y] == new Color(0, 0, 32))
						{
							map.npcs.Add(new Npc(map.eventPaths[9], new Vector2(x * map.tileSize, y * map.tileSize), map.tileSize));
						}

						// As in LoadMap, the last NPC is given a texture after every pixel, and
						// the catch covers the empty list.
						if (map.npcs[map.npcs.Count - 1].tex == null)
						{
							map.npcs[map.npcs.Count - 1].tex = mapContent.Load<Texture2D>("Npcs/" + map.npcs[map.npcs.Count - 1].texPath);
						}
					}
					catch { }
				}
			}

			// Load Collision
			map.collisionMap = mapContent.Load<Texture2D>("Maps/Layouts/Layer5(Collision)/" + map.collisionMapPath.Replace("Collision ", ""));
			colors = new Color[(map.collisionMap.Width * map.collisionMap.Height)];
			map.collisionMap.GetData<Color>(colors);
			Color[,] collisionMapColors = new Color[map.collisionMap.Width, map.collisionMap.Height];
			for (int x = 0; x < map.collisionMap.Width; ++x)
			{
				for (int y = 0; y < map.collisionMap.Height; ++y)
				{
					collisionMapColors[x, y] = colors[x + (y * map.collisionMap.Width)];
					if (collisionMapColors[x, y] != new Color(0, 0, 0))
					{
						map.tiles[4, x, y].collidable = true;
					}
				}
			}

			// Load Statbar
			map.statBar = mapContent.Load<Texture2D>("System/StatBar");

			// Load Fog
			map.fogTex = mapContent.Load<Texture2D>("Fogs/" + map.fogTexPath);

			// Load Weather
			map.weather = new Weather(map.weatherPath);
			if (map.weather.maxParticles > 0)
			{
				map.weather.tex = mapContent.Load<Texture2D>("Weather/" + map.weather.texPath);
			}

			// LoadContent clears firstLoadDone before calling this, so no load screen appears
			// during a reset.
			if (firstLoadDone == true)
			{
				DisplayLoadScreen();
			}
			// Load Transition
			LoadTransition(0, Color.Black, 5);
		}

		/// <summary>
		/// Starts a battle on the current map. It saves the playing music for EndBattle, plays one
		/// of two battle themes and switches to Battle. It then recreates battleContent, adds
		/// enemies chosen by map name, a random roll and nonEscapable, places each one near the
		/// player clear of walls, and ends in a white transition.
		/// </summary>
		public void LoadBattle(bool nonEscapable)
		{
			// Play Battle Music
			lastSound = sound.bgm.Name;
			// Stored statically, so the Battle block can refuse fleeing from non-escapable fights.
			battleNonEscapable = nonEscapable;
			if (nonEscapable == false)
			{
				sound.PlayMusic("It Comes");
			}

			if (nonEscapable == true)
			{
				sound.PlayMusic("Fire Storm");
			}

			// Change Game State
			currentState = CurrentState.Battle;

			// Clean up battle content
			battleContent.Unload();
			battleContent.Dispose();
			battleContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

			// Load Enemy, Max 4
			int x = map.rand.Next(4);
			#region Seaplains
			// x, from map.rand.Next(4), is 0 to 3 and picks the group in escapable fights; on the
			// plains, for example, 0 or 1 gives one wolf and 2 or 3 gives two. Non-escapable
			// fights use a fixed group. A map with no matching entry adds no enemies, so the
			// battle ends on the first Battle update after the transition.
			if (map.name == "Seaplains_Campsite" || map.name == "Seaplains_WindingPath" || map.name == "Seaplains_TroddenPath" || map.name == "Seaplains_DestroyedPath")
			{
				if (nonEscapable == false)
				{
					if (x == 0 || x == 1)
					{
						map.enemies.Add(new Enemy("Dream Wolf"));
					}
					if (x == 2 || x == 3)
					{
						map.enemies.Add(new Enemy("Dream Wolf"));
						map.enemies.Add(new Enemy("Dream Wolf"));
					}
				}
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Dream Wolf"));
				}
			}
			// The outskirts always give the same single enemy, whatever nonEscapable is.
			if (map.name == "BanditCamp_Outskirts")
			{
				map.enemies.Add(new Enemy("Dream Wolf Queen"));
			}
			#endregion
			#region Bandit Camp
			if (map.name == "BanditCamp_NorthSector" || map.name == "BanditCamp_SouthSector" || map.name == "BanditCamp_NorthSectorB" || map.name == "BanditCamp_SouthSectorB")
			{
				if (nonEscapable == false)
				{
					map.enemies.Add(new Enemy("Bandit"));
				}
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Lizard Man"));
					map.enemies.Add(new Enemy("Lizard Man"));
					map.enemies.Add(new Enemy("Lizard Man"));
					map.enemies.Add(new Enemy("Lizard Man"));
				}
			}
			#endregion
			#region Aurora Pass
			if (map.name == "AuroraPass_DropSlope" || map.name == "AuroraPass_FrozenPath" || map.name == "AuroraPass_BlindingJunction")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Snow Fox"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Snow Bandit"));
						map.enemies.Add(new Enemy("Snow Bandit"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Snow Fox"));
						map.enemies.Add(new Enemy("Snow Bandit"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Snow Bandit"));
						map.enemies.Add(new Enemy("Snow Bandit"));
						map.enemies.Add(new Enemy("Snow Fox"));
					}
				}
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Dream Wolf"));
				}
			}
			#endregion
			#region Republic Of Lesan
			#region Sewers
			if (map.name == "LesanSewers_Entrance" || map.name == "LesanSewers_Undergrowth" || map.name == "LesanSewers_Junction" || map.name == "LesanSewers_DeadEnd")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Sewer Rat"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Sludge Toad"));
						map.enemies.Add(new Enemy("Sludge Toad"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Sewer Rat"));
						map.enemies.Add(new Enemy("Sludge Toad"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Sewer Rat"));
						map.enemies.Add(new Enemy("Sludge Toad"));
						map.enemies.Add(new Enemy("Sewer Rat"));
					}
				}
			}
			#endregion
			#region Castle
			if (map.name == "LesanCastle_GuardRoom" || map.name == "LesanCastle_Courtyard")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Lesan Guard"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Lesan Guard"));
						map.enemies.Add(new Enemy("Lesan Guard"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Lesan Guard"));
						map.enemies.Add(new Enemy("Lesan Guard"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Lesan Guard"));
						map.enemies.Add(new Enemy("Lesan Guard"));
						map.enemies.Add(new Enemy("Lesan Guard"));
					}
				}
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Lesan Guard"));
					map.enemies.Add(new Enemy("Lesan Guard"));
					map.enemies.Add(new Enemy("Lesan Guard"));
				}
			}

			// The prince's chambers always add the same three enemies, whatever nonEscapable is.
			if (map.name == "LesanCastle_PrinceChambers")
			{
				map.enemies.Add(new Enemy("Seer"));
				map.enemies.Add(new Enemy("Demon Prince"));
				map.enemies.Add(new Enemy("Seer"));
			}
			#endregion
			#endregion
			#region Locha Chasm
			if (map.name == "LochaChasm_Entrance" || map.name == "LochaChasm_WalkWay" || map.name == "LochaChasm_WorkArea" ||
				map.name == "LochaChasm_Junction" || map.name == "LochaChasm_DirtDump")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Cave Rat"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Spider"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Cave Rat"));
						map.enemies.Add(new Enemy("Spider"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Cave Rat"));
						map.enemies.Add(new Enemy("Spider"));
						map.enemies.Add(new Enemy("Cave Rat"));
					}
				}
			}
			#endregion
			#region Cayn Ruins
			if (map.name == "CaynRuins_Entrance" || map.name == "CaynRuins_EscapePath" || map.name == "CaynRuins_Maze")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Scarab"));
						map.enemies.Add(new Enemy("Scorpion"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Scarab"));
						map.enemies.Add(new Enemy("Scorpion"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Scarab"));
						map.enemies.Add(new Enemy("Scorpion"));
						map.enemies.Add(new Enemy("Scarab"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Scorpion"));
					}
				}
			}
			#endregion
			#region Nomad Caverns
			if (map.name == "NomadCavern_Stash")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("King Cayn"));
					map.enemies.Add(new Enemy("Undead Minion"));
				}
			}
			#endregion
			#region Rain Forest
			if (map.name == "RainForest_Entrance" || map.name == "RainForest_WetPath" || map.name == "RainForest_SignPath")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Bog Toad"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Bog Toad"));
						map.enemies.Add(new Enemy("Bog Bandit"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Black Widow"));
						map.enemies.Add(new Enemy("Bog Bandit"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Black Widow"));
						map.enemies.Add(new Enemy("Bog Toad"));
					}
				}
			}
			#endregion
			#region Tolak Village
			if (map.name == "TolakCaves_Entrance" || map.name == "TolakCaves_Junction" || map.name == "TolakCaves_Top" ||
				map.name == "TolakCaves_Left" || map.name == "TolakCaves_Bottom")
			{
				if (nonEscapable == false)
				{
					if (x == 0)
					{
						map.enemies.Add(new Enemy("Dark Rat"));
					}
					if (x == 1)
					{
						map.enemies.Add(new Enemy("Nebu Spider"));
					}
					if (x == 2)
					{
						map.enemies.Add(new Enemy("Nebu Spider"));
						map.enemies.Add(new Enemy("Dark Rat"));
					}
					if (x == 3)
					{
						map.enemies.Add(new Enemy("Nebu Spider"));
						map.enemies.Add(new Enemy("Dark Rat"));
					}
				}
			}
			if (map.name == "TolakCaves_BearShrine")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Bear Sage"));
				}
			}
			if (map.name == "TolakCaves_BirdShrine")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Bird Sage"));
				}
			}
			if (map.name == "TolakCaves_CatShrine")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Cat Sage"));
				}
			}
			#endregion
			#region Endless Abyss
			if (map.name == "JunasCastle_ThroneRoom")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Sorceress"));
				}
			}
			if (map.name == "EndlessAbyss_Court")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Rachel Devon"));
				}
			}
			if (map.name == "EndlessAbyss_HeartRoom")
			{
				if (nonEscapable == true)
				{
					map.enemies.Add(new Enemy("Lord Isaac"));
				}
			}

			#endregion
			// Load Magick For Battle
			LoadEnemyMagicks();

			// Load Textures and Coordinates
			foreach (Enemy enemy in map.enemies)
			{
				// Every enemy in the list gets its textures from the fresh battleContent and a new
				// position. That includes any enemy added before this call, whose earlier textures
				// were just disposed with the old manager.
				enemy.tex = battleContent.Load<Texture2D>("Enemies/" + enemy.texPath);

				enemy.weapons[0].tex = battleContent.Load<Texture2D>("Enemies/Weapons/" + enemy.weapons[0].texPath);

				// The spawn offset is Next(640)-320 and Next(480)-240, giving -320 to 319 across
				// and -240 to 239 up and down around the player. Clamping then works as in Update.
				enemy.pos = new Vector2(player.pos.X + map.rand.Next(640) - 320, player.pos.Y + map.rand.Next(480) - 240);

				// Keep Enemy Inside The Near Map Edges
				if (enemy.pos.X <= enemy.animations[enemy.currentAnimation].result.Width / 2)
					enemy.pos.X = enemy.animations[enemy.currentAnimation].result.Width / 2;

				if (enemy.pos.Y <= enemy.animations[enemy.currentAnimation].result.Height)
					enemy.pos.Y = enemy.animations[enemy.currentAnimation].result.Height;

				// Keep Enemy Inside The Far Map Edges
				if (enemy.pos.X >= map.size.X - (enemy.animations[enemy.currentAnimation].result.Width / 2))
					enemy.pos.X = map.size.X - (enemy.animations[enemy.currentAnimation].result.Width / 2);

				if (enemy.pos.Y >= map.size.Y) enemy.pos.Y = map.size.Y;

				enemy.collision = new Rectangle(
					(int)enemy.pos.X - enemy.animations[enemy.currentAnimation].result.Width / 2,
					(int)enemy.pos.Y - enemy.animations[enemy.currentAnimation].result.Height,
					enemy.animations[enemy.currentAnimation].result.Width,
					enemy.animations[enemy.currentAnimation].result.Height);

				// Check if it touches walls
				bool collision = false;
				// This first placement is kept if it overlaps no collidable tile. Otherwise the
				// loop below keeps placing the enemy again until it is clear.
				foreach (Tile collisionTile in map.tiles)
				{
					if (collisionTile.collidable == true)
					{
						if (enemy.collision.Intersects(collisionTile.collision))
						{
							collision = true;
						}
					}
				}
				while (collision == true)
				{
					enemy.pos = new Vector2(player.pos.X + map.rand.Next(640) - 320, player.pos.Y + map.rand.Next(480) - 240);

					// Keep Enemy Inside The Near Map Edges
					if (enemy.pos.X <= enemy.animations[enemy.currentAnimation].result.Width / 2)
						enemy.pos.X = enemy.animations[enemy.currentAnimation].result.Width / 2;

					if (enemy.pos.Y <= enemy.animations[enemy.currentAnimation].result.Height)
						enemy.pos.Y = enemy.animations[enemy.currentAnimation].result.Height;

					// Keep Enemy Inside The Far Map Edges
					if (enemy.pos.X >= map.size.X - (enemy.animations[enemy.currentAnimation].result.Width / 2))
						enemy.pos.X = map.size.X - (enemy.animations[enemy.currentAnimation].result.Width / 2);

					if (enemy.pos.Y >= map.size.Y) enemy.pos.Y = map.size.Y;

					enemy.collision = new Rectangle(
						(int)enemy.pos.X - enemy.animations[enemy.currentAnimation].result.Width / 2,
						(int)enemy.pos.Y - enemy.animations[enemy.currentAnimation].result.Height,
						enemy.animations[enemy.currentAnimation].result.Width,
						enemy.animations[enemy.currentAnimation].result.Height);

					// Check if it touches walls
					collision = false;
					foreach (Tile collisionTile in map.tiles)
					{
						if (collisionTile.collidable == true)
						{
							if (enemy.collision.Intersects(collisionTile.collision))
							{
								collision = true;
							}
						}
					}
				}
			}
			// Load Transition
			LoadTransition(0, Color.White, 10);
		}

		/// <summary>
		/// Plays the music that was playing when LoadBattle ran.
		/// </summary>
		public void EndBattle()
		{
			sound.PlayMusic(lastSound);
		}
		#endregion
		#region Other
		/// <summary>
		/// Reads the item database as tab-separated lines. The first line is read and discarded,
		/// then each later line adds an Item built from its first field, with the icon loaded from
		/// the shared Content manager. An empty file makes the first ReadLine return null, and
		/// Split then throws.
		/// </summary>
		public void LoadItems()
		{
			StreamReader sr = new StreamReader("Data/Database/Items.txt");
			string[] fields = sr.ReadLine().Split('\t');

			while (!sr.EndOfStream)
			{
				fields = sr.ReadLine().Split('\t');

				items.Add(new Item(fields[0]));
				items[items.Count - 1].tex = Content.Load<Texture2D>("System/Icons/" + items[items.Count - 1].texPath);
			}

			sr.Close();
		}

		/// <summary>
		/// Textures for owned weapons load only when missing. Particle and explosion textures load
		/// on every call whenever their paths are not empty, and the shared manager returns its
		/// cached copy for a path it has already loaded.
		/// </summary>
		public void LoadWeapons()
		{
			foreach (Weapon weapon in weapons)
			{
				if (weapon.tex == null)
				{
					weapon.tex = Content.Load<Texture2D>("Players/Weapons/" + weapon.texPath);
				}
				if (weapon.particleTexPath != "")
				{
					weapon.particleTex = Content.Load<Texture2D>("Skills/" + weapon.particleTexPath);
				}
				if (weapon.explosionTexPath != "")
				{
					weapon.explosionTex = Content.Load<Texture2D>("Explosions/" + weapon.explosionTexPath);
				}
			}
		}

		/// <summary>
		/// Adds quantity to every item whose name matches. A name that is not in the database
		/// changes nothing.
		/// </summary>
		public void AddItem(string name, int quantity)
		{
			foreach (Item item in items)
			{
				if (item.name == name)
				{
					item.Add(quantity);
				}
			}
		}

		/// <summary>
		/// Recreates playerContent, then loads the player sprite, both equipped weapons with their
		/// optional particle and explosion textures, and the player's magicks. Every player asset
		/// is reloaded together, and the old ones are released with the previous manager.
		/// </summary>
		public void LoadPlayer()
		{
			playerContent.Unload();
			playerContent.Dispose();
			playerContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

			player.tex = playerContent.Load<Texture2D>("Players/" + player.texPath);
			
			player.weapons[0].tex = playerContent.Load<Texture2D>("Players/Weapons/" + player.weapons[0].texPath);
			if (player.weapons[0].particleTexPath != "")
			{
				player.weapons[0].particleTex = playerContent.Load<Texture2D>("Skills/" + player.weapons[0].particleTexPath);
			}
			if (player.weapons[0].explosionTexPath != "")
			{
				player.weapons[0].explosionTex = playerContent.Load<Texture2D>("Explosions/" + player.weapons[0].explosionTexPath);
			}

			player.weapons[1].tex = playerContent.Load<Texture2D>("Players/Weapons/" + player.weapons[1].texPath);
			if (player.weapons[1].particleTexPath != "")
			{
				player.weapons[1].particleTex = playerContent.Load<Texture2D>("Skills/" + player.weapons[1].particleTexPath);
			}
			if (player.weapons[1].particleTexPath != "")
			{
				player.weapons[1].particleTex = playerContent.Load<Texture2D>("Skills/" + player.weapons[1].particleTexPath);
			}
			if (player.weapons[1].explosionTexPath != "")
			{
				player.weapons[1].explosionTex = playerContent.Load<Texture2D>("Explosions/" + player.weapons[1].explosionTexPath);
			}
			LoadPlayerMagicks();
		}

		/// <summary>
		/// Loads skill and explosion textures for known magicks that lack them, from the shared
		/// Content manager.
		/// </summary>
		public void LoadMagicks()
		{
			// Load Player Magick
			foreach (Magick magick in magicks)
			{
				if (magick.tex == null)
				{
					magick.tex = Content.Load<Texture2D>("Skills/" + magick.texPath);
				}
				if (magick.explosionTex == null)
				{
					magick.explosionTex = Content.Load<Texture2D>("Explosions/" + magick.explosionTexPath);
				}
			}
		}

		/// <summary>
		/// Loads textures the same way for the magicks of each enemy on the current map.
		/// </summary>
		public void LoadEnemyMagicks()
		{
			// Load Enemy Magick
			foreach (Enemy enemy in map.enemies)
			{
				foreach (Magick magick in enemy.magicks)
				{
					if (magick.tex == null)
					{
						magick.tex = Content.Load<Texture2D>("Skills/" + magick.texPath);
					}
					if (magick.explosionTex == null)
					{
						magick.explosionTex = Content.Load<Texture2D>("Explosions/" + magick.explosionTexPath);
					}
				}
			}
		}

		/// <summary>
		/// Works like LoadMagicks for the player's own list, but loads from playerContent, which
		/// LoadPlayer recreates.
		/// </summary>
		public void LoadPlayerMagicks()
		{
			foreach (Magick magick in player.magicks)
			{
				if (magick.tex == null)
				{
					magick.tex = playerContent.Load<Texture2D>("Skills/" + magick.texPath);
				}
				if (magick.explosionTex == null)
				{
					magick.explosionTex = playerContent.Load<Texture2D>("Explosions/" + magick.explosionTexPath);
				}
			}
		}

		/// <summary>
		/// Counts calls. When the 1000 ms countdown runs out, it stores the count in
		/// currentFrameRate and starts again. Called once per frame, this gives frames per second:
		/// 60 calls in one second leave currentFrameRate at 60.
		/// </summary>
		public void GetFrameRate(GameTime gametime)
		{
			frameRate++;
			frameRateTimer -= gametime.ElapsedGameTime.Milliseconds;
			if (frameRateTimer <= 0)
			{
				frameRateTimer = 1000;
				currentFrameRate = frameRate;
				frameRate = 0;
			}
		}

		/// <summary>
		/// Recreates tutContent, switches to Tutorial and loads one texture per pane path from
		/// Screens into the tutorial's pane list, in path order.
		/// </summary>
		public void LoadTutorial(string filename)
		{
			tutContent.Unload();
			tutContent.Dispose();
			tutContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

			currentState = CurrentState.Tutorial;
			tutorial = new Tutorial(filename);
			for (int x = 0; x < tutorial.panePaths.Count; x++)
			{
				tutorial.panes.Add(tutContent.Load<Texture2D>("Screens/" + tutorial.panePaths[x]));
			}
		}

		/// <summary>
		/// Creates the named credits and switches to Credits. The Credits block in Update decides
		/// what follows by that name.
		/// </summary>
		public void LoadCredits(string filename)
		{
			// no unloading because they will always be called
			credits = new Credits(filename);
			currentState = CurrentState.Credits;

		}

		/// <summary>
		/// Recreates worldContent, builds the world map under System from the unlocked locations
		/// and loads its texture, then switches to WorldMap.
		/// </summary>
		public void LoadWorldMap(string filename)
		{
			worldContent.Unload();
			worldContent.Dispose();
			worldContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);

			worldMap = new WorldMap("System/" + filename, locations);
			worldMap.tex = worldContent.Load<Texture2D>(worldMap.texPath);
			currentState = CurrentState.WorldMap;
		}

		/// <summary>
		/// Saves currentState as lastState, enters Transition and gives the transition a copy of
		/// the last frame drawn into target. Its overlay texture comes from mapContent, so inside
		/// LoadMap this call must follow the recreation of that manager. The 640*480 array must
		/// match target's size.
		/// </summary>
		public void LoadTransition(int tranType, Color color, int speed)
		{
			lastState = currentState;

			currentState = CurrentState.Transition;

			transition = new Transition(tranType, color, speed);
			transition.screenTex = mapContent.Load<Texture2D>(transition.screenTexPath);
			// Grab Screen For Transition
			Color[] screen = new Color[640 * 480];
			target.GetData<Color>(screen);
			lastScreen.SetData<Color>(screen);

			transition.screen = lastScreen;
		}

		/// <summary>
		/// Loads icons for map items that have none, from mapContent, so they are released on the
		/// next map load.
		/// </summary>
		public void LoadMapItems()
		{
			foreach (Item item in map.items)
			{
				if (item.tex == null)
				{
					item.tex = mapContent.Load<Texture2D>("System/Icons/" + item.texPath);
				}

			}
		}

		/// <summary>
		/// Clears the list, builds one LoadScreen per line of the load screen file, then loads each
		/// screen's texture from the shared Content manager.
		/// </summary>
		public void LoadScreens()
		{
			load_screens.Clear();
			// Create Load Screen
			StreamReader sr = new StreamReader("Data/Database/LoadScreens.txt");
			while (!sr.EndOfStream)
			{
				load_screens.Add(new LoadScreen(sr.ReadLine()));
			}
			sr.Close();

			foreach (LoadScreen load_screen in load_screens)
			{
				load_screen.screenTex = Content.Load<Texture2D>("Screens/" + load_screen.screenPath);
			}
		}

		/// <summary>
		/// Rolls Next(5) and shows a load screen only on 0, one time in five. It then picks one
		/// entry at random, makes it visible with a timer of 1000 and switches to LoadScreen. With
		/// no entries, nothing happens.
		/// </summary>
		public void DisplayLoadScreen()
		{
			Random rand = new Random();
			int rnd = rand.Next(5);

			if (rnd == 0 && load_screens.Count > 0)
			{
				int ls = rand.Next(load_screens.Count);

				load_screens[ls].isVisible = true;
				load_screens[ls].timer = 1000;
				currentState = Main.CurrentState.LoadScreen;
			}
		}
		#endregion
	}
}
