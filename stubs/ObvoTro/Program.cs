// Platzhalter fuer den ObvoTro-Videoplayer (ein anderes Programm): zeigt nur seinen Ordner
// und die Videos im Desktop-Ordner „obvotrovideo“ an und endet dann.
using System;
using System.IO;

internal static class Program {
    private static void Main() {
        Console.WriteLine("ObvoTro-Platzhalter in " + AppDomain.CurrentDomain.BaseDirectory);
        string video = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "obvotrovideo");
        if (!Directory.Exists(video)) return;
        foreach (string file in Directory.GetFiles(video)) Console.WriteLine("Video: " + file);
    }
}
