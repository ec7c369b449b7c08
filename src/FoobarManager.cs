using System.Collections;
using System.Collections.Generic;

namespace MiniBar2k.Common
{
    /// <summary>
    /// The client's copy of the server's data: playlists, their tracks, the queue, the last
    /// search and the current track. It reads the blocks of the lines the controller receives.
    /// </summary>
    class FoobarManager
    {
        private FoobarController fbc;

        public int           CurrentPlaylist;
        public fbcPlayEntry  CurrentTrack;
        internal fbcPlaylist[]    Playlists  = new fbcPlaylist[0];
        internal fbcQueueEntry[]  QueueEntries = new fbcQueueEntry[0];
        private Dictionary<int, fbcBaseEntry[]> tracks = new Dictionary<int, fbcBaseEntry[]>();
        private fbcBaseEntry[] searchresults;

        // The block being received: its header's fields, how many lines it counts, and those
        // read so far.
        private string[]  blockheader;
        private int       blockcount;
        private ArrayList block = new ArrayList();

        public FoobarManager(FoobarController _fbc)
        {
            fbc = _fbc;
            fbc.OnNewLine += new fbcNewLineEvent(OnNewLine);
        }

        private void OnNewLine(object sender, string line)
        {
            string[] f = line.Split('|');
            switch (f[0]) {
                case "400": case "500": case "600": case "800":
                    // Blocks have no end marker: the header's last field counts the lines.
                    blockheader = f;
                    block.Clear();
                    int.TryParse(fbcBaseEntry.Field(f, f.Length - 2), out blockcount);
                    break;
                case "402":
                    int.TryParse(f[1], out CurrentPlaylist);
                    block.Add(new fbcPlaylist(f));
                    break;
                case "401":
                    block.Add(new fbcPlaylist(f));
                    break;
                case "501": case "502": case "503": case "504":
                case "601": case "602": case "603": case "604":
                    block.Add(new fbcBaseEntry(f, 1, 3));
                    break;
                case "801":
                    block.Add(new fbcQueueEntry(f));
                    break;
                default:
                    return;
            }
            if (blockheader != null && block.Count >= blockcount)
                EndBlock();
        }

        private void EndBlock()
        {
            switch (blockheader[0]) {
                case "400": Playlists = (fbcPlaylist[])block.ToArray(typeof(fbcPlaylist)); break;
                case "500": searchresults = (fbcBaseEntry[])block.ToArray(typeof(fbcBaseEntry)); break;
                case "600": tracks[int.Parse(blockheader[1])] = (fbcBaseEntry[])block.ToArray(typeof(fbcBaseEntry)); break;
                case "800": QueueEntries = (fbcQueueEntry[])block.ToArray(typeof(fbcQueueEntry)); break;
            }
            fbc.Answered(int.Parse(blockheader[0]));
            blockheader = null;
        }

        /// <summary>
        /// The cached track, or null when its playlist is not loaded or has no such track.
        /// </summary>
        internal fbcBaseEntry Track(int playlist, int track)
        {
            fbcBaseEntry[] list = Tracks(playlist);
            return (track >= 1 && track <= list.Length) ? list[track - 1] : null;
        }

        internal fbcBaseEntry[] Tracks(int playlist)
        {
            fbcBaseEntry[] list;
            return tracks.TryGetValue(playlist, out list) ? list : new fbcBaseEntry[0];
        }

        /// <summary>
        /// Asks for the queue; with wait, returns once the answer is in QueueEntries.
        /// </summary>
        public void Queue(bool wait)
        {
            if (wait)
                fbc.Request("queue", 800);
            else
                fbc.Send("queue");
        }

        public void Queue(int playlist, int track)
        {
            fbc.Send("queue " + playlist + " " + track);
        }

        public void QueueDel(int queueindex)
        {
            fbc.Send("queue del " + queueindex);
        }

        public fbcBaseEntry[] Search(int playlist, string text)
        {
            searchresults = new fbcBaseEntry[0];
            fbc.Request("search " + playlist + " " + text, 500);
            return searchresults;
        }
    }
}
