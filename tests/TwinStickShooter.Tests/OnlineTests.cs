/*
 * Runs the game against a SystemLink NetworkSession that the test owns, in turn as its host and as
 * its joiner, and checks the text records passed between them. Records are separated by '^' and
 * their fields by '*', with the sender's key first, as in "^A7*Pl*N". Read polls the test session
 * until the wanted text arrives, and Send writes one reliable packet. Each test then calls
 * run.Step so the game handles what was sent before the asserts run.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace TwinStickShooter.Tests
{
    // The other side is a stand-in session in the test that reads and sends the game's own text.
    public class OnlineTests
    {
        // What the game has sent, once it holds the expected text or two seconds have passed.
        static string Read(NetworkSession session, string expected)
        {
            // Packets are joined into one string, so the expected text may be split across several
            // of them.
            string text = "";
            PacketReader reader = new PacketReader();
            // 200 passes of 10 ms give the two-second limit. If the text never comes, the
            // collected text is still returned and the caller's assert shows it.
            for (int i = 0; i < 200 && !text.Contains(expected); i++)
            {
                Thread.Sleep(10);
                // The session has to be updated before IsDataAvailable can report newly arrived
                // packets.
                session.Update();
                while (session.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer sender;
                    session.LocalGamers[0].ReceiveData(reader, out sender);
                    text += reader.ReadString();
                }
            }
            return text;
        }

        static void Send(NetworkSession session, string text)
        {
            PacketWriter writer = new PacketWriter();
            // The "<EOF>" ending is added to every record the test sends.
            writer.Write(text + "<EOF>");
            session.LocalGamers[0].SendData(writer, SendDataOptions.Reliable);
            // This pause gives the packet time to arrive before the game's next step reads it.
            Thread.Sleep(50);
        }

        [Fact]
        public void JoinerSeesTheHostsPlayerMovesShotsAndEnemies()
        {
            using (GameRun run = new GameRun())
            using (NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2))
            {
                Player player = run.Join();
                run.Tap(Keys.Enter);
                Assert.True(GlobalStuff.Online);
                // Going online makes the game announce its own player to the host as a new-player
                // record under that player's key.
                Assert.Contains("^" + player.Key + "*Pl*N", Read(host, "*Pl*N"));

                // One packet holds a new-player record for A7 and a first position record, with 0
                // as the frame number.
                Send(host, "^A7*Pl*N^A7*Pl*0*Pos*100*200*0*0*0");
                run.Step();
                // Single also checks that announcing A7 created exactly one player.
                Player remote = run.Players.Single(p => p.Key == "A7");
                Assert.False(remote.Local);
                Assert.Equal(new Vector2(100, 200), remote.Position);
                // A higher frame number, 1, carries a new position.
                Send(host, "^A7*Pl*1*Pos*300*250*0*0*0");
                run.Step();
                Assert.Equal(new Vector2(300, 250), remote.Position);

                // A shot of the game's player, sent back as the host's, gives the same angles.
                player.ShotTime = 0;
                // The mouse aims 100 right of and 60 below the player, and the map position is
                // passed in as the game does.
                player.UpdateInput(GamePadState.Default, new KeyboardState(), OddsNEndsTests.MouseAt(run, player.Position + new Vector2(100, 60)), run.Get<Vector2>("MapPosition"));
                float[] angles = player.Bullets.Select(b => b.Rotation).ToArray();
                run.Step();
                // This takes the single shot record from everything the game sent.
                string shot = Read(host, "*S*").Split('^').Single(s => s.Contains("*S*"));
                // The shot fields from "*S*" on are sent back under A7 with frame 2, so the remote
                // player replays the same shot.
                Send(host, "^A7*Pl*2" + shot.Substring(shot.IndexOf("*S*")));
                run.Step();
                Assert.Equal(angles.Length, remote.Bullets.Count);
                for (int i = 0; i < angles.Length; i++)
                    Assert.Equal(angles[i], remote.Bullets[i].Rotation, 0.0001f);

                // Frame numbers go on past a short's range in a game of some twenty minutes.
                Send(host, "^A7*Pl*40000*Pos*500*260*0*0*0");
                run.Step();
                Assert.Equal(new Vector2(500, 260), remote.Position);

                // A new-enemy record for key A20 adds an enemy, and the kill record for that key
                // below removes it.
                Send(host, "^A20*E*N*E1*400*300*2");
                run.Step();
                Assert.Contains(run.Enemies, e => e.Key == "A20");
                Send(host, "^A20*E*K");
                run.Step();
                Assert.DoesNotContain(run.Enemies, e => e.Key == "A20");
            }
        }

        [Fact]
        public void HostSendsItsEnemiesAndTakesKillsFromTheJoiner()
        {
            using (GameRun run = new GameRun())
            {
                // The huge shield keeps the local player alive through the 70 steps spent waiting
                // for an enemy.
                run.Join().Shield = 1e9f;
                // P starts hosting, and TryingToConnect stays set until someone joins.
                run.Tap(Keys.P);
                Assert.True(run.Get<bool>("TryingToConnect"));
                // The joiner takes the first SystemLink session found, which is the game's.
                NetworkSession joiner = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
                run.Step();
                Assert.True(GlobalStuff.Online);

                // These steps give the host time to spawn an enemy and send its record.
                run.Step(70);
                string spawn = Read(joiner, "*E*N*").Split('^').First(s => s.Contains("*E*N*"));
                // The key is the first field of the record.
                string key = spawn.Split('*')[0];
                Assert.Contains(run.Enemies, e => e.Key == key);
                Send(joiner, "^" + key + "*E*K");
                run.Step();
                Assert.DoesNotContain(run.Enemies, e => e.Key == key);
                // The joiner is disposed by hand because it is not in a using block.
                joiner.Dispose();
            }
        }

        [Fact]
        public void JoinWithNoHostFailsAndCanBeTriedAgain()
        {
            using (GameRun run = new GameRun())
            {
                run.Join();
                run.Tap(Keys.Enter);
                // With no host, Enter does not leave the game waiting or online.
                Assert.False(run.Get<bool>("TryingToConnect"));
                Assert.False(GlobalStuff.Online);

                using (NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2))
                {
                    // Once a host exists, the same key succeeds, so the failed try did not block a
                    // retry.
                    run.Tap(Keys.Enter);
                    Assert.True(GlobalStuff.Online);
                }
            }
        }
    }
}
