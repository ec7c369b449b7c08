/*
 * Starts the main window and keeps the controller's host and port in a two-line text file beside
 * the executable.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MiniBar2k.Common
{
    static class Program
    {
        // Host and port, a line each, beside the program.
        internal static readonly string settingsfile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Minibar.settings.txt");

        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }

        internal static void LoadSettings(FoobarController fbc)
        {
            if (!File.Exists(settingsfile))
                return;
            // The host is on line one and the port on line two, in the order SaveSettings writes
            // them.
            string[] settings = File.ReadAllLines(settingsfile);
            fbc.Host = settings[0];
            fbc.Port = int.Parse(settings[1]);
        }

        internal static void SaveSettings(FoobarController fbc)
        {
            File.WriteAllLines(settingsfile, new string[] { fbc.Host, fbc.Port.ToString() });
        }
    }
}
