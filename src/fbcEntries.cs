using System.Globalization;

namespace MiniBar2k.Common
{
    /// <summary>
    /// One track as a server line gives it: its playlist and track index, then the track fields
    /// length|codec|bitrate|artist|album|date|genre|track number|title|path.
    /// </summary>
    public class fbcBaseEntry
    {
        public int     PlaylistIndex;
        public int     TrackIndex;
        public double  LengthSec;
        public string  Artist;
        public string  Album;
        public string  Title;
        public string  RawPath;
        public int?    TrackNumber;

        /// <param name="f">the line split on '|'</param>
        /// <param name="list">where the playlist index stands; the track index follows it</param>
        /// <param name="first">where the track fields start</param>
        public fbcBaseEntry(string[] f, int list, int first)
        {
            int.TryParse(Field(f, list), out PlaylistIndex);
            int.TryParse(Field(f, list + 1), out TrackIndex);
            double.TryParse(Field(f, first), NumberStyles.Float, CultureInfo.InvariantCulture, out LengthSec);
            Artist  = Field(f, first + 3);
            Album   = Field(f, first + 4);
            Title   = Field(f, first + 8);
            RawPath = Field(f, first + 9);
            int number;
            if (int.TryParse(Field(f, first + 7), out number))
                TrackNumber = number;
        }

        /// <summary>
        /// A missing field and foobar's "?" for a missing tag both count as empty.
        /// </summary>
        internal static string Field(string[] f, int index)
        {
            string value = (index < f.Length) ? f[index] : "";
            return (value == "?") ? "" : value;
        }
    }

    public class fbcPlayEntry : fbcBaseEntry
    {
        public fbcPlayEntry(string[] f) : base(f, 1, 4) { }
    }

    public class fbcQueueEntry : fbcBaseEntry
    {
        public int QueueIndex;

        public fbcQueueEntry(string[] f) : base(f, 2, 4)
        {
            int.TryParse(Field(f, 1), out QueueIndex);
        }
    }

    public class fbcPlaylist
    {
        public int    PlaylistIndex;
        public string Title;

        public fbcPlaylist(string[] f)
        {
            int.TryParse(fbcBaseEntry.Field(f, 1), out PlaylistIndex);
            Title = fbcBaseEntry.Field(f, 2);
        }
    }
}
