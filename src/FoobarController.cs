using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MiniBar2k.Common
{
    /// <summary>
    /// Speaks the control-server protocol to foobar2000. A reader thread only collects the
    /// received lines; Tick() and the methods the UI calls handle them, so every event is raised
    /// on the UI thread.
    /// </summary>
    class FoobarController
    {
        // In fbcOrderEnum's order: the keywords of the order command and the names 333 answers.
        private static readonly string[] orderkeys  = { "default", "repeatplaylist", "repeattrack", "shuffletrack", "shufflealbum", "shufflefolder" };
        private static readonly string[] ordernames = { "Default", "Repeat (playlist)", "Repeat (track)", "Shuffle (tracks)", "Shuffle (albums)", "Shuffle (directories)" };
        // How long an awaited answer may take before the server counts as silent.
        private const int answertimeout = 3000;

        public string Host = "localhost";
        public int    Port = 3333;
        public FoobarManager Manager;

        private TcpClient     client;
        private NetworkStream stream;
        // The lines of the current connection; the reader adds null when the connection ends.
        private Queue<string> lines;
        // Answers received, by code / 100 (1 = status line, 3 = order, 4 = listinfo, ...).
        private int[] answers = new int[10];
        private bool  showalbums;

        public event fbcConnectionStateEvent OnConnectionStateChange;
        public event fbcPlaylistEvent        OnPlaylist;
        public event fbcOrderEvent           OnOrder;
        public event fbcSyncEvent            OnSync;
        public event fbcPlayEvent            OnPlay;
        internal event fbcNewLineEvent       OnNewLine;

        public FoobarController()
        {
            Manager = new FoobarManager(this);
        }

        public bool isConnected()
        {
            return client != null;
        }

        public void Tick()
        {
            Pump(0);
        }

        /// <summary>
        /// Connects if needed, then fetches playlists, their tracks, the order and the current
        /// track. A refused connection or a silent server leaves it disconnected.
        /// </summary>
        public void Resync()
        {
            if (!isConnected())
                Connect();
            if (!isConnected())
                return;
            if (OnSync != null) OnSync(this, false);
            SetState(fbcThreadState.syncing);
            bool answered = Request("listinfo all", 400);
            if (answered && OnPlaylist != null) OnPlaylist(this, Manager.Playlists, Manager.CurrentPlaylist);
            foreach (fbcPlaylist list in Manager.Playlists)
                answered = answered && Request("list " + list.PlaylistIndex, 600);
            if (!(answered && Request("order", 300) && Request("trackinfo", 100))) {
                Exit();
                return;
            }
            if (OnSync != null) OnSync(this, true);
        }

        public void Exit()
        {
            if (!isConnected())
                return;
            SetState(fbcThreadState.disconnecting);
            Send("exit");
            Disconnect();
        }

        public void Play()                      { Send("play"); }
        public void Play(int playlist, int track) { Send("play " + playlist + " " + track); }
        public void Stop()                      { Send("stop"); }
        public void Pause()                     { Send("pause"); }
        public void Prev()                      { Send("prev"); }
        public void Next()                      { Send("next"); }
        public void Rand()                      { Send("rand"); }
        public void Order(fbcOrderEnum order)   { Send("order " + orderkeys[(int)order]); }

        public bool ShowAlbums()              { return showalbums; }
        public void ShowAlbums(bool show)     { showalbums = show; }

        /// <summary>
        /// "Artist - Title" of a cached track, "[Album] " before the title while albums are shown,
        /// and with number its one-based position in front ("12. ").
        /// </summary>
        public string FormatTitle(int playlist, int track, bool number)
        {
            fbcBaseEntry entry = Manager.Track(playlist, track);
            if (entry == null)
                return "";
            return (number ? track + ". " : "") + entry.Artist + " - " + (showalbums ? "[" + entry.Album + "] " : "") + entry.Title;
        }

        internal void Send(string command)
        {
            if (!isConnected())
                return;
            byte[] data = Encoding.UTF8.GetBytes(command + "\r\n");
            try { stream.Write(data, 0, data.Length); }
            catch (IOException) { } // the reader notices the closed connection
        }

        /// <summary>
        /// Sends a command and handles what arrives until its answer (by code) is in, the
        /// connection ends or the server stays silent; true when the answer came.
        /// </summary>
        internal bool Request(string command, int code)
        {
            int before = answers[code / 100];
            Send(command);
            DateTime until = DateTime.Now.AddMilliseconds(answertimeout);
            while (answers[code / 100] == before && isConnected() && DateTime.Now < until)
                Pump(50);
            return answers[code / 100] != before;
        }

        internal void Answered(int code)
        {
            answers[code / 100]++;
        }

        private void Connect()
        {
            SetState(fbcThreadState.connecting);
            TcpClient connection = new TcpClient();
            try {
                if (!connection.ConnectAsync(Host, Port).Wait(answertimeout))
                    throw new TimeoutException();
            } catch (Exception) {
                connection.Close();
                SetState(fbcThreadState.disconnected);
                return;
            }
            connection.NoDelay = true;
            client = connection;
            stream = client.GetStream();
            Queue<string> received = lines = new Queue<string>();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            Thread thread = new Thread(delegate() { Read(reader, received); });
            thread.IsBackground = true;
            thread.Start();
            SetState(fbcThreadState.connected);
        }

        private void Disconnect()
        {
            client.Close();
            client = null;
            stream = null;
            lines = null;
            SetState(fbcThreadState.disconnected);
        }

        private void SetState(fbcThreadState state)
        {
            if (OnConnectionStateChange != null) OnConnectionStateChange(this, state);
        }

        // The reader thread: only collects lines; StreamReader buffers until the line's end.
        private static void Read(StreamReader reader, Queue<string> received)
        {
            string line = "";
            while (line != null) {
                try { line = reader.ReadLine(); }
                catch (Exception) { line = null; }
                lock (received) {
                    received.Enqueue(line);
                    Monitor.Pulse(received);
                }
            }
        }

        /// <summary>
        /// Handles every line that has arrived, waiting up to wait ms for the first.
        /// </summary>
        private void Pump(int wait)
        {
            while (lines != null) {
                string line;
                lock (lines) {
                    if (lines.Count == 0 && wait > 0)
                        Monitor.Wait(lines, wait);
                    if (lines.Count == 0)
                        return;
                    line = lines.Dequeue();
                }
                wait = 0;
                if (line == null)
                    Disconnect();
                else
                    HandleLine(line);
            }
        }

        private void HandleLine(string line)
        {
            if (OnNewLine != null) OnNewLine(this, line);
            string[] f = line.Split('|');
            int code;
            int.TryParse(f[0], out code);
            if (code >= 111 && code <= 113) {
                // The manager's copy is updated before OnPlay, whose handlers read it.
                Manager.CurrentTrack = new fbcPlayEntry(f);
                Manager.CurrentPlaylist = Manager.CurrentTrack.PlaylistIndex;
                Answered(code);
                fbcPlayState[] states = { fbcPlayState.play, fbcPlayState.stop, fbcPlayState.pause };
                if (OnPlay != null) OnPlay(this, states[code - 111], Manager.CurrentTrack);
            }
            if (code == 333) {
                Answered(code);
                int order = Array.IndexOf(ordernames, fbcBaseEntry.Field(f, 1));
                if (order >= 0 && OnOrder != null) OnOrder(this, (fbcOrderEnum)order);
            }
        }
    }
}
