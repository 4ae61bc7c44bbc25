using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Ax5Helpers;
using Ionic.Zip;
using Microsoft.Win32;
using SyviMex.Languages;
using Xunit;

/// <summary>
/// Each test gets its own temp folder and may start a stub API server; Dispose kills the server and
/// deletes the folder.
/// </summary>
public class AgentTests : IDisposable
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string Stubs = Path.GetFullPath(Path.Combine(Bin, "../../../../stubs"));
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    Process _server;

    /// <summary>
    /// Creates the folder on every access, so callers need not create it first.
    /// </summary>
    string AgentDir => Directory.CreateDirectory(Path.Combine(_dir, "agent")).FullName;
    string Served => Path.Combine(_dir, "served");
    string LogPath => Path.Combine(AgentDir, "Ax5Agent.log");

    public void Dispose()
    {
        _server?.Kill();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Port 0 lets the system pick a free port, which is released before it is returned.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static Process Run(string file, string args, int proxyPort = 0)
    {
        var info = new ProcessStartInfo(file, args) { UseShellExecute = false };
        // Routes the child's HTTP requests through the local stub listening on proxyPort.
        info.EnvironmentVariables["http_proxy"] = $"http://127.0.0.1:{proxyPort}";
        return Process.Start(info);
    }

    static void Until(Func<bool> condition)
    {
        // Polls up to 300 times at 100 ms, about 30 seconds, then asserts once more so a timeout
        // fails the test.
        for (var i = 0; i < 300 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    int Serve(bool withLauncher = true)
    {
        // Serve(false) compiles no launcher, which the api-failing case relies on.
        if (withLauncher)
            Run("mcs", $"-out:{Directory.CreateDirectory(Served).FullName}/Ax5Launcher.exe {Stubs}/Ax5Launcher.cs").WaitForExit();
        var port = FreePort();
        _server = Run("python3", $"{Stubs}/api_server.py {port} {Served}");
        // Returns only once the server accepts TCP connections.
        Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        return port;
    }

    Process StartAgent(int proxyPort, string args = "")
    {
        // Overwrites the agent and its two libraries each time, since the agent logs beside its
        // own assembly.
        foreach (var file in new[] { "Ax5Agent.exe", "Newtonsoft.Json.dll", "DotNetZip.dll" })
            File.Copy(Path.Combine(Bin, file), Path.Combine(AgentDir, file), true);
        // Removes the previous run's log so assertions see only this run.
        File.Delete(LogPath);
        return Run(Path.Combine(AgentDir, "Ax5Agent.exe"), args, proxyPort);
    }

    [Fact]
    public void InstallSwitchRecordsRegistryAndClosesInstaller()
    {
        // A sleep process named Ax5Installer runs for 60 seconds; the /i run must end it within
        // 30.
        File.Copy("/bin/sleep", Path.Combine(_dir, "Ax5Installer"));
        var installer = Run(Path.Combine(_dir, "Ax5Installer"), "60");
        var agent = StartAgent(FreePort(), "/i");
        Assert.True(installer.WaitForExit(30000));
        using (var key = Registry.CurrentUser.OpenSubKey(RegistryHelp.AgentKey))
        {
            Assert.Equal(AgentDir, key.GetValue("InstallPath"));
            // The agent's assembly version is 1.0.0.0.
            Assert.Equal("1.0.0.0", key.GetValue("AgentVersion"));
        }
        agent.Kill();
    }

    [Fact]
    public void UpdateFlowDownloadsOnlyWhatChangedAndStartsLauncher()
    {
        var port = Serve();
        var runs = Path.Combine(AgentDir, "launcher-runs.log");
        var starts = 0;
        // The first run downloads, the null run changes nothing and must skip DownloadLauncher,
        // and the third downloads again; every run starts the launcher once more.
        foreach (var change in new[] { "first start", null, "changed launcher" })
        {
            if (change != null)
                File.WriteAllText(Path.Combine(Served, "notes.txt"), change);
            var agent = StartAgent(port);
            Assert.True(agent.WaitForExit(60000));
            Assert.Equal(0, agent.ExitCode);
            Assert.Equal(change != null, File.ReadAllText(LogPath).Contains("DownloadLauncher()"));
            Assert.Equal(File.ReadAllText(Path.Combine(Served, "notes.txt")), File.ReadAllText(Path.Combine(AgentDir, "Launcher", "notes.txt")));
            starts++;
            Until(() => File.Exists(runs) && File.ReadAllLines(runs).Length == starts);
        }
        // The launcher must always be started with /noupdate.
        Assert.All(File.ReadAllLines(runs), line => Assert.Equal("started /noupdate", line));
    }

    [Theory]
    [InlineData("no connection", @"\[ERROR\] Sin conexión a internet")]
    [InlineData("api failing", @"RetrieveMetadata\(\)\r?\n.*MakeRequest\(\)\r?\n.*\[ERROR\] Error grave")]
    [InlineData("payload failing", @"DownloadLauncher\(\)\r?\n.*\[ERROR\] Error grave")]
    [InlineData("payload not matching its hash", @"\\ComputeFolderHash\r?\n.*\[ERROR\] Error grave")]
    public void ErrorsLeaveTheAgentOpenWithTheirMessageLogged(string fault, string logged)
    {
        // "no connection" proxies to a port nobody listens on; "api failing" serves no launcher.
        var port = fault == "no connection" ? FreePort() : Serve(fault != "api failing");
        if (fault == "payload failing")
            File.WriteAllText(Path.Combine(AgentDir, "Download"), "a file where the download folder goes");
        if (fault.StartsWith("payload not"))
            Run("ln", $"-s /proc/uptime {Served}").WaitForExit();
        var agent = StartAgent(port);
        Until(() => File.Exists(LogPath) && Regex.IsMatch(File.ReadAllText(LogPath), logged));
        // The agent must still be running two seconds after logging the error.
        Thread.Sleep(2000);
        Assert.False(agent.HasExited);
        agent.Kill();
    }

    [Fact]
    public void FolderHashChangesWithAnyChangedAddedOrRemovedFile()
    {
        var file = Path.Combine(_dir, "a.txt");
        var hashes = new List<string>();
        foreach (Action change in new Action[] { () => File.WriteAllText(file, "1"), () => File.WriteAllText(file, "2"),
            () => File.WriteAllText(Directory.CreateDirectory(_dir + "/sub").FullName + "/b.txt", "3"), () => File.Delete(file) })
        {
            change();
            hashes.Add(Utilities.ComputeFolderHash(_dir).Result);
        }
        // Writing "1", overwriting with "2", adding sub/b.txt and deleting a.txt must each give a
        // new hash.
        Assert.Equal(4, hashes.Distinct().Count());
    }

    [Fact]
    public void DownloaderReportsProgressThenSavesTheFile()
    {
        var url = $"http://127.0.0.1:{Serve()}/payloads/launcher.zip";
        var big = new byte[250000];
        new Random(7).NextBytes(big);
        File.WriteAllBytes(Path.Combine(Served, "big.bin"), big);
        var events = new List<string>();
        var downloader = new Downloader(_dir) { ProgressTrigger = 100000, BufferLength = 5120 };
        downloader.OnStart += (s, u) => events.Add(u);
        // The nth report sees events.Count equal to n, so it must come at 100000·n bytes or more
        // and never past the total.
        downloader.OnProgress += (s, position, total, status) => events.Add(position >= 100000 * events.Count && position <= total ? "progress" : "bad");
        downloader.OnDone += (s, path) => events.Add(path);
        downloader.Download(url, AgentDir).Wait();

        var saved = Path.Combine(AgentDir, "launcher.zip");
        // 250000 random bytes barely compress, so the zip stays between 200000 and 300000 bytes
        // and exactly two reports fire.
        Assert.Equal(new[] { url, "progress", "progress", saved }, events);
        using (var zip = ZipFile.Read(saved))
            Assert.Equal(new[] { "Ax5Launcher.exe", "big.bin" }, zip.EntryFileNames.OrderBy(n => n));
    }

    [Fact]
    public void StringsAreEnglishForAnEnglishCultureElseSpanish()
    {
        Assert.Equal("No internet connection.", new Strings("en-US").Lang["error.sinInternet"]);
        Assert.Equal("Sin conexión a internet.", new Strings("").Lang["error.sinInternet"]);
        // Both languages must expose the same keys.
        Assert.Equal(new Strings("es-MX").Lang.Keys, new Strings("en-GB").Lang.Keys);
    }
}
