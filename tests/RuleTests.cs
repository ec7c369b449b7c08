/*
 * Tests FoobarController on its own against loopback sockets, with no window. One test uses a
 * scripted server that sends raw protocol lines in three-byte pieces. After Resync, the test
 * checks the controller's Manager, its events and FormatTitle. Another checks that a server that
 * sends nothing is given up on within five seconds. A third sends every order value through the
 * StandInServer and polls with Tick until OnOrder reports it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MiniBar2k.Common;
using Xunit;

namespace MiniBar2k.Tests
{
    /// <summary>
    /// The protocol rules the jobs rest on, through the controller alone.
    /// </summary>
    public class RuleTests
    {
        // A server that answers each command ("" = on connect) with its scripted reply, three
        // bytes a write, so lines and characters arrive split and joined.
        private static int Script(Dictionary<string, string> replies)
        {
            // Port 0 lets the system pick a free port, which is read from LocalEndpoint once Start
            // has bound it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Serves a single client. The empty command is answered before anything is read, which
            // gives the greeting on connect; after that, each line read selects the next reply.
            Thread thread = new Thread(delegate() {
                using (TcpClient client = listener.AcceptTcpClient()) {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream);
                    string command = "";
                    do {
                        // Commands without a scripted reply write nothing, so the controller must
                        // cope with silence.
                        byte[] data = Encoding.UTF8.GetBytes(replies.ContainsKey(command) ? replies[command] : "");
                        // Three-byte writes with a sleep in between split lines and the two-byte
                        // UTF-8 characters such as ç across reads.
                        for (int i = 0; i < data.Length; i += 3) {
                            stream.Write(data, i, Math.Min(3, data.Length - i));
                            Thread.Sleep(1);
                        }
                    } while ((command = reader.ReadLine()) != null);
                }
                listener.Stop();
            });
            // A background thread keeps a blocked accept from holding the test process open.
            thread.IsBackground = true;
            thread.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void SplitLinesAndMissingFieldsAreRead()
        {
            FoobarController fbc = new FoobarController();
            fbc.Port = Script(new Dictionary<string, string> {
                { "", "999|welcome|\r\n999|more|\r\n" },
                { "listinfo all", "400|1|\r\n402|0|Dança|2|\r\n" },
                { "list 0", "600|0|2|\r\n601|0|1|215|MP3|320|Ärtist|Älbum|2000|Rock|3|Tïtle|C:\\a.mp3|\r\n603|0|2|?|?|?|?|?|?|?|\r\n" },
                { "order", "333|Shuffle (tracks)|\r\n" },
                { "trackinfo", "113|0|2|5|?|?|?|?|?|?|?|\r\n" },
            });
            fbcOrderEnum order = fbcOrderEnum.def;
            fbcPlayState state = fbcPlayState.play;
            fbc.OnOrder += delegate(object sender, fbcOrderEnum o) { order = o; };
            fbc.OnPlay += delegate(object sender, fbcPlayState p, fbcPlayEntry e) { state = p; };
            // Resync is expected to finish the whole exchange before it returns, because the
            // asserts follow without waiting.
            fbc.Resync();

            Assert.True(fbc.isConnected());
            Assert.Equal("Dança", fbc.Manager.Playlists[0].Title);
            Assert.Equal("1. Ärtist - Tïtle", fbc.FormatTitle(0, 1, true));
            fbcBaseEntry full = fbc.Manager.Track(0, 1), bare = fbc.Manager.Track(0, 2);
            // The length 215 is read as a double and the track number as an int.
            Assert.Equal(new object[] { 215.0, 3, "Älbum", "C:\\a.mp3" }, new object[] { full.LengthSec, full.TrackNumber, full.Album, full.RawPath });
            // The ? fields of the bare entry read as 0.0, a null track number and empty strings.
            Assert.Equal(new object[] { 0.0, null, "", "", "", "" }, new object[] { bare.LengthSec, bare.TrackNumber, bare.Artist, bare.Album, bare.Title, bare.RawPath });
            // Order is read by its name, Shuffle (tracks).
            Assert.Equal(fbcOrderEnum.shuffletrack, order);
            // The trackinfo reply sets pause state and current track index 2.
            Assert.Equal(fbcPlayState.pause, state);
            Assert.Equal(2, fbc.Manager.CurrentTrack.TrackIndex);
            fbc.Exit();
        }

        [Fact]
        public void SilentServerLeavesItDisconnected()
        {
            FoobarController fbc = new FoobarController();
            // An empty script sends no greeting, so Resync must give up, leave the controller
            // disconnected and take under five seconds.
            fbc.Port = Script(new Dictionary<string, string>());
            Stopwatch watch = Stopwatch.StartNew();
            fbc.Resync();
            Assert.False(fbc.isConnected());
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void EveryOrderIsSentAndReadByName()
        {
            StandInServer server = new StandInServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "playlists.txt"), 0);
            FoobarController fbc = new FoobarController();
            fbc.Port = server.Port;
            fbcOrderEnum? heard = null;
            fbc.OnOrder += delegate(object sender, fbcOrderEnum o) { heard = o; };
            fbc.Resync();
            foreach (fbcOrderEnum order in new[] { fbcOrderEnum.shuffledirectory, fbcOrderEnum.repeatplaylist, fbcOrderEnum.repeattrack, fbcOrderEnum.shuffletrack, fbcOrderEnum.shufflealbum, fbcOrderEnum.def }) {
                fbc.Order(order);
                // Tick is polled up to 300 times at 10 ms, about 3 s, until OnOrder reports the
                // order just sent.
                for (int i = 0; i < 300 && heard != order; i++) {
                    Thread.Sleep(10);
                    fbc.Tick();
                }
                Assert.Equal(order, heard);
                Assert.Equal((int)order, server.Order);
            }
            fbc.Exit();
            server.Stop();
        }
    }
}
