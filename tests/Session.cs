using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MiniBar2k.Common;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiniBar2k.Tests
{
    /// <summary>
    /// The program's main window, shown under Xvfb, pointed at a stand-in server on a free port.
    /// </summary>
    class Session : IDisposable
    {
        internal StandInServer server = new StandInServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "playlists.txt"), 0);
        internal MainForm form = new MainForm();

        internal Session()
        {
            form.fbc.Port = server.Port;
            form.Show();
            Pump(null);
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
            server.Stop();
        }

        /// <summary>
        /// Runs the message loop until the condition holds (5 s at most), or for 300 ms.
        /// </summary>
        internal static bool Pump(Func<bool> until)
        {
            DateTime end = DateTime.Now.AddMilliseconds(until == null ? 300 : 5000);
            do {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end && (until == null || !until()));
            return until == null || until();
        }

        internal MenuItem Item(params string[] path)
        {
            Menu menu = form.Menu;
            foreach (string text in path)
                foreach (MenuItem item in menu.MenuItems)
                    if (item.Text == text) { menu = item; break; }
            return (MenuItem)menu;
        }

        internal void Click(params string[] path)
        {
            Item(path).PerformClick();
            Pump(null);
        }

        // A user's click, double-click, key or menu popup on a control that has no PerformClick.
        internal static void Raise(object control, string handler, EventArgs e)
        {
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(control, new object[] { e });
            Pump(null);
        }

        internal void Connect()
        {
            Click("Minibar", "Connect");
            Xunit.Assert.True(Pump(() => form.status.BackColor == Color.Lime), "connected");
        }

        internal FoobarPlaylist Grid
        {
            get { return (FoobarPlaylist)form.playlistgrid.DataSource; }
        }

        /// <summary>
        /// Opens a modal dialog and runs inside on it from the dialog's own message loop; the
        /// dialog is closed afterwards if it is still open.
        /// </summary>
        internal static void Dialog(Action open, Action<Form> inside)
        {
            Exception failure = new Exception("no dialog opened");
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate {
                foreach (Form dialog in Application.OpenForms)
                    if (dialog.Modal && dialog.Visible) {
                        timer.Stop();
                        failure = null;
                        try { inside(dialog); } catch (Exception e) { failure = e; }
                        if (dialog.Visible) dialog.Close();
                        return;
                    }
            };
            timer.Start();
            open();
            timer.Dispose();
            if (failure != null)
                throw failure;
        }
    }
}
