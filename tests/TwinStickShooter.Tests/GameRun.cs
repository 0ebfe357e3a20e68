/*
 * Builds a Game1 the way the program does and then drives it one frame at a time, so tests can
 * hold keys, read and write private game fields and call private methods. The constructor clears
 * the statics that outlast a Game1, points saving at a temporary folder and networking at a free
 * loopback port, and runs the first frame. After that, Step calls Update and Draw with a game
 * clock it keeps itself. Hold and Tap write into the static key list that Keyboard keeps, and
 * Dispose undoes the shared state. Runs share statics, so only one GameRun should be alive at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwinStickShooter.Tests
{
    // Runs a Game1 made as Program.Main makes it, frame by frame, with keys held by the test.
    sealed class GameRun : IDisposable
    {
        /// <summary>
        /// Covers public and private members, both instance and static, so every GetField and
        /// GetMethod lookup below finds private game fields and static fields alike.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public readonly Game1 Game;
        public readonly string SaveFolder;
        /// <summary>
        /// True only when the constructor made the temporary folder; Dispose deletes the folder
        /// only in that case, so a folder a test passed in is kept.
        /// </summary>
        readonly bool ownFolder;
        /// <summary>
        /// The running TotalGameTime that Step adds to, so each frame's GameTime carries on from
        /// the one before.
        /// </summary>
        TimeSpan total;

        public GameRun(bool skipIntro = true, string saveFolder = null)
        {
            // Statics of the game and of the stand-ins outlive a Game1; start each run afresh.
            foreach (FieldInfo field in typeof(GlobalStuff).GetFields(Any))
            {
                // Constants cannot be set and readonly fields keep their values. Every other field
                // is reset, so a bool becomes false, an int becomes 0 and a reference becomes
                // null.
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
            GlobalStuff.SongToPlayNext = 0;
            XNAControl.sf = null;
            // Clearing the event's backing field drops handlers that an earlier Game1 attached.
            typeof(MediaPlayer).GetField("MediaStateChanged", Any).SetValue(null, null);
            WindowsNetwork.Online = false;
            WindowsNetwork.networkSession = null;
            typeof(WindowsNetwork).GetField("NetworkData", Any).SetValue(null, "");
            // Port 0 tells the system to pick a free port, so each run gets a loopback address of
            // its own.
            NetworkSession.Address = "127.0.0.1:" + FreePort();
            ((System.Collections.IDictionary)typeof(SignedInGamerCollection).GetField("gamers", Any).GetValue(Gamer.SignedInGamers)).Clear();
            ownFolder = saveFolder == null;
            SaveFolder = saveFolder ?? Directory.CreateTempSubdirectory("tss").FullName;
            StorageDevice.SaveFolder = SaveFolder;

            Game = new Game1();
            Game.RunOneFrame();
            // The first frame ran through the base Game's own clock, so the total is read from its
            // private _gameTime field and later frames continue from it.
            total = ((GameTime)typeof(Game).GetField("_gameTime", Any).GetValue(Game)).TotalGameTime;
            Keys.Clear();
            // A single Update/Draw with 9 seconds elapsed, instead of many frames at the normal
            // step.
            if (skipIntro)
                Step(1, TimeSpan.FromSeconds(9));
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // After Start, the endpoint holds the port the system picked; the listener is then
            // stopped so the game can bind that port.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A single static list for the whole process, so keys left held by one run would stay held
        /// for the next; the constructor and Dispose both clear it.
        /// </summary>
        public static List<Keys> Keys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", Any).GetValue(null); }
        }

        /// <summary>
        /// Replaces whatever was held rather than adding to it. Calling it with no keys releases
        /// every key.
        /// </summary>
        public void Hold(params Keys[] keys)
        {
            Keys.Clear();
            Keys.AddRange(keys);
        }

        // Presses the keys for one frame, then lets them go for one.
        public void Tap(params Keys[] keys)
        {
            Hold(keys);
            Step();
            Hold();
            Step();
        }

        /// <summary>
        /// Each frame adds jump, or TargetElapsedTime when jump is null, to total, then invokes the
        /// protected Update and Draw directly. For example, Step(3, TimeSpan.FromSeconds(1)) moves
        /// total on by 3 s in three frames.
        /// </summary>
        public void Step(int frames = 1, TimeSpan? jump = null)
        {
            for (int i = 0; i < frames; i++)
            {
                TimeSpan elapsed = jump ?? Game.TargetElapsedTime;
                total += elapsed;
                GameTime time = new GameTime(total, elapsed);
                typeof(Game1).GetMethod("Update", Any).Invoke(Game, new object[] { time });
                typeof(Game1).GetMethod("Draw", Any).Invoke(Game, new object[] { time });
            }
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field fails with a
        /// NullReferenceException; T must match the field's type or the cast throws.
        /// </summary>
        public T Get<T>(string name)
        {
            return (T)typeof(Game1).GetField(name, Any).GetValue(Game);
        }

        public void Set(string name, object value)
        {
            typeof(Game1).GetField(name, Any).SetValue(Game, value);
        }

        public object Call(string name, params object[] args)
        {
            return typeof(Game1).GetMethod(name, Any).Invoke(Game, args);
        }

        public List<Player> Players { get { return Get<List<Player>>("Players"); } }
        public List<Enemy> Enemies { get { return Get<List<Enemy>>("Enemies"); } }
        public List<PickUp> PickUps { get { return Get<List<PickUp>>("PickUps"); } }
        public List<FlashyPixel> Flashies { get { return Get<List<FlashyPixel>>("FlashyPixels"); } }
        public BackgroundText Attract { get { return Get<BackgroundText>("backgroundText"); } }

        // Enter at the title: the keyboard player joins.
        public Player Join()
        {
            Tap(Microsoft.Xna.Framework.Input.Keys.Enter);
            return Players[0];
        }

        // The steps a pad's Start takes in Game1.Update.
        public Player JoinWithPad(PlayerIndex index)
        {
            GlobalStuff.PlayerJoined[(int)index] = true;
            Call("LoadPlayer", index);
            Attract.ShowPressStart = false;
            Guide.ShowSignIn(1, false);
            Set("ShowProfileSelect", true);
            Set("ProfileSelectIndex", index);
            Step(2);
            // Returns the last player in the list, which is the one LoadPlayer just added.
            return Players[Players.Count - 1];
        }

        public Enemy AddEnemy(string type, Vector2 position)
        {
            // The fixed seed of 1 makes the enemy's random choices repeat the same way from run to
            // run.
            Enemy enemy = new Enemy(EnemyType.LoadEnemy(type), new Random(1), 100f);
            enemy.Position = position;
            // Keys follow the list size, so the first added enemy gets "T0" and the third gets
            // "T2".
            enemy.Key = "T" + Enemies.Count;
            Enemies.Add(enemy);
            return enemy;
        }

        public void Dispose()
        {
            Keys.Clear();
            // Handlers are detached before Stop, so stopping the music cannot call into a game
            // that is about to be disposed.
            typeof(MediaPlayer).GetField("MediaStateChanged", Any).SetValue(null, null);
            MediaPlayer.Stop();
            if (WindowsNetwork.networkSession != null)
                WindowsNetwork.networkSession.Dispose();
            Game.Dispose();
            if (ownFolder)
                Directory.Delete(SaveFolder, true);
        }
    }
}
