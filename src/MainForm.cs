/*
 * Builds the main window in code: a top bar of nine bordered picture boxes plus a status panel, a
 * title label and a docked DataGrid, all handed to a FoobarUI that drives them. The controller's
 * settings are loaded before any control exists. FoobarUI raises events when it wants a dialog,
 * and this form builds each dialog on demand. Settings are saved as soon as the dialog is
 * confirmed. The search controls are passed to FoobarUI.Search before the dialog is shown modally.
 * Closing the window ends the server session.
 */
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MiniBar2k.Common
{
    /// <summary>
    /// The main window: the controls FoobarUI takes, and the settings, about and search dialogs
    /// it asks for. The button images are missing art: bordered blank PictureBoxes stand in.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Created with the form, so that LoadSettings in the constructor can set its Host and
        /// Port.
        /// </summary>
        internal FoobarController fbc = new FoobarController();
        internal FoobarUI         fbui;
        internal DataGrid         playlistgrid = new DataGrid();
        internal Label            title = new Label();
        internal Panel            status = new Panel();
        // stop, pause, play, prev, next, rand, home, album, search
        internal PictureBox[]     buttons = new PictureBox[9];

        public MainForm()
        {
            Text = "Minibar";
            ClientSize = new Size(240, 294);
            // A missing settings file leaves the controller's localhost:3333 defaults in place.
            Program.LoadSettings(fbc);

            Panel bar = new Panel();
            bar.Dock = DockStyle.Top;
            bar.Height = 26;
            for (int i = 0; i < buttons.Length; i++) {
                // The buttons are 22 px wide and start every 24 px from x=2, so the last one (i=8)
                // spans 194 to 216, just left of the status panel at 220.
                buttons[i] = Place(bar, new PictureBox(), 2 + i * 24, 2, 22);
                buttons[i].BorderStyle = BorderStyle.FixedSingle;
            }
            Place(bar, status, 220, 2, 18).BorderStyle = BorderStyle.FixedSingle;
            title.Dock = DockStyle.Top;
            playlistgrid.Dock = DockStyle.Fill;
            // Mono's DataGrid keeps the rows selected in one list when another is bound, and its
            // next click reaches for rows that may be gone: they are forgotten on each rebind.
            FieldInfo selectedrows = typeof(DataGrid).GetField("selected_rows", BindingFlags.NonPublic | BindingFlags.Instance);
            // GetField gives null on a DataGrid without that private field, and then no handler is
            // added.
            if (selectedrows != null)
                playlistgrid.DataSourceChanged += delegate { ((Hashtable)selectedrows.GetValue(playlistgrid)).Clear(); };
            // Docked controls are laid out in reverse of their order in Controls. The title, added
            // last, therefore takes the very top, the bar sits below it, and the grid fills what
            // remains.
            Controls.AddRange(new Control[] { playlistgrid, bar, title });

            Menu = new MainMenu();
            // The buttons are passed by index in the order listed beside the array.
            fbui = new FoobarUI(fbc, playlistgrid, Menu, new ContextMenu(), title, buttons[0], buttons[1], buttons[2], buttons[3], buttons[4], buttons[5], buttons[6], buttons[7], buttons[8], status);
            fbui.OnSettings += new fbuiFormEvent(OnSettings);
            fbui.OnAbout    += new fbuiFormEvent(OnAbout);
            fbui.OnSearch   += new fbuiFormEvent(OnSearch);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Exit does nothing when there is no connection. Otherwise it sends "exit" and closes
            // the socket.
            fbc.Exit();
            base.OnClosed(e);
        }

        /// <summary>
        /// Every control gets a height of 22 whatever its kind. The control comes back with its own
        /// type, so calls can set properties on the result directly.
        /// </summary>
        private static T Place<T>(Control parent, T control, int x, int y, int width) where T : Control
        {
            control.SetBounds(x, y, width, 22);
            parent.Controls.Add(control);
            return control;
        }

        private static Form Dialog(string text, int height)
        {
            Form dialog = new Form();
            dialog.Text = text;
            dialog.ClientSize = new Size(240, height);
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.MinimizeBox = dialog.MaximizeBox = false;
            return dialog;
        }

        private void OnSettings(object sender)
        {
            Form dialog = Dialog("Settings", 84);
            Place(dialog, new Label(), 4, 4, 40).Text = "Host:";
            TextBox host = Place(dialog, new TextBox(), 48, 4, 188);
            host.Text = fbc.Host;
            Place(dialog, new Label(), 4, 30, 40).Text = "Port:";
            NumericUpDown port = Place(dialog, new NumericUpDown(), 48, 30, 80);
            // Maximum is raised before Value is set, because NumericUpDown's default Maximum of
            // 100 would reject a port such as 3333.
            port.Maximum = 65535;
            port.Value = fbc.Port;
            Button ok = Place(dialog, new Button(), 96, 58, 68);
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            Button cancel = Place(dialog, new Button(), 168, 58, 68);
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            // The host is stored as typed. An open connection keeps its old host, since Connect
            // reads Host and Port only when Resync finds no connection.
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                fbc.Host = host.Text;
                fbc.Port = (int)port.Value;
                Program.SaveSettings(fbc);
            }
            // A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
            // released here.
            dialog.Dispose();
        }

        private void OnAbout(object sender)
        {
            // ToString(3) gives major.minor.build, for example "1.2.0".
            MessageBox.Show(this, "Minibar " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3) + "\nA remote control for foobar2000.", "About Minibar");
        }

        private void OnSearch(object sender)
        {
            Form dialog = Dialog("Search", 260);
            TextBox text = Place(dialog, new TextBox(), 2, 2, 148);
            Button search = Place(dialog, new Button(), 152, 2, 60);
            search.Text = "Search";
            PictureBox display = Place(dialog, new PictureBox(), 216, 2, 22);
            display.BorderStyle = BorderStyle.FixedSingle;
            ListBox results = Place(dialog, new ListBox(), 2, 28, 236);
            // Place gave the list a height of 22. At 230 it spans y=28 to 258 inside the 260-pixel
            // dialog.
            results.Height = 230;
            results.ContextMenu = new ContextMenu();
            // FoobarUI wires up the search, display and results controls before the modal loop
            // starts.
            fbui.Search(dialog, text, search, results, display, results.ContextMenu);
            dialog.ShowDialog(this);
            dialog.Dispose();
        }
    }
}
