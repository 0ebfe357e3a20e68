/*
 * Checks profile behaviour. A beaten high score is written to the storage device and read back by
 * a new run on the same folder, a pad that is not signed in gets a no-saving message, and trial
 * mode offers a purchase only to signed-in players. run.Get and run.Call reach the game's private
 * fields and methods by name.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace TwinStickShooter.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void BeatenHighScoreIsSavedAndShownOnTheNextRun()
        {
            // Both runs use this temporary folder, so the second run reads what the first one
            // saved.
            string folder = Directory.CreateTempSubdirectory("tss").FullName;
            int saved;
            using (GameRun run = new GameRun(saveFolder: folder))
            {
                Player player = run.JoinWithPad(PlayerIndex.One);
                Assert.NotNull(run.Get<StorageDevice>("storage"));
                // With an empty save folder, the high score starts at 1000.
                Assert.Equal(1000, run.Get<int>("HighScore"));

                player.Score = 5000;
                player.Health = 0;
                // Zero health plus 30 steps ends the game, which saves the beaten score.
                run.Step(30);
                Assert.True(GlobalStuff.GameOver);
                saved = run.Get<int>("HighScore");
                // The saved value may fall up to 100 below the 5000 that was set.
                Assert.InRange(saved, 4900, 5000);
            }
            using (GameRun run = new GameRun(saveFolder: folder))
            {
                run.JoinWithPad(PlayerIndex.One);
                Assert.Equal(saved, run.Get<int>("HighScore"));
                run.Step(31);
                // After 31 steps, the first line of the attract screen shows the loaded score.
                Assert.Equal("Highscore: " + saved, run.Attract.Texts[0].Text[0]);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PadThatIsNotSignedInIsToldTheScoreWillNotBeSaved()
        {
            using (GameRun run = new GameRun())
            {
                // Pad Two is not signed in, so it gets no storage device and the game pauses on
                // the message.
                run.JoinWithPad(PlayerIndex.Two);
                Assert.True(run.Get<OddsNEnds.MessageBox>("msgNoSaving").Open);
                Assert.True(GlobalStuff.Paused);
                Assert.Null(run.Get<StorageDevice>("storage"));
            }
        }

        [Fact]
        public void TrialOffersPurchaseToSignedInPlayersAndStaysTrial()
        {
            using (GameRun run = new GameRun())
            {
                run.Join();
                OddsNEnds.MessageBox menu = run.Get<OddsNEnds.MessageBox>("msgStartMenu");
                // A keyboard-joined player's start menu has no purchase entry.
                run.Tap(Keys.Escape);
                Assert.DoesNotContain("Purchase Game", menu.Text);
                run.Tap(Keys.Escape);
                // Escape closes the menu, and the steps let it settle before the pad joins.
                run.Step(12);

                run.JoinWithPad(PlayerIndex.One);
                run.Tap(Keys.Escape);
                Assert.Contains("Purchase Game", menu.Text);
                // Choosing the purchase entry leaves the game in trial mode, so the entry stays.
                run.Tap(Keys.Space);
                Assert.True(Guide.IsTrialMode);
                Assert.Contains("Purchase Game", menu.Text);

                // Only a test sets the game to paid.
                FieldInfo trial = typeof(Guide).GetField("isTrialMode", BindingFlags.NonPublic | BindingFlags.Static);
                trial.SetValue(null, false);
                try
                {
                    Assert.DoesNotContain("Purchase Game", (string)run.Call("CheckStartMenu"));
                }
                finally
                {
                    // Restoring trial mode in finally keeps later tests from seeing a paid game,
                    // even if the assert fails.
                    trial.SetValue(null, true);
                }
            }
        }
    }
}
