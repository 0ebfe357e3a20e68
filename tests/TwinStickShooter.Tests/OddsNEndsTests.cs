/*
 * Tests of bullet flight and kills, contact damage between enemy and player radii, opening and
 * closing the pause menu with Escape, toggling the volume with two players present, and word wrap
 * in XNALabel, which is checked by drawing to a render target and scanning its pixels. Each test
 * uses a fresh GameRun. MouseAt is shared with GameplayTests so both aim the same way.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace TwinStickShooter.Tests
{
    public class OddsNEndsTests
    {
        // The left mouse button held over a point of the map, as Player.UpdateInput reads it.
        internal static MouseState MouseAt(GameRun run, Vector2 mapPoint)
        {
            // The map point is shifted by MapPosition into screen coordinates: for MapPosition
            // (10, 20), map point (100, 100) becomes (110, 120). The int casts drop any fractions.
            Vector2 screen = mapPoint + run.Get<Vector2>("MapPosition");
            return new MouseState((int)screen.X, (int)screen.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void BulletFiredRightTravelsRightAndKillsTheEnemyInItsPath()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                Enemy enemy = run.AddEnemy("E2", player.Position + new Vector2(300, 0));
                // Aiming 500 to the right, past the enemy 300 to the right, puts the enemy on the
                // bullet's path.
                player.UpdateInput(GamePadState.Default, new KeyboardState(), MouseAt(run, player.Position + new Vector2(500, 0)), run.Get<Vector2>("MapPosition"));

                Bullet bullet = Assert.Single(player.Bullets);
                float start = bullet.Position.X;
                run.Game.UpdatePlayers();
                Assert.True(bullet.Position.X > start);
                // The Y speed must be under 5% of the X speed, so the bullet flies almost straight
                // right.
                Assert.True(Math.Abs(bullet.Velocity.Y) < Math.Abs(bullet.Velocity.X) * 0.05f);
                // Stops as soon as the enemy is gone, with at most 20 rounds of updates.
                for (int i = 0; i < 20 && run.Enemies.Contains(enemy); i++)
                {
                    run.Game.UpdatePlayers();
                    run.Game.UpdateEnemies();
                }
                Assert.DoesNotContain(enemy, run.Enemies);
                Assert.Equal(1, player.EnemiesKilled);
            }
        }

        [Fact]
        public void EnemyHurtsOnlyWithinTheRadiiOfBoth()
        {
            using (GameRun run = new GameRun())
            {
                Player player = run.Join();
                System.Collections.Generic.List<Player> players = run.Players;
                // Player 48x48 and enemy 32x32: radii 24 and 16, scaled by 0.9 to 36.
                run.AddEnemy("E1", player.Position + new Vector2(40, 0)).Update(ref players);
                Assert.Equal(player.MaxHealth, player.Health);
                // HitByEnemy is cleared before the second contact.
                player.HitByEnemy = false;
                // At 30 apart, the enemy is inside the 36-unit reach, so health drops.
                run.AddEnemy("E1", player.Position + new Vector2(30, 0)).Update(ref players);
                Assert.True(player.Health < player.MaxHealth);
            }
        }

        [Fact]
        public void PauseMenuOpensOnEscapeAndClosesOnTheNextPress()
        {
            using (GameRun run = new GameRun())
            {
                run.Join();
                OddsNEnds.MessageBox menu = run.Get<OddsNEnds.MessageBox>("msgStartMenu");
                run.Hold(Keys.Escape);
                run.Step();
                Assert.True(menu.Open);
                Assert.True(GlobalStuff.Paused);
                // A second frame with Escape still held must not close the menu that opened on the
                // first frame.
                run.Step();
                Assert.True(menu.Open);
                Assert.False(menu.Closing);

                run.Hold();
                // One frame with nothing held is needed before the next Escape press counts as
                // new.
                run.Step();
                run.Hold(Keys.Escape);
                run.Step();
                Assert.True(menu.Closing);
                Assert.False(GlobalStuff.Paused);
                run.Hold();
                // Twelve frames let the closing animation finish.
                run.Step(12);
                Assert.False(menu.Open);
                Assert.False(GlobalStuff.Paused);
            }
        }

        [Fact]
        public void TriggerFiresOncePerPressWithTwoPlayers()
        {
            using (GameRun run = new GameRun())
            {
                run.Join();
                run.Call("LoadPlayer", PlayerIndex.One);
                // Escape opens the pause menu so that Y acts on it.
                run.Tap(Keys.Escape);
                run.Tap(Keys.Y);
                // Each tap toggles the volume only once, from 1 to 0 and back, even with two
                // players present.
                Assert.Equal(0f, MediaPlayer.Volume);
                run.Tap(Keys.Y);
                Assert.Equal(1f, MediaPlayer.Volume);
            }
        }

        [Fact]
        public void LabelWrapsLongTextWithinItsWidth()
        {
            using (GameRun run = new GameRun())
            {
                GraphicsDevice device = run.Game.GraphicsDevice;
                // The text is too long for one 200-wide line, so it must wrap inside the 200 by
                // 180 box at (10, 10).
                XNALabel label = new XNALabel(run.Game.Content, 0, new Vector2(10, 10), new Vector2(200, 180), "the quick brown fox jumps over the lazy dog and runs far away", true);
                label.FontColor = Color.Red;
                RenderTarget2D target = new RenderTarget2D(device, 400, 200);
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                SpriteBatch sb = new SpriteBatch(device);
                sb.Begin();
                label.Draw(sb, Vector2.Zero);
                sb.End();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[400 * 200];
                target.GetData(pixels);

                int lines = 0;
                bool inLine = false;
                for (int y = 0; y < 200; y++)
                {
                    bool red = false;
                    for (int x = 0; x < 400; x++)
                    {
                        Color c = pixels[y * 400 + x];
                        // A pixel counts as text when it is strongly red: R above 150 and G below
                        // 100.
                        if (c.R > 150 && c.G < 100)
                        {
                            red = true;
                            // Every red pixel must lie between x 10 and 210, the label's width.
                            Assert.InRange(x, 10, 210);
                        }
                    }
                    // A new line starts on each row that has red after a row that had none.
                    if (red && !inLine)
                        lines++;
                    inLine = red;
                }
                Assert.InRange(lines, 3, 8);

                sb.Begin();
                // A label with null text and the false flag must draw without throwing.
                new XNALabel(run.Game.Content, 1, Vector2.Zero, new Vector2(200, 20), null, false).Draw(sb, Vector2.Zero);
                sb.End();
            }
        }
    }
}
