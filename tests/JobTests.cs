using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiniBar2k.Common;
using Xunit;

namespace MiniBar2k.Tests
{
    /// <summary>
    /// One test a job of DESIGN.md, each from the program's main window.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Checks the window as Session's constructor leaves it, with no Connect: red status, only
        /// Connect enabled in the Minibar menu, and the Foobar menu and every transport button
        /// disabled.
        /// </summary>
        [Fact]
        public void StartShowsDisconnectedWindow()
        {
            using (Session s = new Session()) {
                Assert.Equal(Color.Red, s.form.status.BackColor);
                Assert.True(s.Item("Minibar", "Connect").Enabled);
                // The three flags are OR-ed, so any one of them being enabled fails the assertion.
                Assert.False(s.Item("Minibar", "Resync").Enabled || s.Item("Minibar", "Disconnect").Enabled || s.Item("Foobar").Enabled);
                Assert.All(s.form.buttons, b => Assert.False(b.Enabled));
            }
        }

        [Fact]
        public void SettingsAreKeptAndUsedByConnect()
        {
            // Accepting the settings dialog is expected to persist the port in
            // Program.settingsfile, and the finally block deletes it so later tests and new forms
            // do not pick it up.
            try {
                using (Session s = new Session()) {
                    // Port 1 replaces the port Session set, so the later successful Connect proves
                    // that the port came from the dialog.
                    s.form.fbc.Port = 1;
                    // Item matches menu text exactly, so the label must be spelled as the menu
                    // item is.
                    Session.Dialog(() => s.Click("Minibar", "Setings..."), dialog => {
                        foreach (Control c in dialog.Controls)
                            if (c is NumericUpDown) ((NumericUpDown)c).Value = s.server.Port;
                        ((Button)dialog.AcceptButton).PerformClick();
                    });
                    // A fresh, unshown MainForm must read the saved port back, which proves the
                    // setting outlived the dialog.
                    using (MainForm restarted = new MainForm())
                        Assert.Equal(s.server.Port, restarted.fbc.Port);
                    s.Connect();
                }
            } finally {
                File.Delete(Program.settingsfile);
            }
        }

        [Fact]
        public void AboutNamesTheProgram()
        {
            using (Session s = new Session()) {
                string text = null;
                // The dialog's caption is captured inside the dialog's loop and checked only after
                // Dialog returns.
                Session.Dialog(() => s.Click("Minibar", "About..."), dialog => text = dialog.Text);
                Assert.Contains("Minibar", text);
            }
        }

        [Fact]
        public void ConnectAndResyncShowTheServersState()
        {
            using (Session s = new Session()) {
                // Playlist 1 and track 2 are set before Connect, so the first sync shows them.
                s.server.Playlist = 1;
                s.server.Track = 2;
                s.server.Order = 4;
                s.Connect();
                // Queue comes first in the menu, ahead of the server's playlists, so playlist
                // index 1 maps to the third item, Evening.
                Assert.Equal(new[] { "Queue", "Morning", "Evening", "Road trip" }, s.Item("Foobar", "Playlists").MenuItems.Cast<MenuItem>().Select(i => i.Text));
                Assert.True(s.Item("Foobar", "Playlists", "Evening").Checked);
                // Grid titles carry a 1-based number prefix, and the title bar shows the same text
                // without it.
                Assert.Equal("1. Quiet Engine - Blue Hour", s.Grid[0].Title);
                // Server track 2 becomes grid row 1, because server tracks count from 1 and grid
                // rows from 0.
                Assert.Equal(1, s.form.playlistgrid.CurrentRowIndex);
                Assert.Equal("Mira Sol - Slow Rain", s.form.title.Text);
                // Server order 4 checks the Shuffle (albums) item.
                Assert.True(s.Item("Foobar", "Order", "Shuffle (albums)").Checked);

                // Resync runs asynchronously, so the new title is awaited with Pump; track 1 gives
                // row 0's title.
                s.server.Track = 1;
                s.Click("Minibar", "Resync");
                Assert.True(Session.Pump(() => s.form.title.Text == "Quiet Engine - Blue Hour"));
            }
        }

        [Fact]
        public void ConnectWithoutServerStaysRed()
        {
            using (Session s = new Session()) {
                // With the server stopped, Connect must fail: the status stays red and Connect
                // stays clickable.
                s.server.Stop();
                s.Click("Minibar", "Connect");
                Assert.Equal(Color.Red, s.form.status.BackColor);
                Assert.True(s.Item("Minibar", "Connect").Enabled);
            }
        }

