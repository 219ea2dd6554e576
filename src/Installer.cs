/*
 * Installs the files packed into this executable into a chosen folder and registers them for the
 * current user. Run first ends running player processes that may hold files open. It then extracts
 * every zip entry below the target folder, retrying when a file is briefly locked, and removes two
 * older scripts. Next it creates a Start menu shortcut, plus startup and desktop shortcuts if
 * asked, through the WScript.Shell COM object, and writes an uninstall entry. Progress goes to an
 * optional callback as a percentage from 0 to 100 with a German status text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using Microsoft.Win32;

internal static class Installer {
    public const string Version = "1.1.0";
    public const string DefaultDir = @"C:\ObvoTro";

    /// <summary>
    /// Opened under HKEY_CURRENT_USER in Run, so the uninstall entry belongs to the current user
    /// only.
    /// </summary>
    private const string UninstallKey =
        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ObvoTro";

    // Manuelle Einstellungstexte darueber nicht ueberschreiben.
    private static readonly string[] KeepIfExists = new[] { "config/script-opts/obvotro.conf" };

    public static void Run(string dir, bool autostart, bool desktopLink, Action<int, string> progress) {
        // The trailing separator is trimmed so that dir + separator in the prefix check below has
        // exactly one separator; "C:\ObvoTro\" becomes "C:\ObvoTro".
        dir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar);

        Report(progress, 0, "ObvoTro wird beendet …");
        // Runs before extraction so files held open by the player can be overwritten.
        StopPlayer(dir);

        Directory.CreateDirectory(dir);
        Report(progress, 2, "Dateien werden kopiert …");

        long totalBytes = 0, doneBytes = 0;
        // If no resource named "payload.zip" is embedded, the stream is null and the ZipArchive
        // constructor throws, which fails the whole run.
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
        using (ZipArchive zip = new ZipArchive(s, ZipArchiveMode.Read)) {
            // A first pass sums the uncompressed sizes so progress can follow bytes. The same
            // total later becomes EstimatedSize.
            foreach (ZipArchiveEntry e in zip.Entries) totalBytes += e.Length;

            foreach (ZipArchiveEntry e in zip.Entries) {
                // Backslashes are normalised to '/' so the directory test and the KeepIfExists
                // lookup work whichever separator the archive uses.
                string rel = e.FullName.Replace('\\', '/');
                string target = Path.GetFullPath(Path.Combine(dir, rel.Replace('/', Path.DirectorySeparatorChar)));
                // Schutz gegen Pfadtricks: nichts darf außerhalb des Ordners entstehen
                if (!target.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) continue;

                // Directory entries create folders only and do not advance progress.
                if (rel.EndsWith("/")) {
                    Directory.CreateDirectory(target);
                } else {
                    // A listed file is skipped only when it already exists, so a first install
                    // still writes it. The lookup is an exact, case-sensitive string match.
                    bool keep = Array.IndexOf(KeepIfExists, rel) >= 0 && File.Exists(target);
                    if (!keep) {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        ExtractWithRetry(e, target);
                    }
                    // Skipped files still count as done, so progress reaches 90 either way.
                    doneBytes += e.Length;
                    // File progress maps onto 2–90: with 1000 bytes in total and 500 done, 2 +
                    // 88*500/1000 = 46. Math.Max avoids division by zero for an empty archive.
                    Report(progress, 2 + (int)(88L * doneBytes / Math.Max(1L, totalBytes)), "Dateien werden kopiert …");
                }
            }
        }

        // Skripte frueherer Versionen nicht zurueck lassen
        foreach (string file in new[] { "Autostart-einrichten.cmd", "Autostart-entfernen.cmd" }) {
            // Errors are ignored; a file that is missing is simply left alone.
            try { File.Delete(Path.Combine(dir, file)); } catch { }
        }

        Report(progress, 92, "Verknüpfungen werden angelegt …");
        string exe = Path.Combine(dir, "ObvoTro.exe");
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        // Creates the desktop video folder that the setup window's status texts point to.
        Directory.CreateDirectory(Path.Combine(desktop, "obvotrovideo"));
        string startupLink = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Startup), "ObvoTro.lnk");
        string desktopLinkPath = Path.Combine(desktop, "ObvoTro.lnk");

        // The Start menu shortcut is always created, whatever the options say.
        CreateShortcut(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Programs), "ObvoTro.lnk"),
            exe, dir);
        // An unchecked option deletes a shortcut left by an earlier install, so the result matches
        // the current choice.
        if (autostart) CreateShortcut(startupLink, exe, dir); else DeleteFile(startupLink);
        if (desktopLink) CreateShortcut(desktopLinkPath, exe, dir); else DeleteFile(desktopLinkPath);

        Report(progress, 97, "Windows-Eintrag wird angelegt …");
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(UninstallKey)) {
            k.SetValue("DisplayName", "ObvoTro");
            k.SetValue("DisplayVersion", Version);
            k.SetValue("Publisher", "Example Media");
            k.SetValue("URLInfoAbout", "https://www.vendor.example");
            k.SetValue("HelpLink", "https://www.vendor.example");
            k.SetValue("DisplayIcon", exe + ",0");
            k.SetValue("InstallLocation", dir);
            // The exe path is quoted so an install folder containing spaces stays one argument.
            k.SetValue("UninstallString", "\"" + exe + "\" /deinstallieren");
            k.SetValue("QuietUninstallString", "\"" + exe + "\" /deinstallieren /silent");
            k.SetValue("NoModify", 1, RegistryValueKind.DWord);
            k.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            // Size in kilobytes from the uncompressed total; 52,428,800 bytes gives 51200.
            k.SetValue("EstimatedSize", (int)(totalBytes / 1024), RegistryValueKind.DWord);
            k.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
        }
        Report(progress, 100, "Fertig.");
    }

    /// <summary>
    /// UseShellExecute starts the exe without waiting for it. The working directory is the install
    /// folder, so relative paths resolve there.
    /// </summary>
    public static void StartPlayer(string dir) {
        ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(dir, "ObvoTro.exe"));
        psi.WorkingDirectory = dir;
        psi.UseShellExecute = true;
        Process.Start(psi);
    }

    // Der Player haelt die Dateien offen - vor dem Kopieren beenden
    private static void StopPlayer(string dir) {
        // Skips the current process in case it runs under the same process name.
        int self = Process.GetCurrentProcess().Id;
        foreach (Process p in Process.GetProcessesByName("ObvoTro")) {
            if (p.Id == self) continue;
            // Failures such as an already exited process are ignored. Each wait lasts at most 5
            // seconds.
            try { p.Kill(); p.WaitForExit(5000); } catch { }
        }
        foreach (Process p in Process.GetProcessesByName("mpv")) {
            try {
                // Only mpv processes whose executable path starts with the install folder are
                // ended. MainModule can throw for processes it cannot inspect, and the catch skips
                // those.
                if (p.MainModule.FileName.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) {
                    p.Kill(); p.WaitForExit(5000);
                }
            } catch { }
        }
    }

    // Virenscanner oder Indexer halten die frisch kopierte Datei mitunter kurz fest
    private static void ExtractWithRetry(ZipArchiveEntry e, string target) {
        // Makes up to 11 attempts with 500 ms between them, about 5 seconds of waiting. The
        // eleventh IOException is rethrown. Other exception types are not retried.
        for (int attempt = 0; ; attempt++) {
            try { e.ExtractToFile(target, true); return; }
            catch (IOException) {
                if (attempt >= 10) throw;
                System.Threading.Thread.Sleep(500);
            }
        }
    }

    // Verknüpfung ohne PowerShell-Textinterpolation (Pfade brechen die sonst am ')'-Zeichen).
    private static void CreateShortcut(string lnkPath, string target, string workDir) {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT) return; // Verknüpfungen (.lnk) gibt es nur unter Windows
        // Late binding through the ProgID and InvokeMember needs no interop assembly. The
        // shortcut's properties are set first, and Save then writes the .lnk file.
        Type t = Type.GetTypeFromProgID("WScript.Shell");
        object shell = Activator.CreateInstance(t);
        try {
            object lnk = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnkPath });
            Type lt = lnk.GetType();
            lt.InvokeMember("TargetPath", BindingFlags.SetProperty, null, lnk, new object[] { target });
            lt.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, lnk, new object[] { workDir });
            lt.InvokeMember("IconLocation", BindingFlags.SetProperty, null, lnk, new object[] { target + ",0" });
            lt.InvokeMember("Description", BindingFlags.SetProperty, null, lnk, new object[] { "ObvoTro - www.vendor.example" });
            lt.InvokeMember("Save", BindingFlags.InvokeMethod, null, lnk, null);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(lnk);
        } finally {
            // The shell object is released even if creating the shortcut throws. The shortcut
            // object is released only on success.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
        }
    }

    private static void DeleteFile(string path) {
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }

    /// <summary>
    /// Silent mode passes a null callback, so every report is skipped.
    /// </summary>
    private static void Report(Action<int, string> progress, int pct, string text) {
        if (progress != null) progress(pct, text);
    }
}
