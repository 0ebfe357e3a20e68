/*
 * End-to-end checks of gameplay rules. Each test builds a fresh GameRun, joins the keyboard player
 * with Enter, and then either runs whole frames with Step and Tap or calls a single game method
 * such as UpdateEnemies, CreateEnemies or Player.UpdateInput and inspects the lists and fields it
 * changed. Many tests set a huge Shield on the player so that enemies arriving while frames run
 * cannot lower health and end the game mid-test. The MouseAt helper from OddsNEndsTests turns a
 * map point into the mouse state used for aiming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace TwinStickShooter.Tests
{
    public class GameplayTests
    {
        /// <summary>
        /// ShotTime is zeroed before each UpdateInput call, so back-to-back Shoot calls each add
        /// bullets, as the counts asserted after them need. The keyboard state is empty and only
        /// the left mouse button is pressed at the target.
        /// </summary>
        static void Shoot(GameRun run, Player player, Vector2 target)
        {
            player.ShotTime = 0;
            player.UpdateInput(GamePadState.Default, new KeyboardState(), OddsNEndsTests.MouseAt(run, target), run.Get<Vector2>("MapPosition"));
        }

        // A bullet of the player's gun lying on the enemy, for the next UpdateEnemies.
        static void Hit(Player player, Enemy enemy)
        {
            // The bullet lies at the enemy's position with 0 as its third argument, so the next
            // UpdateEnemies call finds it on the enemy.
            player.Bullets.Add(new Bullet(player.Gun, enemy.Position, 0));
        }

        [Fact]
        public void EnterJoinsAtTheMapCentreAndStartsTheAttractTexts()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                Assert.Single(run.Players);
                // The player starts in the middle of the 1500 by 800 map that the spawn test
                // checks against.
                Assert.Equal(new Vector2(750, 400), player.Position);
                Assert.Equal(player.MaxHealth, player.Health);
                Assert.Equal(1, player.Level);
                Assert.True(player.Gun.Equals(BulletType.Pistol));

                player.Shield = 1e9f;
                run.Step(30);
                DrawingText highscore = run.Attract.Texts.Single();
                Assert.Equal("Highscore: 1000", highscore.Text[0]);
                // Brings the highscore text's Counter up to 211: for example, if it stands at 30
                // after the 30 steps, 181 more frames are run.
                run.Step(211 - highscore.Counter);
                Assert.InRange(highscore.FadeCounter, 0.9f, 1f);
                run.Step(31);
                Assert.Equal("Controls:", run.Attract.Texts.Single().Text[0]);
                run.Step(241);
                Assert.Equal("Other Players?", run.Attract.Texts.Single().Text[0]);
            }
        }

        [Fact]
        public void KeysMoveThePlayerUpToTheMapEdgeAndGunsFireTowardTheAim()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                player.Shield = 1e9f;
                run.Hold(Keys.D);
                run.Step();
                // One frame holding D moves the player right from x 750 by TotalPlayerSpeed times
                // 33/16, compared to 3 decimal places.
                Assert.Equal(750 + player.TotalPlayerSpeed * 33 / 16f, player.Position.X, 3);
                run.Step(100);
                // After 100 more frames the player stops with its right edge on the map's 1500
                // edge, so a 48-wide texture gives x 1476.
                Assert.Equal(1500 - player.txtrPlayer.Width / 2, player.Position.X, 1);
                run.Hold();

                Vector2 aim = player.Position + new Vector2(-300, -300);
                // Atan2(-300, -300) is -3π/4, about -2.356 radians, which points up and to the
                // left toward the aim.
                float angle = (float)Math.Atan2(-300, -300);
                player.Bullets.Clear();
                Shoot(run, player, aim);
                Assert.Single(player.Bullets);

                player.Bullets.Clear();
                player.Gun = BulletType.LoadGun("ShotGun");
                player.GunPositions = new List<Vector2> { new Vector2(-12, 0), new Vector2(12, 0) };
                Shoot(run, player, aim);
                // Ten bullets from two gun positions, five per position.
                Assert.Equal(2 * 5, player.Bullets.Count);
                foreach (Bullet bullet in player.Bullets)
                    Assert.InRange(bullet.Rotation, angle - player.TotalSpread - 0.001f, angle + player.TotalSpread + 0.001f);

                // Facing right, a gun at the nose fires from in front of the player.
                player.Bullets.Clear();
                player.GunPositions = new List<Vector2> { new Vector2(0, -12) };
                Shoot(run, player, aim);
                // The nose offset (0, -12) comes out as (12, 0), a quarter turn, for a player
                // facing right.
                Assert.Equal(player.Position + new Vector2(12, 0), player.Bullets[0].Position);
            }
        }

        [Fact]
        public void EnemiesSpawnOffTheMapChaseTheNearestAndHurtThroughTheShield()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                // Each CreateEnemies call in these tests comes right after EnemyCounter is set to
                // 1.
                run.Set("EnemyCounter", 1);
                run.Game.CreateEnemies();
                Assert.NotEmpty(run.Enemies);
                foreach (Enemy spawned in run.Enemies)
                {
                    Assert.Contains(spawned.EnemyType.strTexture, new[] { "Enemy1", "Enemy2" });
                    // Each spawn is outside the 0–1500 by 0–800 map on at least one axis.
                    Assert.True(spawned.Position.X < 0 || spawned.Position.X > 1500 || spawned.Position.Y < 0 || spawned.Position.Y > 800);
                }

                run.Enemies.Clear();
                run.Call("LoadPlayer", PlayerIndex.One);
                Player other = run.Players[1];
                player.Position = new Vector2(100, 400);
                other.Position = new Vector2(1400, 400);
                // The enemy is 100 from the second player and 1200 from the first, so it chases
                // the second and its first Update moves it to a larger x.
                Enemy enemy = run.AddEnemy("E1", new Vector2(1300, 400));
                List<Player> players = run.Players;
                enemy.Update(ref players);
                Assert.Same(other, enemy.Chasee);
                Assert.True(enemy.Position.X > 1300);

                // E1 does 2 damage; Hard doubles it; the shield takes 3 and the rest is health's.
                GlobalStuff.Difficulty = 2;
                other.Shield = 3;
                // Placing the enemy right on the player makes contact certain on the next Update.
                enemy.Position = other.Position;
                enemy.Update(ref players);
                Assert.Equal(0, other.Shield);
                Assert.Equal(other.MaxHealth - 1, other.Health);
            }
        }

        [Fact]
        public void SplittingEnemySplitsDropperDropsAndTheFirstBossComesOnceAtLevelNine()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                Enemy splitter = run.AddEnemy("E3", new Vector2(300, 300));
                // With 1 health, the one bullet from Hit kills it, so the split happens in the
                // same UpdateEnemies call.
                splitter.Health = 1;
                Hit(player, splitter);
                run.Game.UpdateEnemies();
                Assert.DoesNotContain(splitter, run.Enemies);
                Assert.Equal(3, run.Enemies.Count(e => e.EnemyType.strTexture == "Enemy2"));

                run.Enemies.Clear();
                run.PickUps.Clear();
                run.AddEnemy("E4", new Vector2(200, 200));
                // Ninety calls give the dropper time to drop; exactly one pickup, Gold, must
                // result.
                for (int i = 0; i < 90; i++)
                    run.Game.UpdateEnemies();
                Assert.Equal("Gold", Assert.Single(run.PickUps).PickUpType.strTexture);

                run.Enemies.Clear();
                player.Level = 9;
                // Three spawn rounds at level 9 give the boss three chances to appear; Single
                // proves it appeared only once.
                for (int i = 0; i < 3; i++)
                {
                    run.Set("EnemyCounter", 1);
                    run.Game.CreateEnemies();
                }
                Assert.Single(run.Enemies, e => e.EnemyType.strTexture == "Boss1");
            }
        }

        [Fact]
        public void KillScoresBurstsFlashiesDropsItemsAndFlashiesRaiseTheLevel()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                player.Shield = 1e9f;
                // Placed 400 to the right, the boss cannot touch the player before the kill.
                Enemy boss = run.AddEnemy("B1", player.Position + new Vector2(400, 0));
                boss.Health = 1;
                Hit(player, boss);
                run.Game.UpdateEnemies();
                // At least the type's Experience, because score changes pass through
                // Player.Score's own rules.
                Assert.True(player.Score >= boss.EnemyType.Experience);
                Assert.NotEmpty(run.Flashies);
                // A boss has no rarity bonus, so every item on its list drops.
                Assert.Equal(boss.EnemyType.PickUps.Count, run.PickUps.Count);

                run.PickUps.Clear();
                foreach (FlashyPixel flashy in run.Flashies)
                {
                    // Putting every flashy on the player with no velocity lets one Step collect
                    // them all.
                    flashy.Position = player.Position;
                    flashy.Velocity = Vector2.Zero;
                }
                run.Step();
                Assert.Empty(run.Flashies);
                Assert.True(player.Level > 1);
                // The level-up leaves fewer flashies counted than the new level needs.
                Assert.True(player.Flashies < player.LevelFlashes);
            }
        }

        [Fact]
        public void EachPickUpDoesWhatItSaysAndItemsExpire()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                player.Shield = 1e9f;
                PickUp gold = new PickUp(PickUpType.Gold);
                gold.Position = player.Position;
                run.PickUps.Add(gold);
                run.Step();
                Assert.Empty(run.PickUps);
                // A single frame with the gold on the player picks it up and adds 10 gold.
                Assert.Equal(10, player.Gold);

                player.Shield = 0;
                Func<string, bool> add = type => PickUp.AddPickUp(PickUpType.LoadPickUp(type), ref player);
                // Starting from 950, the Health10 pickup caps health at MaxHealth.
                player.Health = 950;
                Assert.True(add("Health10"));
                Assert.Equal(player.MaxHealth, player.Health);
                Assert.True(add("Shield10"));
                Assert.True(add("Shield50"));
                // Two shield pickups taken from a shield of 0 add up to 600.
                Assert.Equal(600, player.Shield);
                player.Shield = 0;
                Assert.True(add("SpeedBoots"));
                // A second pair of boots is refused, so UpgradeNames keeps one SpeedyBoots entry.
                Assert.False(add("SpeedBoots"));
                Assert.Single(player.UpgradeNames, "SpeedyBoots");
                // Fire returns false but still sets Fired, and at this point health has not moved
                // from 950.
                Assert.False(add("Fire"));
                Assert.True(player.Fired);
                Assert.Equal(950, player.Health);
                Assert.False(add("Ice"));
                // A second Ice is refused too, so TempUpgradeNames keeps one Iced entry; after a
                // frame the player's speed is below 5.
                Assert.False(add("Ice"));
                Assert.Single(player.TempUpgradeNames, "Iced");
                run.Step();
                Assert.True(player.TotalPlayerSpeed < 5);

                Assert.True(add("ShotGun"));
                Assert.True(player.Gun.Equals(BulletType.LoadGun("ShotGun")));
                Assert.Equal(1, GlobalStuff.SongToPlayNext);
                // 125 frames after the gun pickup chose song 1, that song is the one MediaPlayer
                // is playing.
                run.Step(125);
                Assert.Same(run.Get<List<Song>>("Songs")[1], MediaPlayer.Queue.ActiveSong);
                Assert.True(add("Automatic"));
                Assert.True(player.Gun.Equals(BulletType.LoadGun("Automatic")));
                Assert.Equal(2, GlobalStuff.SongToPlayNext);

                PickUp fleeting = new PickUp(PickUpType.Gold);
                PickUpType forever = PickUpType.Gold;
                forever.Forever = true;
                PickUp lasting = new PickUp(forever);
                // Both pickups sit 20 from the left edge, with the fleeting one moving left at 10
                // per frame.
                fleeting.Position = lasting.Position = new Vector2(20, 100);
                fleeting.Velocity = new Vector2(-10, 0);
                run.PickUps.Add(fleeting);
                run.PickUps.Add(lasting);
                // The player is moved to the far corner so it cannot collect either pickup.
                player.Position = new Vector2(1400, 700);
                player.Shield = 1e9f;
                run.Step();
                // One frame is enough for the left edge to turn the fleeting pickup's velocity to
                // the right.
                Assert.True(fleeting.Velocity.X > 0);
                // After 300 frames in all, the fleeting pickup has expired while the one marked
                // Forever remains.
                run.Step(299);
                Assert.DoesNotContain(fleeting, run.PickUps);
                Assert.Contains(lasting, run.PickUps);
            }
        }

        [Fact]
        public void HoldingSpaceSpendsGoldOnTheFourUpgradesInTurn()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                player.Shield = 1e9f;
                run.Hold(Keys.Space);
                player.Gold = 150;
                // One frame short of UpgradeTimeMax, the upgrade is still running at stage 0; two
                // more frames complete it.
                run.Step(player.UpgradeTimeMax - 1);
                Assert.Equal(0, player.UpgradeStage);
                Assert.True(player.Upgrading);
                run.Step(2);
                Assert.Equal(1, player.UpgradeStage);
                // The first stage costs all 150 gold, raises MaxHealth to 1200 and swaps in the
                // Player2 texture.
                Assert.Equal(0, player.Gold);
                Assert.Equal(1200, player.MaxHealth);
                Assert.Equal("txtrPlayer\\Player2", player.txtrPlayer.Name);

                for (int stage = 2; stage <= 4; stage++)
                {
                    // Each later stage gets exactly GoldUpgradeCount gold and UpgradeTimeMax + 1
                    // frames.
                    player.Gold = player.GoldUpgradeCount;
                    run.Step(player.UpgradeTimeMax + 1);
                    Assert.Equal(stage, player.UpgradeStage);
                }
                Assert.Equal(3, player.GunPositions.Count);
                player.Gold = 10000;
                // Stage 4 is the last: even with 10000 gold, holding Space changes nothing and
                // Upgrading stays false.
                run.Step(player.UpgradeTimeMax + 1);
                Assert.Equal(4, player.UpgradeStage);
                Assert.False(player.Upgrading);
            }
        }

        [Fact]
        public void PauseMenuCyclesDifficultyAndBackspaceReturnsToTheTitle()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                // Forty frames let the game settle before items of every kind are added for
                // Backspace to clear.
                run.Step(40);
                run.PickUps.Add(new PickUp(PickUpType.Gold));
                FlashyPixel flashy = new FlashyPixel(new Random());
                flashy.Value = 1;
                run.Flashies.Add(flashy);
                run.AddEnemy("E1", Vector2.Zero);
                run.Tap(Keys.Escape);
                OddsNEnds.MessageBox menu = run.Get<OddsNEnds.MessageBox>("msgStartMenu");
                // Four presses of X go Hard, Expert, Impossible, then back to Normal, which is
                // Difficulty 1.
                foreach (string difficulty in new[] { "Hard", "Expert", "Impossible", "Normal" })
                {
                    run.Tap(Keys.X);
                    Assert.Contains("[]*X[]: " + difficulty, menu.Text);
                }
                Assert.Equal(1, GlobalStuff.Difficulty);

                // Backspace closes the menu and empties every game list, so the title and its
                // Press Start prompt come back.
                run.Tap(Keys.Back);
                Assert.False(menu.Open);
                Assert.Empty(run.Players);
                Assert.Empty(run.Enemies);
                Assert.Empty(run.PickUps);
                Assert.Empty(run.Flashies);
                Assert.Empty(run.Attract.Texts);
                Assert.Equal(BackgroundText.Showing.PressStart, run.Attract.showing);
                Assert.True(run.Attract.ShowPressStart);
            }
        }

        [Fact]
        public void GameOverGameCompletedAndLostControllerEachStopTheGame()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                OddsNEnds.MessageBox over = run.Get<OddsNEnds.MessageBox>("msgGameOver");
                player.Health = 0;
                // Forty frames after health reaches 0, the game-over box is open and the game is
                // paused.
                run.Step(40);
                Assert.True(over.Open);
                Assert.True(GlobalStuff.Paused);
                int score = player.Score;
                player.Score += 100;
                // While paused, adding to Score leaves it unchanged.
                Assert.Equal(score, player.Score);
                run.Tap(Keys.Enter);
                Assert.True(over.Closing);
                Assert.False(GlobalStuff.Paused);

                Enemy ending = run.AddEnemy("B2", new Vector2(300, 300));
                ending.Health = 1;
                Hit(player, ending);
                run.Game.UpdateEnemies();
                // Killing B2 completes the game and opens its own message box.
                Assert.True(GlobalStuff.GameCompleted);
                OddsNEnds.MessageBox completed = run.Get<OddsNEnds.MessageBox>("msgGameCompleted");
                Assert.True(completed.Open);
                run.Tap(Keys.Escape);
                Assert.False(completed.Open);
                // The same Esc opens the pause menu; the next one closes it.
                run.Tap(Keys.Escape);
                // Twelve frames let the pause menu finish closing, matching the timing in
                // OddsNEndsTests.
                run.Step(12);
                Assert.False(GlobalStuff.Paused);

                // A pad player whose pad is gone on a frame between the 30-frame checks.
                run.Set("frame", 10);
                // With UsingController set and no pad connected, the next frame marks the
                // controller as lost.
                player.UsingController = true;
                run.Step();
                Assert.True(player.ControllerDisconnected);
                Assert.True(run.Get<OddsNEnds.MessageBox>("msgReconnect").Open);
                // Five frames later the reconnect box has paused the game; Enter resumes play and
                // clears the flag.
                run.Step(5);
                Assert.True(GlobalStuff.Paused);
                run.Tap(Keys.Enter);
                Assert.False(GlobalStuff.Paused);
                Assert.False(player.ControllerDisconnected);
                // Ten frames let the reconnect box finish closing.
                run.Step(10);
                Assert.False(run.Get<OddsNEnds.MessageBox>("msgReconnect").Open);
            }
        }

        [Fact]
        public void FormMovesFocusDownAndClicksTheFocusedButton()
        {
            using (GameRun run = new GameRun())
            {
                XNAForm form = new XNAForm(run.Game.Content, 9, new Vector2(100, 100), new Vector2(300, 200), "Menu");
                form.Controls.Add(new XNAButton(run.Game.Content, 0, new Vector2(20, 40), new Vector2(144, 34), "One"));
                form.Controls.Add(new XNAButton(run.Game.Content, 1, new Vector2(20, 90), new Vector2(144, 34), "Two"));
                form.Controls.Add(new XNALabel(run.Game.Content, 2, new Vector2(20, 140), new Vector2(200, 40), "A label", true));
                // Each control's click handler writes the id it receives, so clicked shows which
                // control was pressed.
                int clicked = -1;
                foreach (XNAControl control in form.Controls)
                    control.click += (sender, id) => clicked = id;

                run.Hold(Keys.Down);
                // The first Down press gives focus to the first control, id 0.
                form.Update(GamePadState.Default, new KeyboardState(), PlayerIndex.One);
                Assert.Equal(0, form.FocusedID);
                run.Hold();
                // Sixteen updates with no key held come between the two Down presses.
                for (int i = 0; i < 16; i++)
                    form.Update(GamePadState.Default, new KeyboardState(), PlayerIndex.One);
                run.Hold(Keys.Down);
                form.Update(GamePadState.Default, new KeyboardState(Keys.Down), PlayerIndex.One);
                Assert.Equal(1, form.FocusedID);

                run.Hold(Keys.Enter);
                // Enter clicks the focused button, id 1, and the form reports AorStart.
                Assert.Equal(ButtonCommand.AorStart, form.Update(GamePadState.Default, new KeyboardState(), PlayerIndex.One));
                Assert.Equal(1, clicked);
                run.Hold(Keys.Escape);
                // Escape makes the form report BorBack.
                Assert.Equal(ButtonCommand.BorBack, form.Update(GamePadState.Default, new KeyboardState(), PlayerIndex.One));

                GraphicsDevice device = run.Game.GraphicsDevice;
                RenderTarget2D target = new RenderTarget2D(device, 500, 400);
                device.SetRenderTarget(target);
                SpriteBatch sb = new SpriteBatch(device);
                sb.Begin();
                form.Draw(sb, null);
                sb.End();
                device.SetRenderTarget(null);
                Color[] pixel = new Color[1];
                // Pixel (121, 141) is just inside button One, which sits at (20, 40) inside the
                // form placed at (100, 100), and it is no longer focused.
                target.GetData(0, new Rectangle(121, 141, 1, 1), pixel, 0, 1);
                Assert.Equal(new Color(170, 170, 190), pixel[0]);
                // Pixel (102, 102) is just inside the form's own top-left corner.
                target.GetData(0, new Rectangle(102, 102, 1, 1), pixel, 0, 1);
                Assert.Equal(new Color(210, 210, 210), pixel[0]);
            }
        }

        [Fact]
        public void RulesForSpawnsScoreAndLevels()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                // From level 20 on only the rarest enemy type is drawn.
                player.Level = 20;
                // Marking both bosses as shown keeps boss spawns out, so each round yields only
                // the one regular enemy.
                player.BossShowed[0] = player.BossShowed[1] = true;
                for (int i = 0; i < 5; i++)
                {
                    run.Enemies.Clear();
                    run.Set("EnemyCounter", 1);
                    run.Game.CreateEnemies();
                    Assert.Equal("Enemy4", Assert.Single(run.Enemies).EnemyType.strTexture);
                }

                player.Score = 10;
                // Score cannot go below 0: 10 minus 50 leaves 0.
                player.Score -= 50;
                Assert.Equal(0, player.Score);
                GlobalStuff.Difficulty = 4;
                // At Difficulty 4, gaining 100 adds 200; with HoldScore set, further gains are
                // ignored.
                player.Score += 100;
                Assert.Equal(200, player.Score);
                GlobalStuff.HoldScore = true;
                player.Score += 100;
                Assert.Equal(200, player.Score);

                int[] needed = new int[4];
                for (int level = 1; level <= 4; level++)
                {
                    player.Level = level;
                    needed[level - 1] = player.LevelFlashes;
                }
                // The flashies needed for levels 1 to 4 are checked against fixed values.
                Assert.Equal(new[] { 100, 135, 90, 184 }, needed);
            }
        }
    }
}
