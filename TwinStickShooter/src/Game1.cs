/*
 * Runs the whole shooter: it loads assets and menus once, then each fixed-rate Update pass
 * advances the splash screen, the music fade, the network link, profile and storage prompts, the
 * pause menus, enemy spawning, and the player, enemy, pickup and flashy-pixel lists, and Draw
 * renders the world through a camera translation with a per-player HUD on top. Pause, online,
 * difficulty, game-over and music flags live in GlobalStuff, so menu callbacks, the update loop
 * and other classes all read the same state. Every spawned entity gets a string key from NewKey.
 * Spawns, kills, positions and pickups travel as '^'-separated messages of '*'-separated fields
 * that RecieveData applies by matching those keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.Reflection;

namespace TwinStickShooter {
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// The splash screen runs until its Update returns true. While ShowingIntro is set, Update
        /// skips all game logic and Draw shows only the splash.
        /// </summary>
        private SplashScreen Intro;
        private bool ShowingIntro = true;
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Viewport view;
        Effect effect;
        /// <summary>
        /// Counts unpaused update passes. It paces the score drain and game-over check (every 30th
        /// pass) and is fed, divided by 50 or 25, to the shader's frame parameter to animate the
        /// colour slides.
        /// </summary>
        int frame;
        /// <summary>
        /// Starts at 1000. It is replaced by a value loaded from storage or by any player score
        /// that beats it when the game ends or the final boss dies.
        /// </summary>
        int HighScore = 1000;

        /// <summary>
        /// Spawn countdown, decremented once per player per unpaused pass. When it reaches zero it
        /// is reset to MaxEnemyCounter plus the spawned type's SpawnTickerMod. With one player, the
        /// first spawn attempt comes after 30 passes, about one second at the 30 Hz step set in the
        /// constructor.
        /// </summary>
        int EnemyCounter = 30;
        int MaxEnemyCounter = 61;
        Random random;
        Texture2D HealthBar;
        Texture2D LevelBar;
        SpriteFont MessageFont;
        int PlayerCount = 1;
        /// <summary>
        /// Keyboard state saved at the end of the previous pass. Key actions compare against it so
        /// a held key fires only once.
        /// </summary>
        KeyboardState PrevKS;
        BackgroundText backgroundText;
        /// <summary>
        /// Set when a pad joins. On the next pass with the Guide closed, this chooses between
        /// opening the storage selector (gamer signed in on ProfileSelectIndex) and showing the
        /// no-saving notice.
        /// </summary>
        bool ShowProfileSelect;
        PlayerIndex ProfileSelectIndex;

        /// <summary>
        /// Raised after the storage selector is requested. It makes the following pass skip all
        /// gameplay and input once, then clears.
        /// </summary>
        bool ShowStorageDevice;
        StorageDevice storage;

        /// <summary>
        /// World entity lists, created in LoadContent and emptied by ExitGame. Network messages
        /// find entries in them by their Key string.
        /// </summary>
        List<PickUp> PickUps;
        List<FlashyPixel> FlashyPixels;
        List<Enemy> Enemies;
        List<Player> Players;

        /// <summary>
        /// Each box that is shown also sets GlobalStuff.Paused. Its trigger callbacks are what
        /// clear it again.
        /// </summary>
        OddsNEnds.MessageBox msgStartMenu;
        OddsNEnds.MessageBox msgGameOver;
        OddsNEnds.MessageBox msgGameCompleted;
        OddsNEnds.MessageBox msgReconnect;
        OddsNEnds.MessageBox msgNoSaving;

        /// <summary>
        /// World bounds in pixels. Players, pickups and pixels are kept between the title-safe
        /// origin and these maxima, and enemies spawn just beyond them.
        /// </summary>
        Vector2 MapSize = new Vector2(1500, 800);
        /// <summary>
        /// Translation applied to every world-space sprite batch. UpdatePlayers recomputes it as
        /// the negative of the camera's top-left corner.
        /// </summary>
        Vector2 MapPosition = new Vector2();

        Texture2D BackgroundMap;

        /// <summary>
        /// Running counter behind NewKey. It is never reset, so keys within one side stay unique
        /// for the whole run.
        /// </summary>
        int KeyNum = 0;
        bool TryingToConnect;
        bool IsHost;
        /// <summary>
        /// Prefix for new keys. Host and client mint keys with different first letters, so the two
        /// peers' keys do not collide in the shared lists.
        /// </summary>
        string KeyStarter { get { if (IsHost) return "A"; else return "B"; } }

        List<Song> Songs;

        public Game1() {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // Requests a 1280x720 back buffer. LoadContent captures the resulting viewport once
            // into view.
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;
            // 333333 ticks of 100 ns is about 33.3 ms, so the fixed-step loop calls Update about
            // 30 times a second. GlobalStuff gets a copy for other classes to time against.
            TargetElapsedTime = new TimeSpan(333333);
            GlobalStuff.TargetElapsedTime = TargetElapsedTime;
            // Sized for the four gamepad slots. Both arrays are indexed by the PlayerIndex cast to
            // int.
            GlobalStuff.PlayerJoined = new bool[4];
            GlobalStuff.PrevGS = new GamePadState[4];

            // Guide and Gamer.SignedInGamers, used for sign-in, trial checks and the marketplace,
            // need this component to be registered.
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();
        }

        /// <summary>
        /// Builds a local player on slot playerIndex with fresh PlayerData at the map centre, (750,
        /// 400) for the 1500x800 map, and a new key. Callers set PlayerJoined first so a slot is
        /// loaded once.
        /// </summary>
        private void LoadPlayer(PlayerIndex playerIndex) {
            PlayerData playerData = new PlayerData();

            Player p = new Player(Content.Load<Texture2D>("txtrPlayer/Player"), playerData, playerIndex);
            p.Position = new Vector2(MapSize.X / 2, MapSize.Y / 2);
            p.Key = NewKey();
            Players.Add(p);
        }

        /// <summary>
        /// Returns the prefix plus the next counter value. A host's first call gives "A1" and a
        /// client's "B1"; after that, calls give "A2", "B2" and so on.
        /// </summary>
        private string NewKey() {
            KeyNum += 1;
            return KeyStarter + KeyNum.ToString();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Captured once, so the title-safe area and viewport size used for clamping and HUD
            // layout are not updated if the window changes later.
            view = GraphicsDevice.Viewport;

            // Published through GlobalStuff so other classes can load content and create graphics
            // resources without a reference to this game.
            GlobalStuff.Content = Content;
            GlobalStuff.graphicsDevice = GraphicsDevice;
            effect = Content.Load<Effect>("Effect1");
            MessageFont = Content.Load<SpriteFont>(@"txtrUI\MessageFont");
            random = new Random();
            Players = new List<Player>();
            Enemies = new List<Enemy>();
            PickUps = new List<PickUp>();
            FlashyPixels = new List<FlashyPixel>();
            // Loads every enemy, flashy and pickup texture before play, so the ContentManager
            // returns cached copies when those assets are loaded again mid-game.
            LoadEnemies();
            FlashyPixel.LoadFlashies();
            HealthBar = Content.Load<Texture2D>(@"txtrUI\Health");
            LevelBar = Content.Load<Texture2D>(@"txtrUI\Level");
            backgroundText = new BackgroundText();
            BackgroundMap = Content.Load<Texture2D>(@"txtrUI\BackgroundMap");

            Intro = new SplashScreen();

            // 1 shows as Normal. CheckStartMenu maps 2 to Hard, 3 to Expert and any other value to
            // 6 (Impossible).
            GlobalStuff.Difficulty = 1;

            // Placeholder text only. Every path that shows or draws the start menu first replaces
            // it with CheckStartMenu's output.
            string str = "Game paused, press Start to resume or back to restart game. \r\n[]*Y[]: Toggle Music \r\n[]*X[]: Normal";
            str += "\r\n[]*A[]: Purchase Game";

            msgStartMenu = new OddsNEnds.MessageBox(graphics.GraphicsDevice, str, null, true, MessageFont, Content);
            // All five triggers sit at the box's inner bottom-right corner. They map A/Space to
            // purchase, Start/Escape to resume, Back/Back to return to the title, Y/Y to toggle
            // music and X/X to cycle difficulty.
            msgStartMenu.AddTrigger(new Vector2(msgStartMenu.Size.X - msgStartMenu.boarderWidth, msgStartMenu.Size.Y - msgStartMenu.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(PurchaseGame), Buttons.A, Keys.Space);
            msgStartMenu.AddTrigger(new Vector2(msgStartMenu.Size.X - msgStartMenu.boarderWidth, msgStartMenu.Size.Y - msgStartMenu.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(CloseStartMenu), Buttons.Start, Keys.Escape);
            msgStartMenu.AddTrigger(new Vector2(msgStartMenu.Size.X - msgStartMenu.boarderWidth, msgStartMenu.Size.Y - msgStartMenu.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(ExitGame), Buttons.Back, Keys.Back);
            msgStartMenu.AddTrigger(new Vector2(msgStartMenu.Size.X - msgStartMenu.boarderWidth, msgStartMenu.Size.Y - msgStartMenu.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(MuteMusic), Buttons.Y, Keys.Y);
            msgStartMenu.AddTrigger(new Vector2(msgStartMenu.Size.X - msgStartMenu.boarderWidth, msgStartMenu.Size.Y - msgStartMenu.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(ChangeDifficulty), Buttons.X, Keys.X);

            // Shown once when the first player's health reaches zero. Its A/Enter trigger only
            // closes it and unpauses, so play continues with the score held.
            msgGameOver = new OddsNEnds.MessageBox(graphics.GraphicsDevice, "Congratulations! You just lost. I'm a nice guy so you can keep playing, but you're score will not be counted.", null, true, MessageFont, Content);
            msgGameOver.AddTrigger(new Vector2(msgGameOver.Size.X - msgGameOver.boarderWidth, msgGameOver.Size.Y - msgGameOver.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(CloseMenu), Buttons.A, Keys.Enter);

            // Shown when the ending boss dies for the first time. A/Escape closes it and unpauses.
            msgGameCompleted = new OddsNEnds.MessageBox(graphics.GraphicsDevice, "Wow, you defeated all the enemies and the final boss! You're amazing. You can keep playing, but you're score will not increase anymore.", null, true, MessageFont, Content);
            msgGameCompleted.AddTrigger(new Vector2(msgGameCompleted.Size.X - msgGameCompleted.boarderWidth, msgGameCompleted.Size.Y - msgGameCompleted.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(CloseMenu), Buttons.A, Keys.Escape);

            msgReconnect = new OddsNEnds.MessageBox(graphics.GraphicsDevice, "Please Reconnect Controller.", null, true, MessageFont, Content);
            // This trigger, and the no-saving one below, is placed using msgGameOver's size rather
            // than its own box's size.
            msgReconnect.AddTrigger(new Vector2(msgGameOver.Size.X - msgGameOver.boarderWidth, msgGameOver.Size.Y - msgGameOver.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(CloseReconnectMenu), Buttons.A, Keys.Enter);

            msgNoSaving = new OddsNEnds.MessageBox(graphics.GraphicsDevice, "High Score will not be saved. Exit to the main menu and choose a profile to save.", null, true, MessageFont, Content);
            msgNoSaving.AddTrigger(new Vector2(msgGameOver.Size.X - msgGameOver.boarderWidth, msgGameOver.Size.Y - msgGameOver.boarderWidth), new OddsNEnds.MessageBox.Trigger.Activate(CloseMenu), Buttons.A, Keys.Enter);

            // Songs loop on their own. Song changes happen only through the state-change handler
            // or a direct Play call.
            MediaPlayer.IsRepeating = true;
            Songs = new List<Song>();
            Songs.Add(Content.Load<Song>("Music/90"));
            Songs.Add(Content.Load<Song>("Music/128.5"));
            Songs.Add(Content.Load<Song>("Music/450"));
            // Starts true so that the state change caused by the intro's Play(Songs[0]) is
            // absorbed by the handler instead of restarting a song.
            GlobalStuff.HoldMusic = true;
            MediaPlayer.Volume = 1.0f;
            // Index into Songs that the handler plays after the next stop. ExitGame sets it to 0
            // before fading out.
            GlobalStuff.SongToPlayNext = 0;
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
        }

        /// <summary>
        /// Walks the embedded E and B enemy resources by number until the first missing one. It
        /// then loads the flashy and pickup textures into the content cache.
        /// </summary>
        private void LoadEnemies() {
            int i = 1;

            while (Assembly.GetExecutingAssembly().GetManifestResourceInfo("TwinStickShooter.dataEnemies.E" + i.ToString() + ".xml") != null) {
                i++;
            }
            i = 1;
            while (Assembly.GetExecutingAssembly().GetManifestResourceInfo("TwinStickShooter.dataEnemies.B" + i.ToString() + ".xml") != null) {
                i++;
            }

            // One texture per FlashieNumbers entry, named by that entry's value. FlashyPixel draws
            // these as the pixel's denomination.
            for (i = 0; i < FlashyPixel.FlashieNumbers.Count(); i++) {
                Content.Load<Texture2D>("txtrFlashies/Flashies" + FlashyPixel.FlashieNumbers[i]);
            }


            Content.Load<Texture2D>(@"txtrPickUps/Automatic");
            Content.Load<Texture2D>(@"txtrPickUps/Fire");
            Content.Load<Texture2D>(@"txtrPickUps/Gold");
            Content.Load<Texture2D>(@"txtrPickUps/Health10");
            Content.Load<Texture2D>(@"txtrPickUps/Health50");
            Content.Load<Texture2D>(@"txtrPickUps/Ice");
            Content.Load<Texture2D>(@"txtrPickUps/Shield10");
            Content.Load<Texture2D>(@"txtrPickUps/Shield50");
            Content.Load<Texture2D>(@"txtrPickUps/ShotGun");
            Content.Load<Texture2D>(@"txtrPickUps/SpeedBoots");
        }

        /// <summary>
        /// Alternates on each MediaPlayer state change. When HoldMusic is false, it restores full
        /// volume and plays SongToPlayNext, setting HoldMusic so that the change caused by this
        /// very Play call is ignored. For example, a fade ending in Stop triggers the replay, and
        /// the replay's own event only flips HoldMusic back to false.
        /// </summary>
        void MediaPlayer_MediaStateChanged(object sender, EventArgs e) {
            if (!GlobalStuff.HoldMusic) {
                MediaPlayer.Volume = 1.0f;
                GlobalStuff.HoldMusic = true;
                MediaPlayer.Play(Songs[GlobalStuff.SongToPlayNext]);
            }
            else {
                GlobalStuff.HoldMusic = false;
            }
        }

        /// <summary>
        /// Builds the pause-menu text for the current difficulty. It is also where an out-of-range
        /// difficulty is normalised.
        /// </summary>
        private string CheckStartMenu() {
            string difficulty = "";
            if (GlobalStuff.Difficulty == 1) {
                difficulty = "Normal";
            }
            else if (GlobalStuff.Difficulty == 2) {
                difficulty = "Hard";
            }
            else if (GlobalStuff.Difficulty == 3) {
                difficulty = "Expert";
            }
            else {
                // Any value other than 1 to 3, including the 4 that ChangeDifficulty produces, is
                // turned into 6. Difficulty is the divisor in the score drain and blocks Health10
                // drops at 5 or above.
                GlobalStuff.Difficulty = 6;
                difficulty = "Impossible";
            }

            string str = "Game paused, press Start to resume or Back to restart game. \r\n[]*Y[]: Toggle Music \r\n[]*X[]: " + difficulty;

            // In trial mode the purchase line is added once, and only if at least one joined
            // player's signed-in gamer may buy content.
            if (Guide.IsTrialMode) {
                for (int i = 0; i < Players.Count; i++) {
                    SignedInGamer gamer = Gamer.SignedInGamers[Players[i].playerIndex];
                    if (gamer != null) {
                        GamerPrivileges priv = gamer.Privileges;
                        if (priv.AllowPurchaseContent) {
                            str += "\r\n[]*A[]: Purchase Game";
                            break;
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Opens the marketplace for the first joined player whose gamer has the purchase
        /// privilege, then rebuilds the menu text so the purchase line drops out once trial mode
        /// ends.
        /// </summary>
        private void PurchaseGame(OddsNEnds.MessageBox parent) {
            for (int i = 0; i < Players.Count; i++) {
                SignedInGamer gamer = Gamer.SignedInGamers[Players[i].playerIndex];
                if (gamer != null) {
                    GamerPrivileges priv = gamer.Privileges;
                    if (priv.AllowPurchaseContent) {
                        Guide.ShowMarketplace(Players[i].playerIndex);
                        break;
                    }
                }
            }
            msgStartMenu.Text = CheckStartMenu();
        }

        /// <summary>
        /// Besides closing the box, this clears ControllerDisconnected on every player, so the
        /// reconnect box stops receiving input for all of them.
        /// </summary>
        private void CloseReconnectMenu(OddsNEnds.MessageBox parent) {
            parent.Close();
            GlobalStuff.Paused = false;
            for (int i = 0; i < Players.Count; i++) {
                Players[i].ControllerDisconnected = false;
            }
        }
        private void CloseMenu(OddsNEnds.MessageBox parent) {
            parent.Close();
            GlobalStuff.Paused = false;
        }
        /// <summary>
        /// Unpauses only when Close reports success, so a failed close leaves the game paused
        /// behind the menu.
        /// </summary>
        private void CloseStartMenu(OddsNEnds.MessageBox parent) {
            if (msgStartMenu.Close()) {
                GlobalStuff.Paused = false;
            }
        }
        /// <summary>
        /// Returns to the title state from the pause menu without leaving the application. It
        /// clears every player, entity and joined slot, resets the camera and background text, and
        /// fades the music back to the first song.
        /// </summary>
        private void ExitGame(OddsNEnds.MessageBox parent) {
            parent.Close();
            // Forces the box's Frame, Closing and Open fields to resting values right after Close,
            // so the menu is fully shut before the next pass.
            parent.Frame = 0;
            parent.Closing = false;
            parent.Open = false;
            GlobalStuff.Paused = false;
            Players.Clear();
            // A fade is started only when a later song is current. The handler then plays Songs[0]
            // when MediaPlayer.Stop fires its state change.
            if (GlobalStuff.SongToPlayNext != 0) {
                GlobalStuff.SongToPlayNext = 0;
                GlobalStuff.FadingOut = true;
                GlobalStuff.FadeCount = 1f;
            }
            backgroundText.Counter = 0;
            backgroundText.CurrentText = 0;
            backgroundText.ShowPressStart = true;
            backgroundText.showing = BackgroundText.Showing.PressStart;
            backgroundText.Position = Vector2.Zero;
            backgroundText.Texts.Clear();
            backgroundText.FadeCounter = 1.0f;
            MapPosition = new Vector2();
            for (int i = 0; i < GlobalStuff.PlayerJoined.Length; i++) {
                GlobalStuff.PlayerJoined[i] = false;
            }
            Enemies.Clear();
            PickUps.Clear();
            FlashyPixels.Clear();
            // Records each pad's current state as the previous state. The Back or Start press that
            // triggered the exit is then not seen as a new press by the join and exit checks on
            // the next pass.
            for (int i = 0; i < GlobalStuff.PlayerJoined.Length; i++) {
                GlobalStuff.PrevGS[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Toggles between silent and full volume. Any non-zero volume, such as one mid-fade,
        /// counts as on and is muted.
        /// </summary>
        private void MuteMusic(OddsNEnds.MessageBox parent) {
            if (MediaPlayer.Volume != 0)
                MediaPlayer.Volume = 0;
            else
                MediaPlayer.Volume = 1.0f;
        }

        /// <summary>
        /// Cycles 1, 2, 3, 4, then back to 1 once the value passes 4. CheckStartMenu immediately
        /// turns 4 into 6, so pressing X on Expert gives Impossible (6), and the next press goes 6
        /// to 7, which wraps to 1 (Normal).
        /// </summary>
        private void ChangeDifficulty(OddsNEnds.MessageBox parent) {
            GlobalStuff.Difficulty++;
            if (GlobalStuff.Difficulty > 4)
                GlobalStuff.Difficulty = 1;
            parent.Text = CheckStartMenu();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() {
        }

        /// <summary>
        /// Moves every player, keeps each rotated sprite inside the map, then recentres the camera
        /// on the average position of local players. The result is stored as the translation that
        /// world batches apply.
        /// </summary>
        public void UpdatePlayers() {
            if (Players.Count > 0) {
                int MapPositionCount = 0;
                Vector2 MapPositionTot = Vector2.Zero;
                for (int i = 0; i < Players.Count; i++) {
                    // Cleared before each player's Update so that Fired reflects only shots taken
                    // in this pass.
                    Players[i].Fired = false;
                    // Half-width and half-height of the rotated sprite's bounding box: w/2·|cos r|
                    // + h/2·|sin r|. For a 40x20 texture at r = π/2, playerWidth = 20·0 + 10·1 =
                    // 10 and playerHeight = 10·0 + 20·1 = 20, so the clamps respect the sprite's
                    // turned footprint.
                    float playerWidth = Players[i].txtrPlayer.Width / 2 * (float)Math.Abs(Math.Cos(Players[i].Rotation)) + (Players[i].txtrPlayer.Height / 2) * (float)Math.Abs(Math.Sin(Players[i].Rotation));
                    float playerHeight = (Players[i].txtrPlayer.Height / 2) * (float)Math.Abs(Math.Cos(Players[i].Rotation)) + Players[i].txtrPlayer.Width / 2 * (float)Math.Abs(Math.Sin(Players[i].Rotation));
                    // Players receive the camera translation from the previous pass, because
                    // MapPosition is recomputed only after every player has moved.
                    Players[i].Update(MapPosition);

                    // Left and top limits are the title-safe origin, while right and bottom limits
                    // are the raw map size. The map's playable area therefore starts at the
                    // safe-area offset.
                    if (Players[i].Position.X - playerWidth <= view.TitleSafeArea.X) {
                        Players[i].Position.X = view.TitleSafeArea.X + playerWidth;
                    }
                    else if (Players[i].Position.X + playerWidth >= MapSize.X) {
                        Players[i].Position.X = MapSize.X - playerWidth;
                    }
                    if (Players[i].Position.Y - playerHeight <= view.TitleSafeArea.Y) {
                        Players[i].Position.Y = view.TitleSafeArea.Y + playerHeight;
                    }
                    else if (Players[i].Position.Y + playerHeight >= MapSize.Y) {
                        Players[i].Position.Y = MapSize.Y - playerHeight;
                    }
                    // Only players created on this machine steer the camera. Remote players from
                    // the network can move off screen.
                    if (Players[i].Local) {
                        MapPositionTot += Players[i].Position;
                        MapPositionCount++;
                    }
                }
                // Average position of the local players, which becomes the camera centre after
                // clamping.
                MapPosition = MapPositionTot / MapPositionCount;
                // Keeps the centre at least half a safe area away from each map edge, so the view
                // never shows beyond the map's right or bottom limit.
                if (MapPosition.X < view.TitleSafeArea.Width / 2 + view.TitleSafeArea.X) {
                    MapPosition.X = view.TitleSafeArea.Width / 2 + view.TitleSafeArea.X;
                }
                else if (MapPosition.X > MapSize.X - view.TitleSafeArea.Width / 2) {
                    MapPosition.X = MapSize.X - view.TitleSafeArea.Width / 2;
                }
                if (MapPosition.Y < view.TitleSafeArea.Height / 2 + view.TitleSafeArea.Y) {
                    MapPosition.Y = view.TitleSafeArea.Height / 2 + view.TitleSafeArea.Y;
                }
                else if (MapPosition.Y > MapSize.Y - view.TitleSafeArea.Height / 2) {
                    MapPosition.Y = MapSize.Y - view.TitleSafeArea.Height / 2;
                }
                // Turns the centre into a translation. With a clamped centre of (750, 400) on a
                // 1280x720 viewport, this yields (750 − 640, 400 − 360) = (110, 40), negated to
                // (−110, −40).
                MapPosition -= new Vector2(view.Width / 2, view.Height / 2);
                MapPosition *= -1;
            }
        }

        /// <summary>
        /// Only an offline game or the host spawns enemies; clients receive them through "E*N"
        /// messages. Each player gets a spawn check per pass, driven by that player's level.
        /// </summary>
        public void CreateEnemies() {
            if (!GlobalStuff.Online || IsHost) {
                string EnemyTypes = "";

                for (int i = 0; i < Players.Count; i++) {
                    EnemyCounter--;
                    // Caps the live enemy count at the larger of 10 and the player's level. After
                    // the game is completed, the 10 becomes Level/3.
                    int EnemyMax = 10;
                    if (GlobalStuff.GameCompleted)
                        EnemyMax = Players[i].Level / 3;
                    if (EnemyCounter <= 0 && Enemies.Count < Math.Max(EnemyMax, Players[i].Level)) {
                        EnemyCounter = MaxEnemyCounter;
                        // Roll window for the regular type. At level 10, Min = (10 − 8)/2·90 = 90
                        // and the upper bound is 90·10/2 = 450, so the roll is in [90, 450). At
                        // level 4, Min is −180 and is raised to 0, giving [0, 180). Higher levels
                        // therefore skip low Rarity values.
                        int Min = (int)(((float)Players[i].Level - 8) / 2 * 90);
                        if (GlobalStuff.GameCompleted)
                            Min = 0;

                        int TempLevel = Players[i].Level;

                        // After completion, Min is 0 and the upper bound stops growing past level
                        // 31, which is 1395.
                        if (GlobalStuff.GameCompleted)
                            TempLevel = Math.Min(Players[i].Level, 31);

                        int randomNumber = random.Next(Math.Max(Min, 0), (int)(90 * ((float)TempLevel / 2)));
                        Enemy enemy = null;
                        int j = 1;
                        // Loads E1, E2 and so on in order and takes the first type whose Rarity
                        // exceeds the roll. If none does, enemy stays null and no regular enemy
                        // spawns this time.
                        while (Assembly.GetExecutingAssembly().GetManifestResourceInfo("TwinStickShooter.dataEnemies.E" + j.ToString() + ".xml") != null) {
                            EnemyType type = EnemyType.LoadEnemy("E" + j.ToString());
                            if (randomNumber < type.Rarity) {
                                EnemyTypes = "E" + j.ToString();
                                enemy = new Enemy(type, random, Players[i].TotalPlayerSpeed - 0.5f);
                                break;
                            }
                            j++;
                        }
                        j = 1;
                        // Boss j is due from level 9·j, so B1 at level 9 and B2 at level 18. It
                        // appears only if it has not yet been shown to this player or killed in
                        // their saved data. A due boss replaces the regular pick, and BossShowed
                        // stops it from spawning twice.
                        while (Assembly.GetExecutingAssembly().GetManifestResourceInfo("TwinStickShooter.dataEnemies.B" + j.ToString() + ".xml") != null) {
                            EnemyType type = EnemyType.LoadEnemy("B" + j.ToString());
                            if ((Players[i].Level >= (j * 9)) && (Players[i].BossShowed[j - 1] == false) && (Players[i].playerData.BossKilled[j - 1] == false)) {
                                EnemyTypes = "B" + j.ToString();
                                Players[i].BossShowed[j - 1] = true;
                                enemy = new Enemy(type, random, Players[i].TotalPlayerSpeed - 0.5f);
                                break;
                            }
                            j++;
                        }
                        // The chosen enemy serves only as a template. SpawnCount + 1 fresh copies
                        // are actually added, and the type's SpawnTickerMod lengthens or shortens
                        // the wait before the next spawn.
                        if (enemy != null) {
                            EnemyCounter += enemy.EnemyType.SpawnTickerMod;
                            for (int k = 0; k < enemy.EnemyType.SpawnCount + 1; k++) {
                                Enemy enemy1 = new Enemy(enemy.EnemyType, random, Players[i].TotalPlayerSpeed - 0.5f);
                                Vector2 random2 = new Vector2(random.Next(0, (int)MapSize.X), random.Next(0, (int)MapSize.Y));
                                // Picks a random map point and compares x/(W/2) with y/(H/2),
                                // where W and H are the safe-area size. With W/2 = 500, H/2 = 300
                                // and the point (200, 400), 500/200 = 2.5 beats 300/400 = 0.75, so
                                // the enemy enters from a side; since x < 750 it is the left edge
                                // at y = 400.
                                if (Math.Abs(view.TitleSafeArea.Width / 2 / (random2.X)) > Math.Abs(view.TitleSafeArea.Height / 2 / random2.Y)) {
                                    if (random2.X < MapSize.X / 2) {
                                        // Places the enemy outside the map by half its texture
                                        // plus 10% of the viewport, so it walks in from off
                                        // screen.
                                        enemy1.Position.X = -enemy1.EnemyType.txtrEnemy.Width / 2 - view.Width * 0.1f;
                                        enemy1.Position.Y = random2.Y;
                                    }
                                    else {
                                        enemy1.Position.X = MapSize.X + enemy1.EnemyType.txtrEnemy.Width / 2 + view.Width * 0.1f;
                                        enemy1.Position.Y = random2.Y;
                                    }
                                }
                                else {
                                    if (random2.Y < MapSize.Y / 2) {
                                        enemy1.Position.X = random2.X;
                                        enemy1.Position.Y = -enemy1.EnemyType.txtrEnemy.Height / 2 - view.Height * 0.1f;
                                    }
                                    else {
                                        enemy1.Position.X = random2.X;
                                        enemy1.Position.Y = MapSize.Y + enemy1.EnemyType.txtrEnemy.Height / 2 + view.Height * 0.1f;
                                    }
                                }

                                // Adds speed jitter in [−0.2, 0.2) on the enemy's type. The
                                // resulting speed is included in the spawn message so peers copy
                                // it exactly.
                                enemy1.EnemyType.Speed += ((float)random.Next(-200, 200) / 1000);
                                enemy1.Key = NewKey();
                                Enemies.Add(enemy1);
                                // Spawn message "^key*E*N*type*x*y*speed". Coordinates are
                                // truncated to integers. RecieveData parses the last three fields
                                // as floats.
                                string str = "^" + enemy1.Key + "*E*N*" + EnemyTypes + "*" + ((int)enemy1.Position.X).ToString() + "*" + ((int)enemy1.Position.Y).ToString() + "*" + (enemy1.EnemyType.Speed).ToString();
                                if (GlobalStuff.Online && IsHost) {
                                    WindowsNetwork.AddToData(str);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances each enemy. Dead ones are removed, split into children and announced; live ones
        /// broadcast their position when a local player is being chased, and may drop timed
        /// pickups.
        /// </summary>
        public void UpdateEnemies() {
            for (int i = 0; i < Enemies.Count; i++) {
                // Enemy.Update returns true when the enemy should die. It receives the player list
                // by reference so it can damage or track players.
                if (Enemies[i].Update(ref Players)) {
                    KillEnemy(Enemies[i], true);
                    // Kill message "^key*E*K". Any split children's spawn messages are appended to
                    // the same string, so a peer applies the kill and the new enemies together.
                    string str = "^" + Enemies[i].Key + "*E*K";

                    if (Enemies[i].EnemyType.Splitable) {
                        for (int j = 0; j < Enemies[i].EnemyType.SplitCount; j++) {
                            // Children are loaded by SplitType, scattered within one texture size
                            // of the parent, and sped by the first player's speed. They go to the
                            // end of the list, so this same loop updates them later in the pass.
                            Enemy enemy1 = new Enemy(EnemyType.LoadEnemy(Enemies[i].EnemyType.SplitType), random, Players[0].TotalPlayerSpeed);
                            enemy1.Position = Enemies[i].Position;
                            enemy1.Position.X += random.Next(-Enemies[i].EnemyType.txtrEnemy.Width, Enemies[i].EnemyType.txtrEnemy.Width);
                            enemy1.Position.Y += random.Next(-Enemies[i].EnemyType.txtrEnemy.Height, Enemies[i].EnemyType.txtrEnemy.Height);
                            enemy1.Key = NewKey();
                            enemy1.EnemyType.Speed += ((float)random.Next(-200, 200) / 1000);
                            str += "^" + enemy1.Key + "*E*N*" + Enemies[i].EnemyType.SplitType + "*" + ((int)enemy1.Position.X).ToString() + "*" + ((int)enemy1.Position.Y).ToString() + "*" + (enemy1.EnemyType.Speed).ToString();
                            Enemies.Add(enemy1);
                        }
                    }
                    if (GlobalStuff.Online) {
                        WindowsNetwork.AddToData(str);
                    }
                    // Removing shifts later entries down one place. i-- makes the loop revisit
                    // this index instead of skipping the next enemy.
                    Enemies.Remove(Enemies[i]);
                    i--;
                }
                else {
                    // Only the peer whose local player is being chased reports this enemy's
                    // position and velocity, so each enemy's position comes from one side.
                    if (GlobalStuff.Online && Enemies[i].Chasee.Local) {
                        if (Math.IEEERemainder(frame, 1) == 0) {
                            string str =

                            "^" + Enemies[i].Key + "*E*Pos*" + ((int)Enemies[i].Position.X).ToString() + "*" + ((int)Enemies[i].Position.Y).ToString() + "*" + Enemies[i].Velocity.X.ToString() + "*" + Enemies[i].Velocity.Y.ToString();

                            WindowsNetwork.AddToData(str);
                        }
                    }
                    // Types flagged PickUpDrop leave a pickup of their configured kind whenever
                    // the enemy's Frame is a multiple of DropFrequency. The pickup is keyed and
                    // announced like any other.
                    if (Enemies[i].EnemyType.PickUpDrop) {
                        if (((int)Math.IEEERemainder(Enemies[i].Frame, Enemies[i].EnemyType.DropFrequency)) == 0) {
                            PickUp pickUp = new PickUp(PickUpType.LoadPickUp(Enemies[i].EnemyType.PickUp));
                            pickUp.Position = Enemies[i].Position;
                            pickUp.Key = NewKey();
                            AddPickUpOnline(pickUp, Enemies[i].EnemyType.PickUp);
                            PickUps.Add(pickUp);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a dead enemy into experience pixels and optional pickups, and handles the ending
        /// boss. The Killed flag makes repeat calls for the same enemy, such as a network kill
        /// arriving after a local one, do nothing.
        /// </summary>
        private void KillEnemy(Enemy enemy, bool DropPickUp) {
            if (!enemy.Killed) {
                // The first ending-boss kill holds the score, pauses, shows the completion box and
                // saves a beaten high score if a storage device was chosen. Later ending-boss
                // kills only keep GameCompleted set.
                if (enemy.EnemyType.EndingBoss == true) {
                    if (GlobalStuff.GameCompleted == false) {
                        GlobalStuff.HoldScore = true;
                        GlobalStuff.GameCompleted = true;
                        GlobalStuff.Paused = true;
                        msgGameCompleted.Show();
                        for (int i = 0; i < Players.Count; i++) {
                            if (Players[i].Score > HighScore) {
                                HighScore = Players[i].Score;
                                if (storage != null)
                                    OddsNEnds.SaveData(storage, typeof(int), HighScore, "Abmastrophy");
                            }
                        }

                    }
                }
                if (enemy.EnemyType.EndingBoss)
                    GlobalStuff.GameCompleted = true;
                enemy.Killed = true;
                Random random = new Random();
                // Spawns experience as pixels, ten units per experience point, less 2 units for
                // every level the first player has above 20. Experience 5 at level 25 gives 50 −
                // 10 = 40 units.
                for (int i = 0; i < enemy.EnemyType.Experience * 10 - Math.Max(0, (Players[0].Level - 20) * 2); i++) {
                    // Random direction in radians from 0 to 6.27, just short of a full turn, with
                    // a speed between the pixel's MinSpeed and MaxSpeed.
                    float angle = (float)random.Next(0, 628) / 100;
                    FlashyPixel pixel = new FlashyPixel(random);
                    pixel.Position = enemy.Position;
                    float Speed = random.Next(pixel.MinSpeed, pixel.MaxSpeed);
                    pixel.Velocity = new Vector2(Speed * (float)Math.Cos(angle), Speed * (float)Math.Sin(angle));
                    pixel.Value = 1;
                    for (int j = 0; j < FlashyPixel.FlashieNumbers.Length; j++) {
                        // A pixel takes denomination n when the remaining units exceed
                        // threshold·n, and i then skips n − 1 more units. With one player at level
                        // 20 or below and under 600 pixels on the map, the threshold is 10. At 800
                        // pixels it drops to 10/((800 − 500)/100) = 3, so crowded screens spawn
                        // fewer, larger pixels.
                        if (enemy.EnemyType.Experience * 10 - i > (10 / (Math.Max(1, (((FlashyPixels.Count - 500 / Players.Count)) / (100 / Players.Count)))) / Math.Max(1, ((float)(Players[0].Level - 20) / 1.5f)) * FlashyPixel.FlashieNumbers[j])) {
                            pixel.Value = FlashyPixel.FlashieNumbers[j];
                            i += FlashyPixel.FlashieNumbers[j] - 1;
                        }
                    }
                    FlashyPixels.Add(pixel);
                }
                if (DropPickUp) {
                    // One roll per kill, scaled by RarityBonus, is checked against every pickup in
                    // the type's list. Several pickups with Rarity above the roll can therefore
                    // drop at once.
                    int randomNumber = random.Next(0, 1000) * enemy.EnemyType.RarityBonus;

                    for (int i = 0; i < enemy.EnemyType.PickUps.Count; i++) {
                        PickUp pickup = null;
                        PickUpType PUType = PickUpType.LoadPickUp(enemy.EnemyType.PickUps[i]);
                        // Health10 never drops at difficulty 5 or more. Only Impossible (6)
                        // reaches that.
                        if (!PUType.Equals(PickUpType.Health10) || GlobalStuff.Difficulty < 5) {
                            if (randomNumber < PUType.Rarity) {
                                pickup = new PickUp(PUType);
                                pickup.Key = NewKey();
                                pickup.Position = enemy.Position;
                                // Pickups fly off along the normalised direction of the bullet
                                // that caused the explosion, at a random speed in the pickup's
                                // range.
                                Vector2 Direction = OddsNEnds.NormalizeWithoutNA(enemy.ExplodingBulletVelocity);
                                float Speed = (float)random.Next(pickup.MinSpeed, pickup.MaxSpeed);
                                pickup.Velocity = Speed * Direction;
                                PickUps.Add(pickup);
                                AddPickUpOnline(pickup, enemy.EnemyType.PickUps[i]);
                            }
                        }
                    }
                }
            }
        }

        #region Xbox360
        /// <summary>
        /// Called when the storage selector finishes. It loads the saved integer under the save
        /// name, keeps the device in storage for later saves, and shows the loaded high score on
        /// the title text.
        /// </summary>
        public void StorageDeviceCallback(IAsyncResult result) {
            object r = OddsNEnds.LoadData(result, ref storage, typeof(int), "Abmastrophy");
            if (r != null) {
                HighScore = (int)r;
                backgroundText.Highscore = HighScore;
            }
        }
        #endregion

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime) {
            // Set when a menu callback empties Players during the message-box pass. The whole
            // update is then run again from the top with the new, empty state.
            bool restartUpdate;
            do {
                restartUpdate = false;

                if (ShowingIntro) {
                    // When the splash finishes, play starts with the first song. Game logic begins
                    // on the same pass.
                    if (Intro.Update(gameTime)) {
                        ShowingIntro = false;
                        MediaPlayer.Play(Songs[0]);
                    }
                }

                if (!ShowingIntro) {
                    // Lowers the volume by 1/120 per pass, about four seconds at 30 Hz, then stops
                    // playback. The stop fires the state-change handler, which plays
                    // SongToPlayNext at full volume.
                    if (GlobalStuff.FadingOut) {
                        MediaPlayer.Volume = GlobalStuff.FadeCount;
                        GlobalStuff.FadeCount -= 1.0f / 120;
                        if (GlobalStuff.FadeCount <= 0) {
                            MediaPlayer.Stop();
                            GlobalStuff.FadeCount = 1;
                            GlobalStuff.FadingOut = false;
                        }
                    }

                    // Called every pass until OnlineConnected reports a result. IsHost decides
                    // which side of the connection is opened.
                    if (TryingToConnect) {
                        WindowsNetwork.Connect(IsHost);
                    }
                    if (GlobalStuff.Online) {
                        // A failed send ends the application. Incoming messages are applied before
                        // any local simulation in this pass.
                        if (!WindowsNetwork.SendAll()) {
                            Exit();
                        }
                        RecieveData(WindowsNetwork.GetResponse());
                    }
                    // While the Guide overlay is open, gameplay, menus and joining are all
                    // skipped, but music fading and networking keep running.
                    if (!Guide.IsVisible) {
                        if (ShowProfileSelect) {
                            // The check waits until the Guide from the join has closed. A
                            // signed-in gamer gets the storage selector, handled by
                            // StorageDeviceCallback; otherwise the game pauses on the no-saving
                            // notice.
                            if (Gamer.SignedInGamers[ProfileSelectIndex] != null) {
                                StorageDevice.BeginShowSelector(new AsyncCallback(StorageDeviceCallback), null);
                                ShowProfileSelect = false;
                                ShowStorageDevice = true;
                            }
                            else {
                                ShowProfileSelect = false;
                                GlobalStuff.Paused = true;
                                msgNoSaving.Show();
                            }
                        }
                        else if (ShowStorageDevice) {
                            ShowStorageDevice = false;
                        }
                        else {
                            // The title text scrolls only during offline unpaused play. It tracks
                            // the view's centre in map space once a player exists, or the screen
                            // centre before that.
                            if (!GlobalStuff.Paused && !GlobalStuff.Online) {
                                Vector2 mappos = new Vector2(view.Width / 2, view.Height / 2);
                                if (Players.Count > 0)
                                    mappos = -MapPosition + new Vector2(view.TitleSafeArea.Width / 2, view.TitleSafeArea.Height / 2);

                                backgroundText.Update(mappos);
                            }

                            if (Players.Count > 0) {
                                for (int i = 0; i < Players.Count; i++) {
                                    if (Players[i].ControllerDisconnected) {
                                        // Every message box is fed each joined player's pad, in
                                        // turn, so any player can answer it. The reconnect box
                                        // listens only to players whose controller dropped.
                                        msgReconnect.Update(GamePad.GetState(Players[i].playerIndex), Players[i].PrevGS, Keyboard.GetState());
                                    }

                                    msgGameOver.Update(GamePad.GetState(Players[i].playerIndex), Players[i].PrevGS, Keyboard.GetState());
                                    msgGameCompleted.Update(GamePad.GetState(Players[i].playerIndex), Players[i].PrevGS, Keyboard.GetState());
                                    // The no-saving box compares against GlobalStuff.PrevGS rather
                                    // than the player's own PrevGS, unlike the other boxes.
                                    msgNoSaving.Update(GamePad.GetState(Players[i].playerIndex), GlobalStuff.PrevGS[(int)Players[i].playerIndex], Keyboard.GetState());
                                    msgStartMenu.Update(GamePad.GetState(Players[i].playerIndex), Players[i].PrevGS, Keyboard.GetState());

                                    // ExitGame clears Players from inside a box's Update. Stopping
                                    // here avoids indexing the emptied list, and the outer loop
                                    // reruns the pass.
                                    if (Players.Count == 0) {
                                        restartUpdate = true;
                                        break;
                                    }
                                }
                                if (restartUpdate)
                                    continue;
                                if (!GlobalStuff.Paused) {
                                    frame++;
                                    for (int i = 0; i < Players.Count; i++) {
                                        // Pauses and asks for a reconnect when a player who was
                                        // using a controller loses it. The flag keeps the
                                        // reconnect box receiving that player's input.
                                        if (!GamePad.GetState(Players[i].playerIndex).IsConnected && Players[i].UsingController) {
                                            GlobalStuff.Paused = true;
                                            msgReconnect.Show();
                                            Players[i].ControllerDisconnected = true;

                                        }
                                    }
                                    // Runs on every 30th unpaused pass, about once a second. Each
                                    // player loses Level·3/Difficulty points with integer
                                    // division: level 10 on Normal loses 30, on Hard 15, and on
                                    // Impossible 5.
                                    if (Math.IEEERemainder(frame, 30) == 0) {
                                        for (int i = 0; i < Players.Count; i++) {
                                            Players[i].Score -= Players[i].Level * 3 / GlobalStuff.Difficulty;
                                            // The first player found at zero health ends scoring
                                            // for everyone and pauses on the game-over box. Any
                                            // score above HighScore is kept and saved if storage
                                            // exists.
                                            if (Players[i].Health <= 0) {
                                                if (GlobalStuff.GameOver == false) {
                                                    GlobalStuff.HoldScore = true;
                                                    GlobalStuff.GameOver = true;
                                                    msgGameOver.Show();
                                                    GlobalStuff.Paused = true;
                                                    for (int j = 0; j < Players.Count; j++) {
                                                        if (Players[j].Score > HighScore) {
                                                            HighScore = Players[j].Score;
                                                            if (storage != null)
                                                                OddsNEnds.SaveData(storage, typeof(int), HighScore, "Abmastrophy");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Order matters: spawn, then move players and the camera, then
                                    // move enemies against the new player positions, then resolve
                                    // pickups and pixels.
                                    CreateEnemies();

                                    UpdatePlayers();

                                    UpdateEnemies();
                                    // Only pickups before the first one collected this pass
                                    // receive true. After a collection, the remaining pickups are
                                    // updated with false.
                                    bool spin = true;
                                    for (int i = 0; i < PickUps.Count; i++) {
                                        if (PickUps[i].Update(ref Players, spin)) {
                                            spin = false;
                                            RemovePickUpOnline(PickUps[i]);
                                            // A collected pickup is announced for removal and
                                            // dropped, with i-- so the next pickup is not skipped.
                                            PickUps.Remove(PickUps[i]);
                                            i--;
                                        }
                                        else {
                                            // Keeps the pickup inside the map and reverses only
                                            // velocity pointing outward. A pickup already heading
                                            // back in is not flipped again, so it cannot jitter at
                                            // the edge.
                                            if (PickUps[i].Position.X - PickUps[i].Width / 2 < view.TitleSafeArea.X) {
                                                PickUps[i].Position.X = view.TitleSafeArea.X + PickUps[i].Width / 2;
                                                if (PickUps[i].Velocity.X < 0) {
                                                    PickUps[i].Velocity.X *= -1;
                                                }
                                            }
                                            if (PickUps[i].Position.X + PickUps[i].Width / 2 > MapSize.X) {
                                                PickUps[i].Position.X = MapSize.X - PickUps[i].Width / 2;
                                                if (PickUps[i].Velocity.X > 0) {
                                                    PickUps[i].Velocity.X *= -1;
                                                }
                                            }
                                            if (PickUps[i].Position.Y - PickUps[i].Height / 2 < view.TitleSafeArea.Y) {
                                                PickUps[i].Position.Y = view.TitleSafeArea.Y + PickUps[i].Height / 2;
                                                if (PickUps[i].Velocity.Y < 0) {
                                                    PickUps[i].Velocity.Y *= -1;
                                                }
                                            }
                                            if (PickUps[i].Position.Y + PickUps[i].Height / 2 > MapSize.Y) {
                                                PickUps[i].Position.Y = MapSize.Y - PickUps[i].Height / 2;
                                                if (PickUps[i].Velocity.Y > 0) {
                                                    PickUps[i].Velocity.Y *= -1;
                                                }
                                            }
                                        }
                                    }
                                    for (int i = 0; i < FlashyPixels.Count; i++) {
                                        // A pixel whose Update returns true is removed, with i--
                                        // so the next pixel is not skipped. The others bounce off
                                        // the map edges the same way pickups do.
                                        if (FlashyPixels[i].Update(ref Players)) {
                                            FlashyPixels.Remove(FlashyPixels[i]);
                                            i--;
                                        }
                                        else {
                                            if (FlashyPixels[i].Position.X - FlashyPixels[i].Width / 2 < view.TitleSafeArea.X) {
                                                FlashyPixels[i].Position.X = view.TitleSafeArea.X + FlashyPixels[i].Width / 2;
                                                if (FlashyPixels[i].Velocity.X < 0) {
                                                    FlashyPixels[i].Velocity.X *= -1;
                                                }
                                            }
                                            if (FlashyPixels[i].Position.X + FlashyPixels[i].Width / 2 > MapSize.X) {
                                                FlashyPixels[i].Position.X = MapSize.X - FlashyPixels[i].Width / 2;
                                                if (FlashyPixels[i].Velocity.X > 0) {
                                                    FlashyPixels[i].Velocity.X *= -1;
                                                }
                                            }
                                            if (FlashyPixels[i].Position.Y - FlashyPixels[i].Height / 2 < view.TitleSafeArea.Y) {
                                                FlashyPixels[i].Position.Y = view.TitleSafeArea.Y + FlashyPixels[i].Height / 2;
                                                if (FlashyPixels[i].Velocity.Y < 0) {
                                                    FlashyPixels[i].Velocity.Y *= -1;
                                                }
                                            }
                                            if (FlashyPixels[i].Position.Y + FlashyPixels[i].Height / 2 > MapSize.Y) {
                                                FlashyPixels[i].Position.Y = MapSize.Y - FlashyPixels[i].Height / 2;
                                                if (FlashyPixels[i].Velocity.Y > 0) {
                                                    FlashyPixels[i].Velocity.Y *= -1;
                                                }
                                            }
                                        }
                                    }



                                }

                                KeyboardState ks = Keyboard.GetState();
                                bool StartPressed = false;
                                // Start opens the pause menu only from pads that have joined.
                                // Unjoined pads use Start to join in the loop further down.
                                for (int i = 0; i < 4; i++) {
                                    if (GlobalStuff.PlayerJoined[i]) {
                                        GamePadState gs = GamePad.GetState((PlayerIndex)i);
                                        if (gs.IsButtonDown(Buttons.Start) && GlobalStuff.PrevGS[i].IsButtonUp(Buttons.Start))
                                            StartPressed = true;
                                    }
                                }

                                if ((ks.IsKeyDown(Keys.Escape) && PrevKS.IsKeyUp(Keys.Escape)) || StartPressed) {
                                    // The pause menu is unavailable while online or already
                                    // paused. Its text is refreshed first so difficulty and
                                    // purchase options are current.
                                    if (!GlobalStuff.Paused && !GlobalStuff.Online) {
                                        msgStartMenu.Text = CheckStartMenu();
                                        if (msgStartMenu.Show())
                                            GlobalStuff.Paused = true;
                                    }
                                }

                                // Enter starts a client connection and P starts hosting, each only
                                // while neither connecting nor online. Each attempt subscribes
                                // OnlineConnected to the connection result.
                                if (ks.IsKeyDown(Keys.Enter) && PrevKS.IsKeyUp(Keys.Enter)) {
                                    if (!TryingToConnect && !GlobalStuff.Online) {
                                        WindowsNetwork.connected += new WindowsNetwork.Connected(OnlineConnected);
                                        IsHost = false;
                                        TryingToConnect = true;
                                    }
                                }

                                if (ks.IsKeyDown(Keys.P) && PrevKS.IsKeyUp(Keys.P)) {
                                    if (!TryingToConnect && !GlobalStuff.Online) {
                                        WindowsNetwork.connected += new WindowsNetwork.Connected(OnlineConnected);
                                        IsHost = true;
                                        TryingToConnect = true;
                                    }
                                }

                            }
                        }
                        if (!Guide.IsVisible) {
                            // Polls all four pads. A new Start press on an unjoined slot adds that
                            // player, hides the press-start text and opens sign-in, and profile
                            // handling then runs on a later pass.
                            for (int i = 0; i < 4; i++) {
                                GamePadState gs = GamePad.GetState((PlayerIndex)i);
                                if (gs.IsButtonDown(Buttons.Start) && GlobalStuff.PrevGS[i].IsButtonUp(Buttons.Start)) {
                                    if (!GlobalStuff.PlayerJoined[i]) {
                                        GlobalStuff.PlayerJoined[i] = true;
                                        LoadPlayer((PlayerIndex)i);
                                        // For the first player only, the title text is pinned to
                                        // the spawn point and the camera is placed immediately, so
                                        // the first frame is centred.
                                        if (Players.Count == 1) {
                                            backgroundText.Position = Players[0].Position;
                                            UpdatePlayers();
                                        }
                                        backgroundText.ShowPressStart = false;
                                        Guide.ShowSignIn(1, false);
                                        ShowProfileSelect = true;
                                        ProfileSelectIndex = (PlayerIndex)i;
                                    }
                                }
                                else if (gs.IsButtonDown(Buttons.Back) && GlobalStuff.PrevGS[i].IsButtonUp(Buttons.Back)) {
                                    Exit();
                                }
                                // Saved for every slot, joined or not, so next pass's Start and
                                // Back checks see only fresh presses.
                                GlobalStuff.PrevGS[i] = gs;
                            }
                        }
                        // The keyboard player always takes slot Four. Holding Enter joins it only
                        // once, because the joined flag is checked first, and no sign-in or
                        // profile prompt is shown for it.
                        KeyboardState key = Keyboard.GetState();
                        if (key.IsKeyDown(Keys.Enter)) {
                            if (!GlobalStuff.PlayerJoined[3]) {
                                GlobalStuff.PlayerJoined[3] = true;
                                LoadPlayer(PlayerIndex.Four);
                                if (Players.Count == 1) {
                                    backgroundText.Position = Players[0].Position;
                                    UpdatePlayers();
                                }
                                backgroundText.ShowPressStart = false;
                            }
                        }
                    }

                    // Previous input is stored after all checks, so the next pass's edge tests
                    // compare against this pass.
                    PrevKS = Keyboard.GetState();

                    for (int i = 0; i < Players.Count; i++) {
                        Players[i].PrevGS = GamePad.GetState(Players[i].playerIndex);
                    }
                }
            } while (restartUpdate);
            base.Update(gameTime);
        }

        /// <summary>
        /// Removal message "^key*PU*Remove", sent only while online.
        /// </summary>
        private void RemovePickUpOnline(PickUp p) {
            if (GlobalStuff.Online) {
                string PU = "^" + p.Key + "*PU*Remove";
                WindowsNetwork.AddToData(PU);
            }
        }

        /// <summary>
        /// Spawn message "^key*PU*N*type*x*y*vx*vy". Unlike enemy messages, position is not
        /// truncated, and RecieveData reads four floats after the type.
        /// </summary>
        private void AddPickUpOnline(PickUp p, string strType) {
            if (GlobalStuff.Online) {
                string PU = "^" + p.Key + "*PU*N*" + strType + "*" + p.Position.X.ToString() + "*" + p.Position.Y.ToString() + "*" + p.Velocity.X.ToString() + "*" + p.Velocity.Y.ToString();
                WindowsNetwork.AddToData(PU);
            }
        }

        /// <summary>
        /// On success, marks both this game and the network layer online, announces the first
        /// player, and clears local enemies. Because of that clear, enemies present from then on
        /// come from this session.
        /// </summary>
        private void OnlineConnected(bool connected) {
            if (connected) {
                TryingToConnect = false;
                GlobalStuff.Online = true;
                WindowsNetwork.Online = true;
                // Players created before hosting was chosen got "B" keys, since IsHost was false
                // then. The host rekeys its local players with "A" keys so they do not match the
                // client's.
                if (IsHost) {
                    for (int i = 0; i < Players.Count; i++)
                        if (Players[i].Local)
                            Players[i].Key = NewKey();
                }

                SendNewPlayer(Players[0]);
                Enemies.Clear();
            }
            else {
                TryingToConnect = false;
            }
        }

        /// <summary>
        /// Position message "^key*Pl*Pos*x*y".
        /// </summary>
        private void SendPlayerPosition(Player p) {
            string PlPos = "^" + p.Key + "*Pl*Pos*" + p.Position.X.ToString() + "*" + p.Position.Y.ToString();
            WindowsNetwork.AddToData(PlPos);
        }

        /// <summary>
        /// Join announcement "^key*Pl*N". The receiver adds a remote player under that key if it
        /// does not know it yet.
        /// </summary>
        private void SendNewPlayer(Player p) {
            if (GlobalStuff.Online) {
                string PlNew = "^" + p.Key + "*Pl*N";
                WindowsNetwork.AddToData(PlNew);
            }
        }

        /// <summary>
        /// Applies a batch of peer messages. Each '^' chunk is split on '*' into key, category (E,
        /// PU or Pl), action and arguments. Chunks with fewer than three fields, unknown keys,
        /// duplicates or unparsable numbers are skipped rather than failing the batch.
        /// </summary>
        private void RecieveData(string data) {
            if (data != "" && data != null) {
                // RemoveEmptyEntries drops the empty piece before the leading '^', and also any
                // empty field, so an empty value shifts later fields left.
                string[] messages = data.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < messages.Length; i++) {
                    string[] fields = messages[i].Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length < 3)
                        continue;
                    string key = fields[0];
                    if (fields[1] == "E") {
                        if (fields[2] == "N") {
                            float[] values;
                            // Ignores a spawn whose key already exists, so a repeated message does
                            // not duplicate the enemy. Position and speed come from fields 4 to 6.
                            if (FindEnemyIndexByKey(key) == -1 && TryParseFields(fields, 4, 3, out values)) {
                                Enemy e = new Enemy(EnemyType.LoadEnemy(fields[3]), random, 100f);
                                e.Key = key;
                                e.Position = new Vector2(values[0], values[1]);
                                e.EnemyType.Speed = values[2];
                                Enemies.Add(e);
                            }
                        }
                        else if (fields[2] == "K") {
                            // Kills without a drop: pickups the sender dropped arrive as their own
                            // PU messages. KillEnemy still spawns the experience pixels locally.
                            int index = FindEnemyIndexByKey(key);
                            if (index != -1) {
                                KillEnemy(Enemies[index], false);
                                Enemies.Remove(Enemies[index]);
                            }
                        }
                        else if (fields[2] == "Pos") {
                            int index = FindEnemyIndexByKey(key);
                            float[] values;
                            // Fields 3 to 6 give x, y, vx and vy, replacing the local position and
                            // velocity outright.
                            if (index != -1 && TryParseFields(fields, 3, 4, out values)) {
                                Enemies[index].Position = new Vector2(values[0], values[1]);
                                Enemies[index].Velocity = new Vector2(values[2], values[3]);
                            }
                        }
                    }
                    else if (fields[1] == "PU") {
                        if (fields[2] == "N") {
                            float[] values;
                            if (FindPickUpIndexByKey(key) == -1 && TryParseFields(fields, 4, 4, out values)) {
                                PickUp pickUp = new PickUp(PickUpType.LoadPickUp(fields[3]));
                                pickUp.Key = key;
                                pickUp.Position = new Vector2(values[0], values[1]);
                                pickUp.Velocity = new Vector2(values[2], values[3]);
                                PickUps.Add(pickUp);
                            }
                        }

                        else if (fields[2] == "Remove") {
                            int index = FindPickUpIndexByKey(key);
                            if (index != -1) {
                                PickUps.Remove(PickUps[index]);
                            }
                        }
                    }
                    else if (fields[1] == "Pl") {
                        // A new remote player is created at the map centre on slot One with Local
                        // false, so it never steers the camera. Its later messages are matched by
                        // key.
                        if (fields[2] == "N") {
                            if (FindPlayerIndexByKey(key) == -1) {
                                PlayerData playerData = new PlayerData();
                                Player p = new Player(Content.Load<Texture2D>("txtrPlayer/Player"), playerData, PlayerIndex.One);
                                p.Position = new Vector2(MapSize.X / 2, MapSize.Y / 2);
                                p.Key = key;
                                p.Local = false;
                                Players.Add(p);
                            }
                        }
                        int index = FindPlayerIndexByKey(key);

                        int onlineFrame;
                        if (index != -1 && fields.Length > 3) {
                            // Player updates carry a frame number in field 2. Messages older than
                            // the last applied one for this player are dropped, so late arrivals
                            // cannot move a player backwards.
                            if (fields[2] != "N" && int.TryParse(fields[2], out onlineFrame) && onlineFrame >= Players[index].OnlineFrame) {
                                Players[index].OnlineFrame = onlineFrame;
                                float[] values;
                                if (fields[3] == "Pos" && TryParseFields(fields, 4, 5, out values)) {
                                    Vector2 p = new Vector2(values[0], values[1]);
                                    Vector2 velocityDirection = new Vector2(values[2], values[3]);
                                    // Snaps to the reported position only when it is more than
                                    // three speed-steps away. Otherwise the player is steered
                                    // toward it, which avoids visible jumps from small
                                    // differences.
                                    if ((p - Players[index].Position).Length() > Players[index].TotalPlayerSpeed * 3) {
                                        Players[index].Position = p;
                                        Players[index].VelocityDirection = velocityDirection;
                                    }
                                    else {
                                        Players[index].VelocityDirection = OddsNEnds.NormalizeWithoutNA(p - Players[index].Position);
                                    }
                                    Players[index].Rotation = values[4];
                                }
                                else if (fields[3] == "S" && TryParseFields(fields, 4, 3 + Players[index].TotalBulletCount, out values)) {
                                    float ParentSpeed = values[0];
                                    int bulletCount = Players[index].TotalBulletCount;
                                    Vector2 Add = new Vector2(values[1], values[2]);
                                    for (int j = 0; j < bulletCount; j++) {
                                        float BulletRotation = values[3 + j];
                                        Bullet bullet = new Bullet(new BulletType(bulletCount, Players[index].TotalDamage,
                                            Players[index].TotalRange, Players[index].TotalBulletSpeed, Players[index].TotalShotTime,
                                            Players[index].TotalSpread, Players[index].Gun.strTexture, Players[index].Gun.txtrBullet), Players[index].Position + Add, BulletRotation);
                                        // Each bullet inherits the shooter's speed along its own
                                        // heading, so bullets fired while moving travel as they
                                        // did on the sender.
                                        bullet.ParentVelocity = ParentSpeed * new Vector2((float)Math.Cos(BulletRotation), (float)Math.Sin(BulletRotation));
                                        Players[index].Bullets.Add(bullet);
                                    }
                                }
                                else if (fields[3] == "U" && fields.Length > 4) {
                                    Players[index].AddUpgrade(fields[4], false);
                                }
                                else if (fields[3] == "TU" && fields.Length > 4) {
                                    Players[index].AddTempUpgrade(fields[4], false);
                                }
                                else if (fields[3] == "PU" && fields.Length > 5) {
                                    Player p = Players[index];
                                    if (PickUp.AddPickUp(PickUpType.LoadPickUp(fields[4]), ref p)) {
                                        int pickUpIndex = FindPickUpIndexByKey(fields[5]);
                                        if (pickUpIndex != -1)
                                            PickUps.Remove(PickUps[pickUpIndex]);
                                    }
                                    // The player was passed by reference to AddPickUp, so the
                                    // possibly replaced reference is stored back into the list.
                                    Players[index] = p;
                                }


                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses count floats starting at fields[start]. For "key*E*N*E3*100*200*1.5" the fields
        /// number 7, so start 4 with count 3 fits exactly. A missing or unparsable field returns
        /// false with the array partly filled.
        /// </summary>
        private static bool TryParseFields(string[] fields, int start, int count, out float[] values) {
            values = new float[count];
            if (start + count > fields.Length)
                return false;
            for (int i = 0; i < count; i++) {
                if (!float.TryParse(fields[start + i], out values[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search returning the first match's index, or −1 when no pickup has the key. The
        /// player and enemy versions below work the same way.
        /// </summary>
        private int FindPickUpIndexByKey(string key) {
            int PUFound = -1;
            for (int i = 0; i < PickUps.Count; i++) {
                if (PickUps[i].Key == key) {
                    PUFound = i;
                    break;
                }
            }
            return PUFound;
        }

        private int FindPlayerIndexByKey(string key) {
            int PlayFound = -1;
            for (int i = 0; i < Players.Count; i++) {
                if (Players[i].Key == key) {
                    PlayFound = i;
                    break;
                }
            }
            return PlayFound;
        }

        private int FindEnemyIndexByKey(string key) {
            int EnemyFound = -1;
            for (int i = 0; i < Enemies.Count; i++) {
                if (Enemies[i].Key == key) {
                    EnemyFound = i;
                    break;
                }
            }
            return EnemyFound;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            // The splash uses the camera translation too, which is still zero at that point
            // because no player exists yet.
            if (ShowingIntro) {
                GraphicsDevice.Clear(Color.Black);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
                Intro.Draw(spriteBatch, view, MessageFont);
                spriteBatch.End();
            }
            else {
                if (Players.Count > 0) {
                    Color color = Color.Black;
                    // The screen clears red while any player has Hit set, and black otherwise. The
                    // background is then tinted with that colour.
                    if (Players[0].Hit == true || (Players.Count > 1 && Players[1].Hit == true) || (Players.Count > 2 && Players[2].Hit == true) || (Players.Count > 3 && Players[3].Hit == true)) {
                        color = Color.Red;
                    }

                    GraphicsDevice.Clear(color);

                    // The shader's frame parameter is the pass count divided by 50, so the
                    // ColorSlideC4 pattern over the map advances slowly.
                    effect.Parameters["frame"].SetValue(frame / 50.0f);
                    effect.CurrentTechnique = effect.Techniques["ColorSlideC4"];

                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));

                    // Background size is the map plus the safe-area offset, so it covers the area
                    // where left and top clamps start.
                    spriteBatch.Draw(BackgroundMap, new Rectangle(0, 0, (int)MapSize.X + view.TitleSafeArea.X, (int)MapSize.Y + view.TitleSafeArea.Y), color);
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));

                    backgroundText.Draw(spriteBatch, MessageFont, new Vector2(view.X, view.Y), new Vector2(view.X + MapSize.X, view.Y + MapSize.Y));
                    spriteBatch.End();

                    // Texture sort mode groups world sprites by texture. Players and enemies
                    // receive the effect and camera so they can manage their own drawing.
                    spriteBatch.Begin(SpriteSortMode.Texture, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
                    for (int i = 0; i < FlashyPixels.Count; i++) {
                        FlashyPixels[i].Draw(spriteBatch);
                    }
                    for (int i = 0; i < PickUps.Count; i++) {
                        PickUps[i].Draw(spriteBatch, effect, MapPosition);
                    }
                    for (int i = 0; i < Players.Count; i++) {
                        spriteBatch.End();
                        Players[i].Draw(spriteBatch, effect, MapPosition);
                    }
                    for (int i = 0; i < Enemies.Count; i++) {
                        Enemies[i].Draw(spriteBatch, effect, MapPosition);
                    }
                    spriteBatch.End();

                    // The HUD is drawn without the camera translation, so it stays fixed to the
                    // screen. Player 1 is top-left, player 2 top-right, player 3 left at half
                    // height and player 4 right at half height.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    int TextPos = view.TitleSafeArea.Y;
                    spriteBatch.DrawString(MessageFont, "Score: " + Players[0].Score.ToString(), new Vector2(view.TitleSafeArea.X, TextPos), Color.White);

                    if (Players.Count >= 2)
                        spriteBatch.DrawString(MessageFont, "Score: " + Players[1].Score.ToString(), new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString("Score: " + Players[1].Score.ToString()).X, TextPos), Color.White);

                    if (Players.Count >= 3)
                        spriteBatch.DrawString(MessageFont, "Score: " + Players[2].Score.ToString(), new Vector2(view.TitleSafeArea.X, view.TitleSafeArea.Height / 2 + TextPos), Color.White);

                    if (Players.Count >= 4)
                        spriteBatch.DrawString(MessageFont, "Score: " + Players[3].Score.ToString(), new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString("Score: " + Players[3].Score.ToString()).X, view.TitleSafeArea.Height / 2 + TextPos), Color.White);
                    // TextPos advances down the left and right columns after each row. Players 3
                    // and 4 reuse it with an added half safe-area height.
                    TextPos += (int)MessageFont.MeasureString("Score").Y;


                    spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X, TextPos, HealthBar.Width, HealthBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                    // Each bar is a faint full bar at 30% alpha, overlaid by a cropped solid part.
                    // With 30 of 120 health on a 200-pixel bar, the solid part is (30/120)·200 =
                    // 50 pixels wide, taken from the texture's left edge so its colours do not
                    // stretch.
                    spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X, TextPos, (int)(((float)Players[0].Health / Players[0].MaxHealth) * HealthBar.Width), HealthBar.Height), new Rectangle(0, 0, (int)(((float)Players[0].Health / Players[0].MaxHealth) * HealthBar.Width), HealthBar.Height), Color.White);

                    if (Players.Count >= 2) {
                        spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - HealthBar.Width, TextPos, HealthBar.Width, HealthBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                        spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - HealthBar.Width, TextPos, (int)(((float)Players[1].Health / Players[1].MaxHealth) * HealthBar.Width), HealthBar.Height), new Rectangle(0, 0, (int)(((float)Players[1].Health / Players[1].MaxHealth) * HealthBar.Width), HealthBar.Height), Color.White);
                    }
                    if (Players.Count >= 3) {
                        spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, HealthBar.Width, HealthBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                        spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, (int)(((float)Players[2].Health / Players[2].MaxHealth) * HealthBar.Width), HealthBar.Height), new Rectangle(0, 0, (int)(((float)Players[2].Health / Players[2].MaxHealth) * HealthBar.Width), HealthBar.Height), Color.White);
                    }
                    if (Players.Count >= 4) {
                        spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - HealthBar.Width, TextPos + view.TitleSafeArea.Height / 2, HealthBar.Width, HealthBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                        spriteBatch.Draw(HealthBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - HealthBar.Width, TextPos + view.TitleSafeArea.Height / 2, (int)(((float)Players[3].Health / Players[3].MaxHealth) * HealthBar.Width), HealthBar.Height), new Rectangle(0, 0, (int)(((float)Players[3].Health / Players[3].MaxHealth) * HealthBar.Width), HealthBar.Height), Color.White);
                    }
                    TextPos += HealthBar.Height;
                    spriteBatch.End();



                    effect.Parameters["frame"].SetValue(frame / 50.0f);
                    effect.CurrentTechnique = effect.Techniques["ColorSlideX"];

                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect, Matrix.Identity);
                    spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                    // Fill is collected flashies over the amount needed for the next level, under
                    // the animated ColorSlideX shader.
                    spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos, (int)(((float)Players[0].Flashies / Players[0].LevelFlashes) * LevelBar.Width), LevelBar.Height), new Rectangle(0, 0, (int)(((float)Players[0].Flashies / Players[0].LevelFlashes) * LevelBar.Width), LevelBar.Height), Color.White);

                    if (Players.Count >= 2) {
                        spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                        spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos, (int)(((float)Players[1].Flashies / Players[1].LevelFlashes) * LevelBar.Width), LevelBar.Height), new Rectangle(0, 0, (int)(((float)Players[1].Flashies / Players[1].LevelFlashes) * LevelBar.Width), LevelBar.Height), Color.White);
                    }
                    if (Players.Count >= 3) {
                        spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                        spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, (int)(((float)Players[2].Flashies / Players[2].LevelFlashes) * LevelBar.Width), LevelBar.Height), new Rectangle(0, 0, (int)(((float)Players[2].Flashies / Players[2].LevelFlashes) * LevelBar.Width), LevelBar.Height), Color.White);
                    }
                    if (Players.Count >= 4) {
                        spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos + view.TitleSafeArea.Height / 2, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                        spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos + view.TitleSafeArea.Height / 2, (int)(((float)Players[3].Flashies / Players[3].LevelFlashes) * LevelBar.Width), LevelBar.Height), new Rectangle(0, 0, (int)(((float)Players[3].Flashies / Players[3].LevelFlashes) * LevelBar.Width), LevelBar.Height), Color.White);
                    }
                    spriteBatch.End();



                    // Level labels are drawn in black and centred on each player's level bar.
                    spriteBatch.Begin();
                    spriteBatch.DrawString(MessageFont, "Level: " + Players[0].Level.ToString(), new Vector2(view.TitleSafeArea.X + LevelBar.Width / 2 - MessageFont.MeasureString("Level: " + Players[0].Level.ToString()).X / 2, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString("Level: " + Players[0].Level.ToString()).Y / 2), Color.Black);

                    if (Players.Count >= 2)
                        spriteBatch.DrawString(MessageFont, "Level: " + Players[1].Level.ToString(), new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width / 2 - MessageFont.MeasureString("Level: " + Players[1].Level.ToString()).X / 2, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString("Level: " + Players[1].Level.ToString()).Y / 2), Color.Black);
                    if (Players.Count >= 3)
                        spriteBatch.DrawString(MessageFont, "Level: " + Players[2].Level.ToString(), new Vector2(view.TitleSafeArea.X + LevelBar.Width / 2 - MessageFont.MeasureString("Level: " + Players[2].Level.ToString()).X / 2, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString("Level: " + Players[2].Level.ToString()).Y / 2), Color.Black);
                    if (Players.Count >= 4)
                        spriteBatch.DrawString(MessageFont, "Level: " + Players[3].Level.ToString(), new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width / 2 - MessageFont.MeasureString("Level: " + Players[3].Level.ToString()).X / 2, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString("Level: " + Players[3].Level.ToString()).Y / 2), Color.Black);
                    TextPos += LevelBar.Height;

                    // The shield row exists only while at least one player has shield. It then
                    // takes a full row, drawn with the blue slide effect and a "Shielding" label.
                    if (Players[0].Shield > 0 || (Players.Count > 1 && Players[1].Shield > 0) || (Players.Count > 2 && Players[2].Shield > 0) || (Players.Count > 3 && Players[3].Shield > 0)) {
                        spriteBatch.End();

                        effect.Parameters["frame"].SetValue(frame / 50.0f);
                        effect.CurrentTechnique = effect.Techniques["ColorSlideBlueX"];

                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect, Matrix.Identity);

                        if (Players[0].Shield > 0)
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos, LevelBar.Width, LevelBar.Height), null, Color.White);
                        if (Players.Count >= 2 && Players[1].Shield > 0)
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos, LevelBar.Width, LevelBar.Height), null, Color.White);
                        if (Players.Count >= 3 && Players[2].Shield > 0)
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, LevelBar.Width, LevelBar.Height), null, Color.White);
                        if (Players.Count >= 4 && Players[3].Shield > 0)
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos + view.TitleSafeArea.Height / 2, LevelBar.Width, LevelBar.Height), null, Color.White);

                        spriteBatch.End();

                        spriteBatch.Begin();

                        if (Players[0].Shield > 0)
                            spriteBatch.DrawString(MessageFont, "Shielding", new Vector2(view.TitleSafeArea.X + LevelBar.Width / 2 - MessageFont.MeasureString("Shielding").X / 2, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString("Shielding").Y / 2), Color.Black);

                        if (Players.Count >= 2 && Players[1].Shield > 0)
                            spriteBatch.DrawString(MessageFont, "Shielding", new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width / 2 - MessageFont.MeasureString("Shielding").X / 2, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString("Shielding").Y / 2), Color.Black);
                        if (Players.Count >= 3 && Players[2].Shield > 0)
                            spriteBatch.DrawString(MessageFont, "Shielding", new Vector2(view.TitleSafeArea.X + LevelBar.Width / 2 - MessageFont.MeasureString("Shielding").X / 2, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString("Shielding").Y / 2), Color.Black);
                        if (Players.Count >= 4 && Players[3].Shield > 0)
                            spriteBatch.DrawString(MessageFont, "Shielding", new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width / 2 - MessageFont.MeasureString("Shielding").X / 2, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString("Shielding").Y / 2), Color.Black);

                        TextPos += LevelBar.Height;
                    }

                    // Shows gold against the next upgrade's cost, such as "Gold: 40/100". When the
                    // cost is zero or less, only the amount is shown.
                    string goldText = "Gold: " + Players[0].Gold.ToString() + "/" + Players[0].GoldUpgradeCount.ToString();
                    if (Players[0].GoldUpgradeCount <= 0)
                        goldText = "Gold: " + Players[0].Gold.ToString();
                    spriteBatch.DrawString(MessageFont, goldText, new Vector2(view.TitleSafeArea.X, TextPos), Color.Yellow);

                    if (Players.Count >= 2) {
                        goldText = "Gold: " + Players[1].Gold.ToString() + "/" + Players[1].GoldUpgradeCount.ToString();
                        if (Players[1].GoldUpgradeCount <= 0)
                            goldText = "Gold: " + Players[1].Gold.ToString();
                        spriteBatch.DrawString(MessageFont, goldText, new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString(goldText).X, TextPos), Color.Yellow);
                    }
                    if (Players.Count >= 3) {
                        goldText = "Gold: " + Players[2].Gold.ToString() + "/" + Players[2].GoldUpgradeCount.ToString();
                        if (Players[2].GoldUpgradeCount <= 0)
                            goldText = "Gold: " + Players[2].Gold.ToString();
                        spriteBatch.DrawString(MessageFont, goldText, new Vector2(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2), Color.Yellow);
                    }
                    if (Players.Count >= 4) {
                        goldText = "Gold: " + Players[3].Gold.ToString() + "/" + Players[3].GoldUpgradeCount.ToString();
                        if (Players[3].GoldUpgradeCount <= 0)
                            goldText = "Gold: " + Players[3].Gold.ToString();
                        spriteBatch.DrawString(MessageFont, goldText, new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString(goldText).X, TextPos + view.TitleSafeArea.Height / 2), Color.Yellow);
                    }
                    TextPos += (int)MessageFont.MeasureString("Gold").Y;

                    // While any player is upgrading, the row shows progress bars with a faster
                    // slide (frame/25). Otherwise it shows prompts for players who can afford an
                    // upgrade, and the row's height is reserved either way.
                    if (Players[0].Upgrading || (Players.Count > 1 && Players[1].Upgrading) || (Players.Count > 2 && Players[2].Upgrading) || (Players.Count > 3 && Players[3].Upgrading)) {
                        spriteBatch.End();

                        effect.Parameters["frame"].SetValue(frame / 25.0f);
                        effect.CurrentTechnique = effect.Techniques["ColorSlideBlueX"];

                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, effect, Matrix.Identity);
                        if (Players[0].Upgrading) {
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                            // Fill is 1 − CurrentUpgradeTime/UpgradeTimeMax. With 30 of 120 left
                            // on a 200-pixel bar, 150 pixels are drawn.
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos, (int)(((1 - (float)Players[0].CurrentUpgradeTime / Players[0].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), new Rectangle(0, 0, (int)(((1 - (float)Players[0].CurrentUpgradeTime / Players[0].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), Color.White);
                        }

                        if (Players.Count >= 2 && Players[1].Upgrading) {
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos, (int)(((1 - (float)Players[1].CurrentUpgradeTime / Players[1].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), new Rectangle(0, 0, (int)(((1 - (float)Players[1].CurrentUpgradeTime / Players[1].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), Color.White);
                        }
                        if (Players.Count >= 3 && Players[2].Upgrading) {
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2, (int)(((1 - (float)Players[2].CurrentUpgradeTime / Players[2].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), new Rectangle(0, 0, (int)(((1 - (float)Players[2].CurrentUpgradeTime / Players[2].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), Color.White);
                        }
                        if (Players.Count >= 4 && Players[3].Upgrading) {
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos + view.TitleSafeArea.Height / 2, LevelBar.Width, LevelBar.Height), null, new Color(1.0f, 1.0f, 1.0f, 0.3f));
                            spriteBatch.Draw(LevelBar, new Rectangle(view.TitleSafeArea.X + view.TitleSafeArea.Width - LevelBar.Width, TextPos + view.TitleSafeArea.Height / 2, (int)(((1 - (float)Players[3].CurrentUpgradeTime / Players[3].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), new Rectangle(0, 0, (int)(((1 - (float)Players[3].CurrentUpgradeTime / Players[3].UpgradeTimeMax) * LevelBar.Width)), LevelBar.Height), Color.White);
                        }
                        spriteBatch.End();



                        spriteBatch.Begin();
                        if (Players[0].Upgrading) {
                            String str;
                            // The hint names the triggers when the player's pad is connected, and
                            // the Space key otherwise.
                            if (GamePad.GetState(Players[0].playerIndex).IsConnected)
                                str = "Hold Triggers";
                            else
                                str = "Hold Space";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.Black);
                        }
                        if (Players.Count >= 2 && Players[1].Upgrading) {
                            String str;
                            if (GamePad.GetState(Players[1].playerIndex).IsConnected)
                                str = "Hold Triggers";
                            else
                                str = "Hold Space";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString(str).X, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.Black);
                        }
                        if (Players.Count >= 3 && Players[2].Upgrading) {
                            String str;
                            if (GamePad.GetState(Players[2].playerIndex).IsConnected)
                                str = "Hold Triggers";
                            else
                                str = "Hold Space";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.Black);
                        }
                        if (Players.Count >= 4 && Players[3].Upgrading) {
                            String str;
                            if (GamePad.GetState(Players[3].playerIndex).IsConnected)
                                str = "Hold Triggers";
                            else
                                str = "Hold Space";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString(str).X, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.Black);
                        }
                        TextPos += LevelBar.Height;
                    }
                    else {
                        // A prompt appears only when gold covers a positive upgrade cost.
                        if ((Players[0].Gold >= Players[0].GoldUpgradeCount && Players[0].GoldUpgradeCount > 0)) {
                            String str;
                            if (GamePad.GetState(Players[0].playerIndex).IsConnected)
                                str = "Hold Triggers to Upgrade";
                            else
                                str = "Hold Space to Upgrade";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.White);
                        }
                        if ((Players.Count >= 2 && Players[1].Gold >= Players[1].GoldUpgradeCount && Players[1].GoldUpgradeCount > 0)) {
                            String str;
                            if (GamePad.GetState(Players[1].playerIndex).IsConnected)
                                str = "Hold Triggers to Upgrade";
                            else
                                str = "Hold Space to Upgrade";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString(str).X, TextPos + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.White);
                        }
                        if ((Players.Count >= 3 && Players[2].Gold >= Players[2].GoldUpgradeCount && Players[2].GoldUpgradeCount > 0)) {
                            String str;
                            if (GamePad.GetState(Players[2].playerIndex).IsConnected)
                                str = "Hold Triggers to Upgrade";
                            else
                                str = "Hold Space to Upgrade";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.White);
                        }
                        if ((Players.Count >= 4 && Players[3].Gold >= Players[3].GoldUpgradeCount && Players[3].GoldUpgradeCount > 0)) {
                            String str;
                            if (GamePad.GetState(Players[3].playerIndex).IsConnected)
                                str = "Hold Triggers to Upgrade";
                            else
                                str = "Hold Space to Upgrade";
                            spriteBatch.DrawString(MessageFont, str, new Vector2(view.TitleSafeArea.X + view.TitleSafeArea.Width - MessageFont.MeasureString(str).X, TextPos + view.TitleSafeArea.Height / 2 + LevelBar.Height / 2 - MessageFont.MeasureString(str).Y / 2), Color.White);
                        }
                        TextPos += LevelBar.Height;

                    }

                    // Message boxes are drawn last in this batch so they sit above the whole HUD.
                    msgReconnect.Draw(spriteBatch);

                    // The open pause menu's text is rebuilt every frame, so trial status and
                    // difficulty stay current while it is shown.
                    if (msgStartMenu.Open)
                        msgStartMenu.Text = CheckStartMenu();

                    msgStartMenu.Draw(spriteBatch);
                    msgGameOver.Draw(spriteBatch);
                    msgGameCompleted.Draw(spriteBatch);
                    msgNoSaving.Draw(spriteBatch);
                    spriteBatch.End();
                }
                else {
                    // With no players, only the scrolling title text is drawn over black.
                    GraphicsDevice.Clear(Color.Black);
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Matrix.CreateTranslation(new Vector3(MapPosition, 0)));
                    backgroundText.Draw(spriteBatch, MessageFont, new Vector2(view.X, view.Y), new Vector2(view.X + MapSize.X, view.Y + MapSize.Y));
                    spriteBatch.End();
                }
            }

            base.Draw(gameTime);

        }
    }
}
