/*
 * Declares the event signatures and option enums used across the namespace; each delegate passes
 * the raising object first and then the data that changed, so handlers get the new value directly.
 */
namespace MiniBar2k.Common {
    // ---------------- EVENT ------------------
    public delegate void fbcConnectionStateEvent(object  sender,
                                                 fbcThreadState state);
    public delegate void fbcListEvent(object sender,
                                      fbcBaseEntry[] entries);
    public delegate void fbcNewLineEvent(object sender,
                                         string  line);
    public delegate void fbcOrderEvent(object      sender,
                                       fbcOrderEnum order);
    public delegate void fbcPlayEvent(object sender,
                                      fbcPlayState playstate,
                                      fbcPlayEntry entry);
    public delegate void fbcPlaylistEvent(object  sender,
                                           fbcPlaylist[] lists,
                                           int currentindex);
    public delegate void fbcQueueEvent(object sender,
                                       fbcQueueEntry[] entries);
    public delegate void fbcSearchEvent(object sender,
                                        fbcBaseEntry[] entries);
    /// <summary>
    /// The single bool is the whole payload, so handlers tell the two kinds of call apart by this
    /// flag alone.
    /// </summary>
    public delegate void fbcSyncEvent(object sender,
                                      bool isafter);
    public delegate void fbcVolumeEvent(object sender,
                                        float volume);
    public delegate void fbuiFormEvent(object sender);

    // ---------------- ENUM ------------------
    public enum fbcThreadState { connecting, connected, disconnecting, disconnected, syncing }
    public enum fbcOrderEnum { def, repeatplaylist, repeattrack, shuffletrack,
                         shufflealbum, shuffledirectory }
    /// <summary>
    /// play is 0, so an uninitialized fbcPlayState reads as play rather than stop.
    /// </summary>
    public enum fbcPlayState { play, pause, stop }
    public enum fbcVolEnum { up, down, mute }
    /// <summary>
    /// none is 0, making it the default value.
    /// </summary>
    public enum fbcTitleType { none, title, nrtitle }
}
