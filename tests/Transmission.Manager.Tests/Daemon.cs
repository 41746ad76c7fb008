using Headless;
using Microsoft.Maui.Storage;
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
    public static string Downloads => Path.Combine(Dir, "downloads");
    public static Client Rpc => new($"http://127.0.0.1:{Port}/transmission/rpc", "", "", false);

    public static Torrent[] Torrents() => Task.Run(() => Rpc.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents;

    /// <summary>Removes every torrent with its data, so each test starts from an empty daemon.</summary>
    public static void Clear()
    {
        var ids = Torrents().Select(t => t.Id).ToArray();
        if (ids.Length > 0) Task.Run(() => Rpc.TorrentRemove(ids, true)).Wait();
    }

    /// <summary>Makes a file of that size and a .torrent for it with transmission-create; returns the .torrent's path.</summary>
    public static string MakeTorrent(string name, int size, string? folder = null)
    {
        folder ??= Path.Combine(Path.GetTempPath(), "tm-data");
        Directory.CreateDirectory(folder);
        var data = Path.Combine(folder, name);
        File.WriteAllBytes(data, Enumerable.Range(0, size).Select(i => (byte)(i * 7 + name.Length)).ToArray());
        var torrent = Path.Combine(folder, name + ".torrent");
        File.Delete(torrent);
        System.Diagnostics.Process.Start("transmission-create", ["-o", torrent, data])!.WaitForExit();
        return torrent;
    }

    public static string Magnet(string name) =>
        "magnet:?xt=urn:btih:" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(name))) + "&dn=" + name;
}

/// <summary>Starts the app on the headless host, with a saved active server for the daemon unless told not to.</summary>
public static class TestApp
{
    public static Host Start(bool withServer = true, Action<AppSettings>? settings = null)
    {
        var preferences = Path.Combine(Path.GetTempPath(), "tm-prefs-" + Guid.NewGuid() + ".json");
        EssentialsHooks.Set(typeof(Preferences), "SetDefault", new JsonPreferences(preferences));
        var appSettings = new AppSettings();
        if (withServer)
            appSettings.ServerSet(new Server { Name = "local", Address = "127.0.0.1", Port = Daemon.Port, Active = true });
        settings?.Invoke(appSettings);
        return new Host(MauiProgram.CreateMauiApp, preferences);
    }

    public static T Page<T>(this Host host) where T : Page => (T)host.CurrentPage!;
}
