using Headless;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;
using Transmission.API;
using Transmission.API.Models;
using Transmission.Manager;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Transmission.Manager.Tests;

/// <summary>
/// The transmission-daemon that .ci/run (or the README) starts: TM_DAEMON_PORT and TM_DAEMON_DIR say where.
/// </summary>
public static class Daemon
{
    public static int Port => int.Parse(Environment.GetEnvironmentVariable("TM_DAEMON_PORT") ?? "9191");
    public static string Dir => Environment.GetEnvironmentVariable("TM_DAEMON_DIR") ?? "/tmp/tm-daemon";
    public static string Downloads => Session().DownloadDirectory;
    public static Client Rpc => new($"http://127.0.0.1:{Port}/transmission/rpc", "", "", false);

    public static Torrent[] Torrents() => Task.Run(() => Rpc.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents;

    /// <summary>Removes every torrent with its data, so each test starts from an empty daemon.</summary>
    public static void Clear()
    {
        var ids = Torrents().Select(t => t.Id).ToArray();
        if (ids.Length > 0) Task.Run(() => Rpc.TorrentRemove(ids, true)).Wait();
    }

    /// <summary>Makes a file of that size and a .torrent for it with transmission-create; returns the .torrent's path.</summary>
    public static string MakeTorrent(string name, int size, string? folder = null, string? tracker = null)
    {
        folder ??= Path.Combine(Path.GetTempPath(), "tm-data");
        Directory.CreateDirectory(folder);
        var data = Path.Combine(folder, name);
        File.WriteAllBytes(data, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + name.Length)).ToArray());
        var torrent = Path.Combine(folder, name + ".torrent");
        File.Delete(torrent);
        System.Diagnostics.Process.Start("transmission-create", tracker == null ? ["-o", torrent, data] : ["-o", torrent, "-t", tracker, data])!.WaitForExit();
        return torrent;
    }

    /// <summary>Adds a .torrent to the daemon, or the one named (paused unless told), and returns its id.</summary>
    public static int Add(string torrentPath, bool paused = true, Client? rpc = null) =>
        Task.Run(() => (rpc ?? Rpc).AddTorrent(new NewTorrent { Metainfo = Convert.ToBase64String(File.ReadAllBytes(torrentPath)), Paused = paused })).Result!.ID;

    public static Torrent Get(int id) => Torrents().Single(t => t.Id == id);

    public static SessionInfo Session() => Task.Run(() => Rpc.GetSession()).Result!;

    public static void SetSession(SessionSettings settings) => Task.Run(() => Rpc.SetSessionSettings(settings)).Wait();

    private static string OwnDir => Path.Combine(Path.GetTempPath(), "tm-own");
    public const int OwnPort = 9691;

    /// <summary>A server that goes away: a daemon of the test's own on 127.0.0.1:9691, made anew.</summary>
    public static Client OwnDaemon()
    {
        Gone(true);
        if (Directory.Exists(OwnDir)) Directory.Delete(OwnDir, true);
        Gone(false);
        return new Client($"http://127.0.0.1:{OwnPort}/transmission/rpc", "", "", false);
    }

    /// <summary>Stops the test's own daemon, or starts it again, with .ci/daemon.</summary>
    public static void Gone(bool gone)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, ".ci", "daemon"))) root = Path.GetDirectoryName(root)!;
        System.Diagnostics.Process.Start(Path.Combine(root, ".ci", "daemon"), gone ? ["stop", OwnDir] : ["start", OwnDir, OwnPort.ToString()])!.WaitForExit();
    }

    public static string Magnet(string name) =>
        "magnet:?xt=urn:btih:" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(name))) + "&dn=" + name;
}

/// <summary>Starts the app on the headless host, with a saved active server for the daemon unless told not to.</summary>
public static class TestApp
{
    public static Host Start(bool withServer = true, Action<AppSettings>? settings = null, string? preferences = null)
    {
        LocalNotificationCenter.Current.Shown.Clear();
        if (preferences != null)
            return new Host(MauiProgram.CreateMauiApp, preferences);
        preferences = Path.Combine(Path.GetTempPath(), "tm-prefs-" + Guid.NewGuid() + ".json");
        EssentialsHooks.Set(typeof(Preferences), "SetDefault", new JsonPreferences(preferences));
        var appSettings = new AppSettings();
        if (withServer)
            appSettings.ServerSet(new Server { Name = "local", Address = "127.0.0.1", Port = Daemon.Port, Active = true });
        appSettings.UpdateInterval = 1;
        settings?.Invoke(appSettings);
        return new Host(MauiProgram.CreateMauiApp, preferences);
    }

    /// <summary>Starts the app on the test's own daemon, a server that can go away, once it lists one torrent there.</summary>
    public static Host StartOnOwnDaemon(out Client own)
    {
        own = Daemon.OwnDaemon();
        Daemon.Add(Daemon.MakeTorrent("own.bin", 10_000), rpc: own);
        var host = Start(settings: s => s.ServerSet(new Server { Name = "local", Address = "127.0.0.1", Port = Daemon.OwnPort, Active = true }));
        Assert.True(host.Until(() => host.Rows().Length == 1));
        return host;
    }

    /// <summary>Runs the app until the condition holds (replies arrive, the timer ticks), at most 15 s.</summary>
    public static bool Until(this Host host, Func<bool> condition)
    {
        host.Loop.RunUntil(condition, 15000);
        host.Settle();
        return condition();
    }

    /// <summary>The torrents' names, in the list's order.</summary>
    public static string[] Names(this Host host) => host.Rows().Select(r => r.Split(" | ")[1].Trim('"')).ToArray();

    /// <summary>The texts of the torrents list's rows, as the screen shows them.</summary>
    public static string[] Rows(this Host host) =>
        host.Screen().Split('\n').Where(l => l.StartsWith("    ") && l.Contains(": ")).Select(l => l.Trim()).ToArray();
}
