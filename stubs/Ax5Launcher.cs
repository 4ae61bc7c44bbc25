// Stand-in for the launcher the agent starts (Launcher/Ax5Launcher.exe /noupdate): it only records that it
// was started, and with which arguments, in launcher-runs.log beside its own folder, which the agent hashes.
// Build: mcs -out:FOLDER/Ax5Launcher.exe stubs/Ax5Launcher.cs
using System;
using System.IO;

public static class Ax5Launcher
{
    public static void Main(string[] args)
    {
        var own = Path.GetDirectoryName(Path.GetFullPath(typeof(Ax5Launcher).Assembly.Location));
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(own), "launcher-runs.log"), "started " + string.Join(" ", args) + Environment.NewLine);
    }
}
