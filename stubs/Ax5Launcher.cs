// Stand-in for Launcher/Ax5Launcher.exe: records its start and arguments in launcher-runs.log beside its folder.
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