        [Fact]
        public void DisconnectAndServerLossReturnToDisconnectedLook()
        {
            using (Session s = new Session()) {
                s.Connect();
                s.Click("Minibar", "Disconnect");
                // Disconnect takes effect asynchronously, then clears the grid source, blanks the
                // title and disables the Foobar menu and the play button.
                Assert.True(Session.Pump(() => s.form.status.BackColor == Color.Red));
                Assert.Null(s.form.playlistgrid.DataSource);
                Assert.Equal("", s.form.title.Text);
                Assert.False(s.Item("Foobar").Enabled || s.form.buttons[2].Enabled);
                Assert.True(s.Item("Minibar", "Connect").Enabled);

                s.Connect();
                s.server.Stop();
                Assert.True(Session.Pump(() => s.form.status.BackColor == Color.Red));
                Assert.False(s.form.fbc.isConnected());
            }
        }

        [Fact]
        public void TransportButtonsDriveTheServer()
        {
            using (Session s = new Session()) {
                s.Connect();
                PictureBox[] b = s.form.buttons; // stop, pause, play, prev, next, rand
                // PictureBox has no PerformClick, so OnClick is invoked through reflection. From
                // the starting track, Next moves to row 1 and sets server state 111.
                Session.Raise(b[4], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.form.title.Text == "The Lanterns - Paper Boats"));
                Assert.Equal(1, s.form.playlistgrid.CurrentRowIndex);
                Assert.Equal(111, s.server.State);
                Session.Raise(b[1], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.server.State == 113));
                // Prev from Paper Boats goes back to track 1, Low Tide.
                Session.Raise(b[3], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.server.Track == 1 && s.form.title.Text == "The Lanterns - Low Tide"));
                Session.Raise(b[0], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.server.State == 112));
                Session.Raise(b[2], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.server.State == 111));
                // Random after stop is expected to leave the server in state 111, the same state
                // Play gave.
                Session.Raise(b[0], "OnClick", EventArgs.Empty);
                Session.Raise(b[5], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.server.State == 111));
            }
        }

        [Fact]
        public void OrderMenuSetsTheServersOrder()
        {
            using (Session s = new Session()) {
                s.Connect();
                // Repeat (track) sends order 2 and moves the check mark, so Default loses its
                // mark.
                s.Click("Foobar", "Order", "Repeat (track)");
                Assert.True(Session.Pump(() => s.server.Order == 2));
                Assert.True(s.Item("Foobar", "Order", "Repeat (track)").Checked);
                Assert.False(s.Item("Foobar", "Order", "Default").Checked);
            }
        }

        [Fact]
        public void PlaylistMenuSwitchesTheGrid()
        {
            using (Session s = new Session()) {
                s.Connect();
                // The grid switch is checked without a condition pump, so it must finish within
                // the click's 300 ms pump.
                s.Click("Foobar", "Playlists", "Road trip");
                Assert.Equal(new[] { "1. Gravel Kings - Ignition", "2. Gravel Kings - Mile Marker" }, s.Grid.Select(i => i.Title));
                Assert.True(s.Item("Foobar", "Playlists", "Road trip").Checked);
                Assert.False(s.Item("Foobar", "Playlists", "Morning").Checked);
            }
        }

        [Fact]
        public void QueueViewShowsTheServersQueue()
        {
            using (Session s = new Session()) {
                // Queue entries are pairs of a playlist index and a 1-based track: {2, 2} is Road
                // trip's second track, Mile Marker.
                s.server.Queue.Add(new[] { 2, 2 });
                s.Connect();
                s.Click("Foobar", "Playlists", "Queue");
                Assert.True(Session.Pump(() => s.Grid != null && s.Grid.Count == 1));
                Assert.Equal("2. Gravel Kings - Mile Marker", s.Grid[0].Title);
                // The queue view marks its grid with lastplaylist -1 instead of a playlist index.
                Assert.Equal(-1, s.Grid.lastplaylist);
            }
        }

        [Fact]
        public void DoubleClickAndMenuPlayTheSelectedRow()
        {
            using (Session s = new Session()) {
                s.Connect();
                // Double-clicking row 2 must play track 3, because rows count from 0 and tracks
                // from 1.
                s.form.playlistgrid.CurrentRowIndex = 2;
                Session.Raise(s.form.playlistgrid, "OnDoubleClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.server.Track == 3 && s.server.State == 111));
                s.form.playlistgrid.CurrentRowIndex = 1;
                // Context menu item 0 plays the current row: row 1 gives track 2.
                s.form.playlistgrid.ContextMenu.MenuItems[0].PerformClick();
                Assert.True(Session.Pump(() => s.server.Track == 2));
            }
        }

        [Fact]
        public void GridMenuQueuesAndDequeues()
        {
            using (Session s = new Session()) {
                s.Connect();
                ContextMenu menu = s.form.playlistgrid.ContextMenu;
                s.form.playlistgrid.CurrentRowIndex = 1;
                // Row 1 is both current and selected before the popup is raised, because OnPopup
                // decides which items to enable. In a playlist view, queue (item 1) is on and
                // dequeue (item 2) is off.
                s.form.playlistgrid.Select(1);
                Session.Raise(menu, "OnPopup", EventArgs.Empty);
                Assert.True(menu.MenuItems[1].Enabled);
                Assert.False(menu.MenuItems[2].Enabled);
                menu.MenuItems[1].PerformClick();
                // The queued pair stores track 2 for row 1.
                Assert.True(Session.Pump(() => s.server.Queue.Count == 1 && s.server.Queue[0][1] == 2));

                s.Click("Foobar", "Playlists", "Queue");
                Assert.True(Session.Pump(() => s.Grid != null && s.Grid.Count == 1));
                Rectangle row = s.form.playlistgrid.GetCellBounds(0, 0);
                // The mouse-down lands 4 pixels left of the first cell, inside row 0's height,
                // which selects that row in the queue view so that the popup enables dequeue.
                Session.Raise(s.form.playlistgrid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, row.X - 4, row.Y + 2, 0));
                Session.Raise(menu, "OnPopup", EventArgs.Empty);
                Assert.True(menu.MenuItems[2].Enabled);
                menu.MenuItems[2].PerformClick();
                // Dequeue must empty both the server's queue and the queue grid.
                Assert.True(Session.Pump(() => s.server.Queue.Count == 0 && s.Grid != null && s.Grid.Count == 0));
            }
        }

        [Fact]
        public void HomeReturnsToThePlayingTrack()
        {
            using (Session s = new Session()) {
                // Connecting with track 3 opens playlist 0. After switching to Evening, the Home
                // button (buttons[6]) must bring back playlist 0 and row 2.
                s.server.Track = 3;
                s.Connect();
                s.Click("Foobar", "Playlists", "Evening");
                Session.Raise(s.form.buttons[6], "OnClick", EventArgs.Empty);
                Assert.True(Session.Pump(() => s.Grid != null && s.Grid.lastplaylist == 0));
                Assert.Equal(2, s.form.playlistgrid.CurrentRowIndex);
            }
        }

        [Fact]
        public void AlbumButtonTogglesTheAlbum()
        {
            using (Session s = new Session()) {
                s.Connect();
                // The album button (buttons[7]) puts the bracketed album between artist and title
                // in both the title bar and the grid; a second click removes it.
                Session.Raise(s.form.buttons[7], "OnClick", EventArgs.Empty);
                Assert.Equal("The Lanterns - [Harbour Lights] Low Tide", s.form.title.Text);
                Assert.Equal("2. The Lanterns - [Harbour Lights] Paper Boats", s.Grid[1].Title);
                Session.Raise(s.form.buttons[7], "OnClick", EventArgs.Empty);
                Assert.Equal("The Lanterns - Low Tide", s.form.title.Text);
            }
        }

        [Fact]
        public void SearchListsPlaysAndQueuesMatches()
        {
            using (Session s = new Session()) {
                s.Connect();
                // The search dialog's controls are found by position: 0 text box, 1 search button,
                // 2 display toggle, 3 results list.
                Session.Dialog(() => Session.Raise(s.form.buttons[8], "OnClick", EventArgs.Empty), dialog => {
                    TextBox text = (TextBox)dialog.Controls[0];
                    PictureBox display = (PictureBox)dialog.Controls[2];
                    ListBox results = (ListBox)dialog.Controls[3];
                    text.Text = "sunward";
                    // Enter runs the search, and lowercase sunward matches Sunward. A result reads
                    // as mm:ss, then artist, [album] and title.
                    Session.Raise(text, "OnKeyPress", new KeyPressEventArgs('\r'));
                    Assert.Equal(new object[] { "04:11 Mira Sol - [Daybreak #7] Sunward" }, results.Items.Cast<object>());
                    // Each click on the display toggle drops a part: first the album, then the
                    // artist.
                    Session.Raise(display, "OnClick", EventArgs.Empty);
                    Assert.Equal("04:11 Mira Sol - Sunward", results.Items[0]);
                    Session.Raise(display, "OnClick", EventArgs.Empty);
                    Assert.Equal("04:11 Sunward", results.Items[0]);
                    // An empty query through the search button must clear the results; searching
                    // again restores the match for the menu steps.
                    text.Text = "";
                    ((Button)dialog.Controls[1]).PerformClick();
                    Assert.Empty(results.Items);
                    text.Text = "sunward";
                    ((Button)dialog.Controls[1]).PerformClick();

                    results.SelectedIndex = 0;
                    // Menu item 1 queues the selected result; item 0 plays it and must close the
                    // dialog.
                    results.ContextMenu.MenuItems[1].PerformClick();
                    Assert.True(Session.Pump(() => s.server.Queue.Count == 1));
                    results.ContextMenu.MenuItems[0].PerformClick();
                    Assert.False(dialog.Visible);
                });
                // The Sunward match is track 3, so playing it must move the main grid to row 2.
                Assert.True(Session.Pump(() => s.server.Track == 3 && s.form.playlistgrid.CurrentRowIndex == 2));
            }
        }
    }
}
