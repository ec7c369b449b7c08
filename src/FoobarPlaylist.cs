using System.ComponentModel;

namespace MiniBar2k.Common
{
    /// <summary>
    /// The grid's one data source. Become() re-targets it at a playlist of the manager, or at
    /// the queue for -1. As a list it is named "FoobarPlaylist", the name the grid's table
    /// style maps.
    /// </summary>
    class FoobarPlaylist : BindingList<FoobarPlaylistItem>, ITypedList
    {
        private FoobarController fbc;
        public int lastplaylist;

        public FoobarPlaylist(FoobarController _fbc)
        {
            fbc = _fbc;
        }

        public void Become(int list)
        {
            lastplaylist = list;
            Clear();
            fbcBaseEntry[] entries = (list == -1) ? fbc.Manager.QueueEntries : fbc.Manager.Tracks(list);
            foreach (fbcBaseEntry entry in entries)
                Add(new FoobarPlaylistItem(fbc, entry));
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return "FoobarPlaylist";
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return TypeDescriptor.GetProperties(typeof(FoobarPlaylistItem));
        }
    }

    /// <summary>
    /// One grid row; its Title follows the controller's current display format.
    /// </summary>
    class FoobarPlaylistItem
    {
        private FoobarController fbc;
        public int PlaylistIndex;
        public int TrackIndex;
        public int QueueIndex;

        public FoobarPlaylistItem(FoobarController _fbc, fbcBaseEntry entry)
        {
            fbc = _fbc;
            PlaylistIndex = entry.PlaylistIndex;
            TrackIndex = entry.TrackIndex;
            if (entry is fbcQueueEntry)
                QueueIndex = ((fbcQueueEntry)entry).QueueIndex;
        }

        public string Title
        {
            get { return fbc.FormatTitle(PlaylistIndex, TrackIndex, true); }
        }
    }
}
