/*
 * Checks the start-up sequence: the splash stays up for close to eight seconds, then gives way to
 * the title's press-start text with the first song playing and no players joined.
 */
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace TwinStickShooter.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashRunsEightSecondsThenTitleAndFirstSong()
        {
            using (GameRun run = new GameRun(skipIntro: false))
            {
                run.Step(230);
                Assert.True(run.Get<bool>("ShowingIntro"));
                Assert.True(run.Get<SplashScreen>("Intro").ElapsedTime > 7.5f);
                run.Step(20);
                Assert.False(run.Get<bool>("ShowingIntro"));
                Assert.Same(run.Get<System.Collections.Generic.List<Song>>("Songs")[0], MediaPlayer.Queue.ActiveSong);
                Assert.Equal(BackgroundText.Showing.PressStart, run.Attract.showing);
                Assert.Empty(run.Players);
            }
        }
    }
}
