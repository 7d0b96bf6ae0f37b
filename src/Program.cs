/*
 * Unpacks three embedded resources into the executable's folder, then runs the extracted
 * PowerShell script and passes back its exit code. The script's extra arguments come from the
 * launcher's own arguments, or from an interactive menu when none are given. Extraction must
 * succeed before anything else runs; if it fails, the launcher pauses and returns 1. Both paths
 * end in Pause, so the console window stays open for the user to read the output.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text;

class Program
{
    static int Main(string[] args)
    {
        Console.Title = "evnemex WRLD";
        Console.OutputEncoding = Encoding.UTF8;
        // Cancelling Ctrl+C keeps this process alive, so it can still collect the script's exit
        // code and pause.
        Console.CancelKeyPress += delegate (object s, ConsoleCancelEventArgs e) { e.Cancel = true; };

        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string script = Path.Combine(dir, "ZipShare.ps1");

        try {
            Extract("ZipShare.ps1", dir);
            Extract("index.html", dir);
            Extract("README.md", dir);
        } catch (Exception ex) {
            Console.WriteLine("ZipShare could not write its files to:");
            Console.WriteLine("  " + dir);
            Console.WriteLine(ex.Message);
            Console.WriteLine("Move ZipShare.exe to a folder you can write to (e.g. your Desktop or Documents).");
            Pause(); return 1;
        }

        string extra;
        if (args.Length > 0) {
            StringBuilder sb = new StringBuilder();
            // Each argument is wrapped in quotes with its own quotes stripped. For example, the
            // arguments my file and a"b become " \"my file\" \"ab\"".
            foreach (string a in args) sb.Append(" \"").Append(a.Replace("\"", "")).Append('"');
            extra = sb.ToString();
        } else extra = AskMode();

        // A full path under the system directory means the launcher does not depend on PATH to
        // find PowerShell.
        string powershell = Path.Combine(Environment.SystemDirectory, @"WindowsPowerShell\v1.0\powershell.exe");
        ProcessStartInfo psi = new ProcessStartInfo(powershell,
            "-NoProfile -ExecutionPolicy Bypass -File \"" + script + "\"" + extra);
        psi.UseShellExecute = false;
        psi.WorkingDirectory = dir;

        int code;
        try {
            using (Process p = Process.Start(psi)) { p.WaitForExit(); code = p.ExitCode; }
        } catch (Exception ex) {
            Console.WriteLine("Could not start PowerShell: " + ex.Message); code = 1;
        }
        Pause();
        return code;
    }

    static string AskMode()
    {
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine();
        Console.WriteLine("  evnemex WRLD - file sharing");
        Console.ResetColor();
        Console.WriteLine();
        Console.WriteLine("  1) Share on the internet   (any PC, anywhere)");
        Console.WriteLine("  2) Share on my network     (PCs on the same Wi-Fi)");
        Console.WriteLine("  3) This PC only");
        Console.WriteLine();
        string choice;
        do {
            Console.Write("  Choose 1, 2 or 3 (Enter = 1): ");
            StringBuilder clean = new StringBuilder();
            string line = Console.ReadLine() ?? "";
            // Only digits are kept, so " 2 " or "2)" both count as 2. An empty line or closed
            // input leaves "", which selects the internet option.
            foreach (char ch in line) if (ch >= '0' && ch <= '9') clean.Append(ch);
            choice = clean.ToString();
            if (choice == "" || choice == "1") return " -Internet";
            if (choice == "2") return " -Public";
        } while (choice != "3");
        return "";
    }

    static void Extract(string name, string dir)
    {
        byte[] data;
        using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)) {
            if (s == null) throw new Exception("Missing embedded file " + name);
            data = new byte[s.Length];
            int read = 0;
            while (read < data.Length) read += s.Read(data, read, data.Length - read);
        }
        string path = Path.Combine(dir, name);
        // An existing file is only rewritten when its length or bytes differ from the embedded
        // copy.
        if (File.Exists(path)) {
            byte[] old = File.ReadAllBytes(path);
            if (old.Length == data.Length) {
                bool same = true;
                for (int i = 0; i < data.Length; i++) if (old[i] != data[i]) { same = false; break; }
                if (same) return;   // already up to date
            }
        }
        File.WriteAllBytes(path, data);
    }

    static void Pause()
    {
        Console.WriteLine();
        Console.Write("Press any key to close...");
        // ReadKey throws when input is redirected; ignoring that lets the exit code still be
        // returned.
        try { Console.ReadKey(true); } catch { }
    }
}
