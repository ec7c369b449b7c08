// A stand-in for foobar2000 with its control-server plug-in: a small server that speaks the part
// of the control-server protocol Minibar uses (shared/PROTOCOL.md), from real state: playlists
// loaded from playlists.txt, the current track, play state, order and queue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MiniBar2k.Common
{
    public class StandInServer
    {
        private static readonly string[] orderkeys  = { "default", "repeatplaylist", "repeattrack", "shuffletrack", "shufflealbum", "shufflefolder", "random" };
        private static readonly string[] ordernames = { "Default", "Repeat (playlist)", "Repeat (track)", "Shuffle (tracks)", "Shuffle (albums)", "Shuffle (directories)", "Random" };

        public readonly List<string> Names = new List<string>();
        public readonly List<List<string>> Lists = new List<List<string>>();
        public readonly List<int[]> Queue = new List<int[]>(); // {playlist, track}
        public int Playlist, Track = 1, Order;
        public int State = 112; // the status code: 111 playing, 112 stopped, 113 paused
        public readonly int Port;

        private DateTime started = DateTime.Now;
        private Random random = new Random();
        private TcpListener listener;
        private List<StreamWriter> clients = new List<StreamWriter>();

        public static void Main(string[] args)
        {
            string file = (args.Length > 1) ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "playlists.txt");
            StandInServer server = new StandInServer(file, (args.Length > 0) ? int.Parse(args[0]) : 3333);
            Console.WriteLine("Stand-in control server on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// The file holds a playlist's name on a line, then its tracks' field lines.
        /// </summary>
        public StandInServer(string file, int port)
        {
            foreach (string line in File.ReadAllLines(file)) {
                if (line.Contains("|")) {
                    Lists[Lists.Count - 1].Add(line);
                } else if (line.Length > 0) {
                    Names.Add(line);
                    Lists.Add(new List<string>());
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (this)
                foreach (StreamWriter client in clients)
                    client.BaseStream.Close();
        }

        private void Accept()
        {
            try {
                while (true) {
                    TcpClient client = listener.AcceptTcpClient();
                    Thread serve = new Thread(delegate() { Serve(client); });
                    serve.IsBackground = true;
                    serve.Start();
                }
            } catch (Exception) { } // stopped
        }

        private void Serve(TcpClient client)
        {
            StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            writer.NewLine = "\r\n";
            writer.AutoFlush = true;
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            try {
                lock (this) {
                    clients.Add(writer);
                    writer.WriteLine("999|Stand-in control server|");
                    writer.WriteLine("999|Accepted client from " + client.Client.RemoteEndPoint + "|");
                    writer.WriteLine("999|There are currently " + clients.Count + " clients connected|");
                    writer.WriteLine("999|Commands: see PROTOCOL.md|");
                    writer.WriteLine(Status());
                }
                string line;
                while ((line = reader.ReadLine()) != null && line.Trim() != "exit")
                    lock (this) {
                        try { Command(writer, line.Trim().Split(new char[] { ' ' }, 3)); }
                        catch (Exception) { writer.WriteLine("999|Invalid argument: " + line + "|"); }
                    }
            } catch (IOException) { }
            lock (this)
                clients.Remove(writer);
            client.Close();
        }

        private void Command(StreamWriter writer, string[] a)
        {
            switch (a[0]) {
                case "trackinfo":
                    writer.WriteLine(Status());
                    break;
                case "listinfo":
                    writer.WriteLine("400|" + Names.Count + "|");
                    for (int pl = 0; pl < Names.Count; pl++)
                        writer.WriteLine((pl == Playlist ? "402|" : "401|") + pl + "|" + Names[pl] + "|" + Lists[pl].Count + "|");
                    break;
                case "list":
                case "search":
                    int list = Index(a[1], Lists.Count - 1, 0);
                    int block = (a[0] == "list") ? 600 : 500;
                    List<string> lines = new List<string>();
                    for (int t = 1; t <= Lists[list].Count; t++)
                        if (block == 600 || Lists[list][t - 1].IndexOf(a[2], StringComparison.OrdinalIgnoreCase) >= 0)
                            lines.Add(Entry(list, t, block));
                    writer.WriteLine(block + "|" + list + "|" + lines.Count + "|");
                    foreach (string line in lines)
                        writer.WriteLine(line);
                    break;
                case "queue":
                    if (a.Length == 3 && a[1] == "del") {
                        Queue.RemoveAt(Index(a[2], Queue.Count, 1) - 1);
                    } else if (a.Length == 3) {
                        int pl = Index(a[1], Lists.Count - 1, 0);
                        Queue.Add(new int[] { pl, Index(a[2], Lists[pl].Count, 1) });
                    }
                    writer.WriteLine("800|" + Queue.Count + "|");
                    for (int q = 0; q < Queue.Count; q++)
                        writer.WriteLine("801|" + (q + 1) + "|" + Queue[q][0] + "|" + Queue[q][1] + "|" + Lists[Queue[q][0]][Queue[q][1] - 1] + "|");
                    break;
                case "order":
                    if (a.Length > 1 && Array.IndexOf(orderkeys, a[1]) < 0)
                        throw new FormatException();
                    if (a.Length > 1)
                        Order = Array.IndexOf(orderkeys, a[1]);
                    Broadcast("333|" + ordernames[Order] + "|");
                    break;
                case "play":
                    if (a.Length == 3) {
                        int pl = Index(a[1], Lists.Count - 1, 0);
                        Go(pl, Index(a[2], Lists[pl].Count, 1));
                    } else {
                        Go(Playlist, Track);
                    }
                    break;
                case "stop":
                    State = 112;
                    Broadcast(Status());
                    break;
                case "pause":
                    State = (State == 111) ? 113 : (State == 113) ? 111 : State;
                    Broadcast(Status());
                    break;
                case "next":
                    if (Queue.Count > 0) {
                        Go(Queue[0][0], Queue[0][1]);
                        Queue.RemoveAt(0);
                    } else {
                        Go(Playlist, Track % Lists[Playlist].Count + 1);
                    }
                    break;
                case "prev":
                    Go(Playlist, (Track > 1) ? Track - 1 : Lists[Playlist].Count);
                    break;
                case "rand":
                    Go(Playlist, random.Next(Lists[Playlist].Count) + 1);
                    break;
            }
        }

        // A number from min to max, else a FormatException that answers 999.
        private static int Index(string text, int max, int min)
        {
            int value = int.Parse(text);
            if (value < min || value > max)
                throw new FormatException();
            return value;
        }

        private void Go(int playlist, int track)
        {
            Playlist = playlist;
            Track = track;
            State = 111;
            started = DateTime.Now;
            Broadcast(Status());
        }

        private string Status()
        {
            int position = (State == 112) ? 0 : (int)(DateTime.Now - started).TotalSeconds;
            return State + "|" + Playlist + "|" + Track + "|" + position + "|" + Lists[Playlist][Track - 1] + "|";
        }

        // A track's line in a list (base 600) or search (500) answer; the current track is marked.
        private string Entry(int playlist, int track, int block)
        {
            int code = block + 1;
            if (playlist == Playlist && track == Track)
                code = block + ((State == 111) ? 2 : (State == 113) ? 3 : 4);
            return code + "|" + playlist + "|" + track + "|" + Lists[playlist][track - 1] + "|";
        }

        private void Broadcast(string line)
        {
            foreach (StreamWriter client in clients)
                try { client.WriteLine(line); } catch (Exception) { }
        }
    }
}
