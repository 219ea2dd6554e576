/*
 * Parses /silent and /dir= from the command line, then either installs without a window or shows
 * the setup form.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class Program {
    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();

    [STAThread]
    private static int Main(string[] args) {
        string dir = Installer.DefaultDir;
        bool silent = false;
        // Unknown arguments are ignored. A later /dir= replaces an earlier one, with surrounding
        // quotes removed.
        foreach (string arg in args) {
            if (arg.Equals("/silent", StringComparison.OrdinalIgnoreCase)) {
                silent = true;
            } else if (arg.StartsWith("/dir=", StringComparison.OrdinalIgnoreCase)) {
                dir = arg.Substring(5).Trim('"');
            }
        }

        if (silent) {
            try {
                // Silent mode always enables autostart and the desktop shortcut, then starts the
                // player. It returns exit code 1 on any exception.
                Installer.Run(dir, true, true, null);
                Installer.StartPlayer(dir);
                return 0;
            } catch {
                return 1;
            }
        }

        // Without this Windows would stretch the window as a bitmap; SetupForm scales itself. A
        // failing call is ignored.
        try { SetProcessDPIAware(); } catch { }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        Application.Run(new SetupForm(dir));
        return 0;
    }
}
