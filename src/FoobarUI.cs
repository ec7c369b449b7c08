/*
 * Connects a Windows Forms window to a FoobarController: it builds the main menu, the playlist
 * context menu and the grid style, hooks the picture-box buttons to controller commands, and
 * reflects controller events back into menus, the title label and the playlist grid.
 * Connection-state changes and playlist or track jumps are not applied where they are raised; they
 * become work items in workqueue, which a 50 ms timer drains after calling fbc.Tick. The grid is
 * bound to one FoobarPlaylist that Become refills for a playlist index, where -1 means the queue,
 * and DataSource is set to null before each refill and reassigned afterwards. Search attaches a
 * separate search form's controls, and those references are dropped again when that form closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace MiniBar2k.Common
{
    /// <summary>
    /// Takes no ownership of the controls it is given: it only clears and refills their menus and
    /// attaches handlers, so the hosting form still creates and disposes them.
    /// </summary>
    class FoobarUI
    {
        /// <summary>
        /// Display modes for search lines, cycled by searchdisplayclick in the order 0, 1, 2, 0.
        /// FormatSearch shows the artist while the mode is at most 1 and the album only in mode 0.
        /// </summary>
        private const int search_full     = 0;
        private const int search_noalbum  = 1;
        private const int search_artisttitle = 2;
        private const int search_max = 2;

        private DataGridTableStyle styletable;
        private DataGridColumnStyle stylecolumn;
        /// <summary>
        /// Set by the transport buttons and by playing from search; the next OnPlay uses it once to
        /// jump the grid to the playing track and then clears it.
        /// </summary>
        private bool followplay;

        /// <summary>
        /// Filled by event handlers and menu actions, and emptied only in OnTick, so grid rebinding
        /// and row selection happen on the next timer tick rather than inside the handler that
        /// asked for them.
        /// </summary>
        private Queue<fbuiQueueBase> workqueue = new Queue<fbuiQueueBase>();
        
        private FoobarController   fbc;
        private FoobarPlaylist     fbp;
        private DataGrid           playlistgrid;
        private Label              title;
        private MainMenu           menu;
        private MenuItem           foobar;
        private MenuItem             foobarplaylist;
        private MenuItem               foobarplaylistqueue;
        private MenuItem             foobarorder;
        private MenuItem               foobarorderdef;
        private MenuItem               foobarorderrepeatplaylist;
        private MenuItem               foobarorderrepeattrack;
        private MenuItem               foobarordershuffletrack;
        private MenuItem               foobarordershufflealbum;
        private MenuItem               foobarordershuffledirectory;
        private MenuItem           minibar;
        private MenuItem             minibarconnect;
        private MenuItem             minibarresync;
        private MenuItem             minibardisconnect;
        private MenuItem             minibarsettings;
        private MenuItem             minibarabout;
        private ContextMenu        contextmenu;
        private MenuItem             playitem;
        private MenuItem             enqueueitem;
        private MenuItem             dequeueitem;
        private PictureBox         stop;
        private PictureBox         pause;
        private PictureBox         play;
        private PictureBox         prev;
        private PictureBox         next;
        private PictureBox         rand;
        private PictureBox         home;
        private PictureBox         album;
        private PictureBox         search;
        private Panel              status;
        private Timer              ticktimer;
        
        private MenuItem newMenuItem(string text)
        {
            MenuItem item = new MenuItem();
            item.Text = text;
            return item;
        }
        
        private MenuItem newMenuItem(string text, EventHandler onclick)
        {
            MenuItem item = new MenuItem();
            item.Text = text;
            item.Click += onclick;
            return item;
        }
        
        /// <summary>
        /// All controls come from the caller. The menu items must exist before SetButtonStates
        /// runs, because it enables and disables foobar, minibarresync, minibarconnect and
        /// minibardisconnect.
        /// </summary>
        public FoobarUI(FoobarController _fbc, DataGrid _playlistgrid, MainMenu _menu, ContextMenu _contextmenu, Label _title, PictureBox _stop, PictureBox _pause, PictureBox _play, PictureBox _prev, PictureBox _next, PictureBox _rand, PictureBox _home, PictureBox _album, PictureBox _search, Panel _status)
        {
            fbc = _fbc;
            playlistgrid = _playlistgrid;
            menu =_menu;
            contextmenu = _contextmenu;
            title = _title;
            stop = _stop;
            pause = _pause;
            play = _play;
            prev = _prev;
            next = _next;
            rand = _rand;
            home = _home;
            album = _album;
            search = _search;
            status = _status;
            
            // The single list object that the grid displays; every playlist or queue switch
            // refills this instance instead of creating a new one.
            fbp = new FoobarPlaylist(fbc);

            // Menu setup...
            menu.MenuItems.Clear();
            
            foobar                    = newMenuItem("Foobar");
            foobarplaylist              = newMenuItem("Playlists");
            // The queue entry is always added first, so Playlists submenu index 0 is the queue and
            // index i stands for playlist i - 1. playlistselect and OnPlay both depend on that
            // offset.
            foobarplaylistqueue           = newMenuItem("Queue", playlistselect);
            
            foobarplaylist.MenuItems.Add(foobarplaylistqueue);
            
            foobar.MenuItems.Add(foobarplaylist);
            foobarorder                 = newMenuItem("Order");
            foobarorderdef                = newMenuItem("Default", orderselect);
            foobarorderrepeatplaylist     = newMenuItem("Repeat (playlist)", orderselect);
            foobarorderrepeattrack        = newMenuItem("Repeat (track)", orderselect);
            foobarordershuffletrack       = newMenuItem("Shuffle (tracks)", orderselect);
            foobarordershufflealbum       = newMenuItem("Shuffle (albums)", orderselect);
            foobarordershuffledirectory   = newMenuItem("Shuffle (directories)", orderselect);
            
            foobarorder.MenuItems.Add(foobarorderdef                );
            foobarorder.MenuItems.Add(foobarorderrepeatplaylist     );
            foobarorder.MenuItems.Add(foobarorderrepeattrack        );
            foobarorder.MenuItems.Add(foobarordershuffletrack       );
            foobarorder.MenuItems.Add(foobarordershufflealbum       );
            foobarorder.MenuItems.Add(foobarordershuffledirectory   );

            foobar.MenuItems.Add(foobarorder);
            
            menu.MenuItems.Add(foobar);
            
            minibar                   = newMenuItem("Minibar");
            minibarconnect              = newMenuItem("Connect", connectclick);
            // Resync shares the Connect handler, so both call fbc.Resync and then jump to the
            // current track if the connection is up.
            minibarresync               = newMenuItem("Resync", connectclick);
            minibardisconnect           = newMenuItem("Disconnect", disconnectclick);
            minibarsettings             = newMenuItem("Setings...", settingsclick);
            minibarabout                = newMenuItem("About...", aboutclick);
            
            minibar.MenuItems.Add(minibarconnect            );
            minibar.MenuItems.Add(minibarresync             );
            minibar.MenuItems.Add(minibardisconnect         );
            minibar.MenuItems.Add(minibarsettings           );
            minibar.MenuItems.Add(minibarabout              );
            
            menu.MenuItems.Add(minibar);
            
            // Contextmenu setup...
            contextmenu.MenuItems.Clear();
            
            // Play reuses the double-click handler, so both act on the grid's current row.
            playitem                  = newMenuItem("Play", OnGridDoubleClick);
            enqueueitem               = newMenuItem("Queue", OnQueue);
            dequeueitem               = newMenuItem("Dequeue", OnDequeue);

            contextmenu.MenuItems.Add(playitem);
            contextmenu.MenuItems.Add(enqueueitem);
            contextmenu.MenuItems.Add(dequeueitem);
            
            // Each item's Enabled state is recomputed every time the menu opens, not stored ahead
            // of time.
            contextmenu.Popup += OnPopup;
            
            // General UI setup...
            stop.Click   += stopclick;
            pause.Click  += pauseclick;
            play.Click   += playclick;
            prev.Click   += prevclick;
            next.Click   += nextclick;
            rand.Click   += randclick;
            home.Click   += homeclick;
            album.Click  += albumclick;
            search.Click += searchclick;
            
            // DataGrid setup...
            styletable = new DataGridTableStyle();
            styletable.MappingName = "FoobarPlaylist";
            stylecolumn = new DataGridTextBoxColumn();
            // The only column shows the Title member of each row object; column and row headers
            // are hidden below, so the grid reads as a plain list.
            stylecolumn.MappingName = "Title";
            styletable.GridColumnStyles.Add(stylecolumn);
            playlistgrid.TableStyles.Add(styletable);
            // Sizes the column once now; OnGridResize repeats this whenever the grid changes size.
            ColumnResize();
            
            playlistgrid.Resize += OnGridResize;
            
            playlistgrid.ColumnHeadersVisible = false;
            playlistgrid.RowHeadersVisible = false;
            
            // A chained assignment, so all four colours become white.
            playlistgrid.BackColor                   =
            playlistgrid.BackgroundColor             =
            playlistgrid.GridLineColor               =
            playlistgrid.HeaderForeColor = Color.White;

            playlistgrid.DoubleClick += OnGridDoubleClick;
            playlistgrid.ContextMenu = contextmenu;
            
            // Set button states
            SetButtonStates();

            // Register event handlers...
            fbc.OnConnectionStateChange += new fbcConnectionStateEvent(OnConnectionStateChange);
            fbc.OnPlaylist              += new fbcPlaylistEvent(OnPlaylist);
            fbc.OnOrder                 += new fbcOrderEvent(OnOrder);
            fbc.OnSync                  += new fbcSyncEvent(OnSync);
            fbc.OnPlay                  += new fbcPlayEvent(OnPlay);
            
            // Create update timer...
            ticktimer = new Timer();
            // 50 ms gives about 20 ticks per second, and each tick both advances the controller
            // and applies queued UI work.
            ticktimer.Interval = 50;
            ticktimer.Tick += OnTick;
            ticktimer.Enabled = true;
        }
        
        private void OnTick(object sender, EventArgs e)
        {
            // The controller is ticked first, so events it raises during the tick can queue work
            // that the loop below handles in the same pass.
            fbc.Tick();

            while (workqueue.Count > 0)
            {
                fbuiQueueBase work = workqueue.Dequeue();
                
                if (work is fbuiQueueState)
                { SetButtonStates();
                  // This runs after SetButtonStates has set lime or red, so yellow overrides that
                  // colour while a sync is under way.
                  if (((fbuiQueueState)work).state == fbcThreadState.syncing)
                    status.BackColor = Color.Yellow;
                  if (!fbc.isConnected())
                    title.Text = "";
                }
                if (work is fbuiQueueList)
                { if (playlistgrid.DataSource != null)
                      playlistgrid.DataSource = null;
                  fbuiQueueList workcast = (fbuiQueueList)work;
                  // For the queue view (-1), fbc.Manager.Queue(true) is called before Become(-1)
                  // reads the queue.
                  if (workcast.list == -1)
                    fbc.Manager.Queue(true);
                  fbp.Become(workcast.list); // -1 = The Queue
                  playlistgrid.DataSource = fbp;
                }
                if (work is fbuiQueueItem)
                { fbuiQueueItem workcast = (fbuiQueueItem)work;
                  // The grid is rebound only when it was detached; GoToCurrent detaches it only
                  // when the playing track is in a different playlist, so a move inside the shown
                  // list only changes the selected row.
                  if (playlistgrid.DataSource == null)
                    { fbp.Become(workcast.list); // -1 = The Queue
                      playlistgrid.DataSource = fbp;
                    }
                  // The row index is the track number minus one, so track 5 selects row 4.
                  playlistgrid.CurrentRowIndex = workcast.track - 1;
                }
            }
        }
        
        private void OnConnectionStateChange(object sender, fbcThreadState state)
        {
            workqueue.Enqueue(new fbuiQueueState(state));
        }
        
        private void OnPlay(object sender, fbcPlayState state, fbcPlayEntry entry)
        {
            // The label is updated straight from the event, not through workqueue.
            title.Text = fbc.FormatTitle(entry.PlaylistIndex, entry.TrackIndex, false);
            if (followplay)
              { GoToCurrent();
                followplay = false;
              }

            for (int menuindex = 0; menuindex < foobarplaylist.MenuItems.Count; menuindex++) {
                // Uses the submenu offset: an entry from playlist 2 checks menu item 3, and a
                // playlist index of -1 checks the Queue item at index 0.
                foobarplaylist.MenuItems[menuindex].Checked = ((menuindex - 1) == entry.PlaylistIndex);
            }

            // Playing a track may change the queue, so the queue view is reloaded if it is the one
            // on screen.
            QueueRefreshIfNeeded();
        }
        
        private void OnSync(object sender, bool isafter)
        {
            // Before a sync the grid is detached. After it, a connected state item is queued, so
            // the next tick runs SetButtonStates, which sees the empty DataSource and binds the
            // current playlist.
            if (!isafter) {
                playlistgrid.DataSource = null;
            } else {
                OnConnectionStateChange(this, fbcThreadState.connected);
            }
        }
        
        private void OnPlaylist(object sender, fbcPlaylist[] lists, int currentindex)
        {
            // Rebuilds the submenu from scratch with the Queue item first again, keeping index i
            // equal to playlist i - 1.
            foobarplaylist.MenuItems.Clear();
            foobarplaylist.MenuItems.Add(foobarplaylistqueue);
            foreach (fbcPlaylist li in lists) {
                MenuItem playlistitem = newMenuItem(li.Title, playlistselect);
                playlistitem.Checked = (li.PlaylistIndex == currentindex);
                foobarplaylist.MenuItems.Add(playlistitem);
            }
        }

        private void OnOrder(object sender, fbcOrderEnum order)
        {
            // Exactly one order item ends up checked, the one matching the given value;
            // orderselect also calls this directly so the check moves without waiting for the
            // controller.
            foobarorderdef.Checked =                  (order == fbcOrderEnum.def);
            foobarorderrepeatplaylist.Checked =       (order == fbcOrderEnum.repeatplaylist);
            foobarorderrepeattrack.Checked =          (order == fbcOrderEnum.repeattrack);
            foobarordershuffletrack.Checked =         (order == fbcOrderEnum.shuffletrack);
            foobarordershufflealbum.Checked =         (order == fbcOrderEnum.shufflealbum);
            foobarordershuffledirectory.Checked =     (order == fbcOrderEnum.shuffledirectory);
        }
        
        private void OnGridResize(object sender, EventArgs e)
        {
            ColumnResize();
        }
        
        private void OnGridDoubleClick(object sender, EventArgs e)
        {
            // CurrentRowIndex is -1 when no row is selected, and the upper bound guards against a
            // row that fbp no longer has. Each item carries its own playlist and track indexes, so
            // this works in both a playlist view and the queue view.
            if (playlistgrid.CurrentRowIndex >= 0 && playlistgrid.CurrentRowIndex < fbp.Count)
            { FoobarPlaylistItem item = fbp[playlistgrid.CurrentRowIndex];
              fbc.Play(item.PlaylistIndex, item.TrackIndex);
            }
        }

        private void OnQueue(object sender, EventArgs e)
        {
            if (playlistgrid.CurrentRowIndex >= 0 && playlistgrid.CurrentRowIndex < fbp.Count)
            { FoobarPlaylistItem item = fbp[playlistgrid.CurrentRowIndex];
              // Queued rows are refreshed only if the queue itself is on screen; queuing from a
              // playlist view leaves that view as it is.
              fbc.Manager.Queue(item.PlaylistIndex, item.TrackIndex);
              QueueRefreshIfNeeded();
            }
        }
        
        private void OnDequeue(object sender, EventArgs e)
        {
            if (playlistgrid.CurrentRowIndex >= 0 && playlistgrid.CurrentRowIndex < fbp.Count)
            { FoobarPlaylistItem item = fbp[playlistgrid.CurrentRowIndex];
              // Removes by the row's QueueIndex. OnPopup enables Dequeue only while the queue view
              // is shown.
              fbc.Manager.QueueDel(item.QueueIndex);
              QueueRefreshIfNeeded();
            }
        }
        
        private void OnPopup(object sender, EventArgs e)
        {
            // A lastplaylist of -1 means the grid shows the queue: Queue is offered only for
            // playlist views and Dequeue only for the queue view, and neither is offered while
            // disconnected.
            playitem.Enabled    =                fbc.isConnected();
            enqueueitem.Enabled = (fbp.lastplaylist != -1) && fbc.isConnected();
            dequeueitem.Enabled = (fbp.lastplaylist ==  -1) && fbc.isConnected();
        }
        
        /// <summary>
        /// Detaches the grid now and queues a reload of the queue (-1), which OnTick applies on the
        /// next tick.
        /// </summary>
        private void QueueRefreshIfNeeded()
        {
            if (fbp.lastplaylist == -1)
            { playlistgrid.DataSource = null;
              workqueue.Enqueue(new fbuiQueueList(-1));
            }
        }
        
        private void ColumnResize()
        {
            // Leaves 15 pixels of the grid width unused; a grid 240 pixels wide gives a 225-pixel
            // column.
            stylecolumn.Width = playlistgrid.Size.Width - 15;
        }
        
        private void SetButtonStates()
        {
            // A chained assignment, so every transport button, the Foobar menu, Resync and
            // Disconnect follow the connection state together, and Connect gets the opposite
            // value.
            stop.Enabled     =
            pause.Enabled    =
            play.Enabled     =
            prev.Enabled     =
            next.Enabled     =
            rand.Enabled     =
            home.Enabled     =
            album.Enabled    =
            search.Enabled   =
            foobar.Enabled   =
            minibarresync.Enabled     =
            minibardisconnect.Enabled = fbc.isConnected();
            
            minibarconnect.Enabled = !fbc.isConnected();
            
            status.BackColor = fbc.isConnected() ? Color.Lime : Color.Red;
            
            // After connecting, an empty grid is filled with the controller's current playlist.
            // After disconnecting, the grid is detached but fbp keeps its last contents.
            if (fbc.isConnected() && (playlistgrid.DataSource == null))
            { fbp.Become(fbc.Manager.CurrentPlaylist);
              playlistgrid.DataSource = fbp;
            }

            if (!fbc.isConnected() && (playlistgrid.DataSource != null))
            { playlistgrid.DataSource = null;
            }
        }
        
        private void playlistselect(object sender, EventArgs e)
        {
            // The sender is found by reference in the submenu, and its index minus one gives the
            // playlist, so Queue at index 0 yields -1. If the sender is not in the submenu,
            // selected stays 0.
            int selected = 0;
            for (int menuindex = 0; menuindex < foobarplaylist.MenuItems.Count; menuindex++) {
                if (foobarplaylist.MenuItems[menuindex] == sender) {
                    foobarplaylist.MenuItems[menuindex].Checked = true;
                    selected = menuindex - 1;
                } else {
                    foobarplaylist.MenuItems[menuindex].Checked = false;
                }
            }

            // Detached now and refilled on the next tick by the list branch of OnTick.
            playlistgrid.DataSource = null;
            workqueue.Enqueue(new fbuiQueueList(selected));
        }

        private void GoToCurrent()
        {
            // Detaching here is what makes OnTick rebind fbp to the playing track's playlist
            // before it selects the row; in the same playlist only the row moves.
            if (fbc.Manager.CurrentTrack.PlaylistIndex != fbp.lastplaylist)
            { playlistgrid.DataSource = null;
            }
            workqueue.Enqueue(new fbuiQueueItem(fbc.Manager.CurrentTrack.PlaylistIndex, fbc.Manager.CurrentTrack.TrackIndex));
        }
        
        private void FollowPlay()
        {
            followplay = true;
        }
        
        #region raisers
        
        /// <summary>
        /// These are raised through plain calls with no null check, so the host must subscribe
        /// before the matching menu item or button can be clicked.
        /// </summary>
        public event fbuiFormEvent OnAbout;
        public event fbuiFormEvent OnSettings;
        public event fbuiFormEvent OnSearch;
        
        #endregion

        #region event handling wrappers
        
        private void settingsclick(object sender, EventArgs e)
        {
            OnSettings(this);
        }
        
        private void aboutclick(object sender, EventArgs e)
        {
            OnAbout(this);
        }
        
        /// <summary>
        /// Matches the clicked item by reference, sends that order to the controller and updates
        /// the checkmarks at once through OnOrder.
        /// </summary>
        private void orderselect(object sender, EventArgs e)
        {
            if (sender == foobarorderdef)            { fbc.Order(fbcOrderEnum.def);               OnOrder(this, fbcOrderEnum.def);               }
            if (sender == foobarorderrepeatplaylist) { fbc.Order(fbcOrderEnum.repeatplaylist);    OnOrder(this, fbcOrderEnum.repeatplaylist);    }
            if (sender == foobarorderrepeattrack)    { fbc.Order(fbcOrderEnum.repeattrack);       OnOrder(this, fbcOrderEnum.repeattrack);       }
            if (sender == foobarordershuffletrack)   { fbc.Order(fbcOrderEnum.shuffletrack);      OnOrder(this, fbcOrderEnum.shuffletrack);      }
            if (sender == foobarordershufflealbum)   { fbc.Order(fbcOrderEnum.shufflealbum);      OnOrder(this, fbcOrderEnum.shufflealbum);      }
            if (sender == foobarordershuffledirectory) { fbc.Order(fbcOrderEnum.shuffledirectory); OnOrder(this, fbcOrderEnum.shuffledirectory); }
        }
        
        private void homeclick(object sender, EventArgs e)
        {
            GoToCurrent();
        }
        
        private void albumclick(object sender, EventArgs e)
        {
            // Reads the current setting and writes back its negation, then repaints the grid and
            // rebuilds the title so both use the new setting.
            fbc.ShowAlbums(!fbc.ShowAlbums());
            playlistgrid.Invalidate();
            title.Text = fbc.FormatTitle(fbc.Manager.CurrentTrack.PlaylistIndex, fbc.Manager.CurrentTrack.TrackIndex, false);
        }
        
        private void searchclick(object sender, EventArgs e)
        {
            OnSearch(this);
        }
        
        private void connectclick(object sender, EventArgs e)
        {
            // Jumps to the playing track only when Resync leaves the controller connected.
            fbc.Resync();
            if (fbc.isConnected())
              GoToCurrent();
        }
        
        private void disconnectclick(object sender, EventArgs e)
        {
            fbc.Exit();
        }

        private void stopclick(object sender, EventArgs e)
        {
            // Each transport button sets followplay before sending its command, so the OnPlay that
            // follows scrolls the grid to the track now playing.
            FollowPlay();
            fbc.Stop();
        }

        private void pauseclick(object sender, EventArgs e)
        {
            FollowPlay();
            fbc.Pause();
        }

        private void playclick(object sender, EventArgs e)
        {
            FollowPlay();
            fbc.Play();
        }

        private void prevclick(object sender, EventArgs e)
        {
            FollowPlay();
            fbc.Prev();
        }

        private void nextclick(object sender, EventArgs e)
        {
            FollowPlay();
            fbc.Next();
        }

        private void randclick(object sender, EventArgs e)
        {
            FollowPlay();
            fbc.Rand();
        }

        #endregion
        
        #region Search
        
        private Form        searchform;
        private TextBox     searchtext;
        private Button      searchbutton;
        private ListBox     searchbox;
        private PictureBox  searchdisplay;
        private fbcBaseEntry[]  searchresults;
        private int         searchdisplaymode;
        private ContextMenu searchmenu;
        private MenuItem    searchmenuplay;
        private MenuItem    searchmenuqueue;
        
        /// <summary>
        /// Attaches a search form's controls to this object and starts in the full display mode
        /// with an empty result array. The Play and Queue items are added to the menu that is
        /// passed in.
        /// </summary>
        public void Search(Form _searchform, TextBox _searchtext, Button _searchbutton, ListBox _searchbox, PictureBox _searchdisplay, ContextMenu _searchmenu)
        {
            searchform    = _searchform;
            searchtext    = _searchtext;
            searchbutton  = _searchbutton;
            searchbox     = _searchbox;
            searchdisplay = _searchdisplay;
            searchmenu    = _searchmenu;
            
            searchdisplaymode = search_full;
            searchresults = new fbcBaseEntry[0];

            searchmenuplay    = newMenuItem("Play", searchmenuplayclick);
            searchmenuqueue   = newMenuItem("Queue", searchmenuqueueclick);
            
            searchmenu.MenuItems.Add(searchmenuplay);
            searchmenu.MenuItems.Add(searchmenuqueue);

            searchtext.KeyPress       += searchtextkeypress;
            searchbutton.Click        += searchbuttonclick;
            searchdisplay.Click       += searchdisplayclick;
            searchform.Closing        += searchformclosing;
            searchmenu.Popup          += searchmenupopup;
        }
        
        private string FormatSearch(fbcBaseEntry entry)
        {
            // Format length
            StringBuilder output = new StringBuilder();
            // Splits whole seconds into minutes and seconds. 245 s gives 4 and 5, padded to
            // "04:05"; minutes are padded to at least two digits but never cut, so 3725 s gives
            // "62:05".
            int minutes = (int)(entry.LengthSec / 60);
            int seconds = (int)(entry.LengthSec % 60);
            string chunk;
            
            chunk = minutes.ToString();
            while (chunk.Length < 2)
                chunk = "0" + chunk;
            output.Append(chunk);
            output.Append(":");

            chunk = seconds.ToString();
            while (chunk.Length < 2)
                chunk = "0" + chunk;
            output.Append(chunk);

            output.Append(" ");
        
            // track infos
            int searchstart = output.Length;
            if (entry.Artist.Length > 0 && searchdisplaymode <= search_noalbum) {
                output.Append(entry.Artist);
                output.Append(" - ");
            }
            
            if (entry.Album.Length > 0 && searchdisplaymode == search_full) {
                output.Append("[");
                output.Append(entry.Album);
                if (entry.TrackNumber != null) {
                    output.Append(" #");
                    output.Append(entry.TrackNumber.ToString());
                }
                output.Append("] ");
            }
            
            // With no title, "<no title>" is written after an artist or album; if nothing was
            // written, the raw path is used instead.
            if (entry.Title.Length > 0) {
                output.Append(entry.Title);
            } else if (output.Length > searchstart) {
                output.Append("<no title>");
            } else {
                output.Append(entry.RawPath);
            }
            
            return output.ToString();
        }
        
        private void DisplaySearchResults()
        {
            // Rewrites existing lines in place and appends the rest, so a mode change redraws the
            // same number of lines. Lines past the result count are not removed here;
            // PerformSearch clears the box before each new search.
            searchbox.BeginUpdate();
            if ((searchresults != null) && (searchresults.Length > 0))
            { for (int i = 0; i < searchresults.Length; i++)
              { if (searchbox.Items.Count > i)
                    searchbox.Items[i] = FormatSearch(searchresults[i]);
                else
                    searchbox.Items.Add(FormatSearch(searchresults[i]));
              }
            }
            searchbox.EndUpdate();
        }
        
        private void PerformSearch()
        {
            searchbox.Items.Clear();
            // Searches only the controller's current playlist. With empty text or no connection
            // the box stays empty and searchresults keeps its previous array.
            if ((searchtext.Text.Length > 0) && fbc.isConnected()) {
                searchresults = fbc.Manager.Search(fbc.Manager.CurrentPlaylist, searchtext.Text);
                DisplaySearchResults();
            }
        }
        
        private void searchdisplayclick(object sender, EventArgs e)
        {
            // Steps 0, 1, 2 and wraps back to 0, then redraws the current results in the new
            // format.
            searchdisplaymode++;
            if (searchdisplaymode > search_max)
                searchdisplaymode = search_full;
        
            DisplaySearchResults();
        }
        
        private void searchtextkeypress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
            { e.Handled = true;
              PerformSearch();
            }
        }
        
        private void searchbuttonclick(object sender, EventArgs e)
        {
            PerformSearch();
        }
        
        private void searchmenuplayclick(object sender, EventArgs e)
        {
            if (searchbox.SelectedIndex >= 0) {
                // List lines and searchresults share the same order, so the selected line index is
                // also the result index. The entry is read before Close because searchformclosing
                // sets searchresults to null.
                fbcBaseEntry item = searchresults[searchbox.SelectedIndex];
                searchform.Close();
                FollowPlay();
                fbc.Play(item.PlaylistIndex, item.TrackIndex);
            }
        }
        
        private void searchmenuqueueclick(object sender, EventArgs e)
        {
            if (searchbox.SelectedIndex >= 0) {
               fbcBaseEntry item = searchresults[searchbox.SelectedIndex];
               // Leaves the search form open so several tracks can be queued, and reloads the grid
               // only if it shows the queue.
               fbc.Manager.Queue(item.PlaylistIndex, item.TrackIndex);
               QueueRefreshIfNeeded();
           }
        }
        
        private void searchmenupopup(object sender, EventArgs e)
        {
            // Both items are enabled only while a result line is selected.
            searchmenuplay.Enabled =
            searchmenuqueue.Enabled = (searchbox.SelectedIndex >= 0);
        }

        private void searchformclosing(object sender, EventArgs e)
        {
            // Drops every reference to the search form and its controls and resets the display
            // mode, so the next Search call starts from the full mode; GC.Collect then forces a
            // collection.
            searchform = null;
            searchtext = null;
            searchbutton = null;
            searchbox = null;
            searchdisplay = null;
            searchresults = null;
            searchdisplaymode = search_full;
            searchmenu = null;
            searchmenuplay = null;
            searchmenuqueue = null;
            GC.Collect();
        }
        
        #endregion
    }
}
