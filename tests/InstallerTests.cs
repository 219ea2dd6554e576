/*
 * Tests drive the installer in three ways: through the assembly entry point with /silent and /dir=
 * arguments, through Installer.Run directly with a progress callback, and through a shown
 * SetupForm whose main button is clicked and whose private controls are read by reflection. Each
 * case installs into a fresh temp folder. The failure cases aim at a folder below a temp file,
 * which cannot be created. The silent install writes the Uninstall key under the current user, and
 * the test reads it back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Alle Faelle in einer Klasse: sie laufen nacheinander und teilen sich den Uninstall-Eintrag.
public class InstallerTests {
    private static string NewDir() {
        // The "N" format gives 32 hex digits with no dashes, so each call names a new parent
        // folder; the install target is its ObvoTro subfolder.
        return Path.Combine(Path.GetTempPath(), "obvotro-test-" + Guid.NewGuid().ToString("N"), "ObvoTro");
    }

    private static int RunMain(params string[] args) {
        // This calls the installer assembly's Main with the args array as its single parameter;
        // the cast needs Main to return an int exit code.
        return (int)typeof(Installer).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    private static T Field<T>(SetupForm form, string name) {
        // GetField returns null for a renamed field, so the test would then fail with a
        // NullReferenceException.
        return (T)typeof(SetupForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    [Fact]
    public void SilentInstallUnpacksAndRegisters() {
        string dir = NewDir();
        Assert.Equal(0, RunMain("/silent", "/dir=" + dir));
        Assert.True(File.Exists(Path.Combine(dir, "ObvoTro.exe")));
        Assert.True(File.Exists(Path.Combine(dir, "config", "script-opts", "obvotro.conf")));
        using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\ObvoTro")) {
            Assert.Equal(dir, k.GetValue("InstallLocation"));
            Assert.Equal("1.1.0", k.GetValue("DisplayVersion"));
        }

        // GetTempFileName creates an empty file, so no folder can be made inside it, and exit code
        // 1 is expected.
        Assert.Equal(1, RunMain("/silent", "/dir=" + Path.Combine(Path.GetTempFileName(), "ObvoTro")));
    }

    [Fact]
    public void ReinstallKeepsEditedConfAndRemovesOldScripts() {
        string dir = NewDir();
        string conf = Path.Combine(dir, "config", "script-opts", "obvotro.conf");
        string exe = Path.Combine(dir, "ObvoTro.exe");
        Installer.Run(dir, false, false, null);
        File.WriteAllText(conf, "bearbeitet");
        File.WriteAllText(exe, "alt");
        File.WriteAllText(Path.Combine(dir, "Autostart-einrichten.cmd"), "");
        File.WriteAllText(Path.Combine(dir, "Autostart-entfernen.cmd"), "");

        // The callback replaces these starting values, so the asserts below can only pass if it
        // was called.
        int lastPct = -1;
        string lastText = null;
        // Mit abschliessendem Trenner: der Ordner muss trotzdem als Ziel gelten
        Installer.Run(dir + Path.DirectorySeparatorChar, false, false, delegate(int pct, string text) { lastPct = pct; lastText = text; });

        Assert.Equal("bearbeitet", File.ReadAllText(conf));
        Assert.NotEqual("alt", File.ReadAllText(exe));
        Assert.False(File.Exists(Path.Combine(dir, "Autostart-einrichten.cmd")));
        Assert.False(File.Exists(Path.Combine(dir, "Autostart-entfernen.cmd")));
        Assert.Equal(100, lastPct);
        Assert.Equal("Fertig.", lastText);
    }

    private static SetupForm InstallInWindow(string dir) {
        SetupForm form = new SetupForm(dir);
        form.Show();
        Button mainBtn = (Button)form.AcceptButton;
        mainBtn.PerformClick();
        // Finished und Failed geben den Hauptknopf wieder frei
        DateTime until = DateTime.Now.AddSeconds(60);
        // Pumping the message loop lets the form process its own updates; after 60 seconds the
        // loop gives up and the asserts report the state.
        while (!mainBtn.Enabled && DateTime.Now < until) {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return form;
    }

    [Fact]
    public void WindowInstallsOrReportsFailure() {
        using (SetupForm form = InstallInWindow(NewDir())) {
            Assert.StartsWith("Fertig!", Field<Label>(form, "status").Text);
            Assert.Equal("Fertig && starten", ((Button)form.AcceptButton).Text);

            // "Videoordner öffnen" startet explorer.exe aus dem PATH mit dem Desktop-Ordner obvotrovideo
            string bin = Path.GetDirectoryName(NewDir()), seen = Path.Combine(bin, "gesehen");
            Directory.CreateDirectory(bin);
            // The fake explorer is a shell script that writes its first argument to the file seen,
            // so this part needs a Unix-like system.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$1\" > '" + seen + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Field<Button>(form, "secondBtn").PerformClick();
            string got = "";
            // This polls for about five seconds in 10 ms steps, because nothing here waits for the
            // started process to finish.
            for (int i = 0; i < 500 && got == ""; i++) {
                Thread.Sleep(10);
                if (File.Exists(seen)) got = File.ReadAllText(seen).Trim();
            }
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "obvotrovideo"), got);
        }

        // After this failure, the asserts check that the folder box and the second button are
        // enabled again.
        using (SetupForm form = InstallInWindow(Path.Combine(Path.GetTempFileName(), "ObvoTro"))) {
            Assert.StartsWith("Installation fehlgeschlagen:", Field<Label>(form, "status").Text);
            Assert.True(Field<TextBox>(form, "dirBox").Enabled);
            Assert.True(Field<Button>(form, "secondBtn").Enabled);
        }
    }
}
