/*
 * Runs the torrent details page end to end against two live daemons, and checks its row builders
 * and the country cache directly. A local Tracker answers announces, so the seeder and the leecher
 * learn each other's address. The first test shares one torrent between them, opens it in the app
 * and reads the information, peers, trackers and files sections, then changes file priorities
 * through the page. The other tests build a TorrentDetails by hand to check the fallback texts for
 * empty or unknown values, and call UpdateFlags and GeoCache to check what the cache keeps.
 */
using System.Net;
using Microsoft.Extensions.Caching.Memory;
using Transmission.API;
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.ViewModel;

namespace Transmission.Manager.Tests;

/// <summary>
/// A tracker for the peers test: it answers each announce with the other announcers' addresses, compact.
/// </summary>
public sealed class Tracker : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Holds one compact entry of six bytes per announcing address: four bytes of the IPv4 address,
    /// then the port with its high byte first.
    /// </summary>
    private readonly Dictionary<string, byte[]> _peers = new();
    /// <summary>
    /// Incremented on the listener task with Interlocked and read by the test thread through
    /// Announces, so each read sees the latest count.
    /// </summary>
    private int _announces;

    public int Announces => Volatile.Read(ref _announces);

    /// <summary>Seconds until the next regular announce that the tracker asks for.</summary>
    public int Interval { get; set; } = 5;

    public Tracker(string prefix)
    {
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        // One task serves every request in turn, and closing the listener in Dispose stops the
        // loop, so the tracker lives as long as the test's using block.
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                Interlocked.Increment(ref _announces);
                var from = context.Request.RemoteEndPoint.Address;
                // A request without a port query value is recorded with port 0.
                var port = ushort.Parse(context.Request.QueryString["port"] ?? "0");
                byte[] others;
                lock (_peers)
                {
                    // A second announce from the same address replaces the earlier entry, so each
                    // address is listed once; for port 51413 the last two bytes are 200 and 213.
                    _peers[from.ToString()] = [.. from.GetAddressBytes(), (byte)(port >> 8), (byte)port];
                    // The requester's own entry is left out, so the first announcer gets an empty
                    // list and each later one gets everyone else.
                    others = _peers.Where(p => p.Key != from.ToString()).SelectMany(p => p.Value).ToArray();
                }
                // Interval is read on every reply, so a change made by the test applies from the
                // next announce on. The dictionary keys are bencoded in sorted order, and the
                // peers length counts bytes, six per peer.
                byte[] reply = [.. System.Text.Encoding.ASCII.GetBytes($"d8:intervali{Interval}e12:min intervali1e5:peers{others.Length}:"), .. others, (byte)'e'];
                await context.Response.OutputStream.WriteAsync(reply);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}

public class DetailsTests
{
    private static readonly Client Seeder = new("http://10.77.0.2:9491/transmission/rpc", "", "", false);
    private static readonly Client Leecher = new("http://127.0.0.1:9391/transmission/rpc", "", "", false);

    [Fact]
    public void DetailsShowInformationPeersTrackersAndFilesAndSetPriorities()
    {
        // A tracker port of its own each run, so that no earlier run's tracker answers.
        var trackerUrl = $"http://10.77.0.1:{20000 + Environment.ProcessId % 20000}/";
        using var tracker = new Tracker(trackerUrl);
        // Each async client call runs on the thread pool and is waited on, since the test itself
        // is synchronous.
        var seederFolder = Task.Run(() => Seeder.GetSession()).Result!.DownloadDirectory;
        // Both daemons start with no torrents, so Torrents[0] below is always the shared torrent.
        foreach (var client in new[] { Seeder, Leecher })
        {
            var ids = Task.Run(() => client.GetTorrents(["id"], [])).Result!.Torrents.Select(t => t.Id).ToArray();
            if (ids.Length > 0) Task.Run(() => client.TorrentRemove(ids, true)).Wait();
        }
        // The upload limit keeps the three-megabyte transfer going, so the seeder is still listed
        // as a peer when the page is read.
        Task.Run(() => Seeder.SetSessionSettings(new SessionSettings { SpeedLimitUp = 50, SpeedLimitUpEnabled = true })).Wait();
        // A name taken from the time of day makes the shared file a new one on each run.
        var name = $"shared{DateTime.Now:HHmmss}.bin";
        // MakeTorrent is given the seeder's download folder, and the same metainfo is then added
        // to both daemons.
        var torrent = Convert.ToBase64String(File.ReadAllBytes(
            Daemon.MakeTorrent(name, 3_000_000, seederFolder, trackerUrl + "announce")));
        Task.Run(() => Seeder.AddTorrent(new NewTorrent { Metainfo = torrent })).Wait();
        Task.Run(() => Leecher.AddTorrent(new NewTorrent { Metainfo = torrent })).Wait();

        // The app knows only the leecher, so the single row is the leecher's copy of the torrent.
        var host = TestApp.Start(withServer: false, settings: s => s.ServerSet(new Server { Name = "leecher", Address = "127.0.0.1", Port = 9391, Active = true }));
        Assert.True(host.Until(() => host.Rows().Length == 1));
        Assert.True(SpinWait.SpinUntil(() => Task.Run(() => Leecher.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents[0].Peers!.Length > 0, 30000));
        // Once the leecher's next regular announce is far off, only the user's request brings one.
        tracker.Interval = 600;
        // A next announce more than 300 seconds away shows that the leecher has already had a
        // reply carrying the 600-second interval.
        Assert.True(SpinWait.SpinUntil(() => Task.Run(() => Leecher.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents[0]
            .TrackerStats[0].NextAnnounceTime > DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 300, 15000));
        // Waits past the one-second min interval of the last reply before the manual request is
        // made.
        Thread.Sleep(1500);
        // The count is taken before the menu action, so only an announce that the action causes
        // can pass the next check.
        var announces = tracker.Announces;
        host.Do("menu TorrentsList 0 Ask tracker for more peers");
        Assert.True(SpinWait.SpinUntil(() => tracker.Announces > announces, 15000));
        host.Do("row TorrentsList 0");

        var screen = host.Screen();
        Assert.Contains($"== {name} (DetailsPage", screen);
        // 3,000,000 bytes divided by 1,048,576 is about 2.861, which is shown as 2.86 MB.
        Assert.Contains("\"Size\" | \"2.86 MB (", screen);
        Assert.Contains("\"Error\" | \"None\"", screen);
        // The seeder's address must appear in the peers section.
        Assert.Contains("\"10.77.0.2\"", screen);
        Assert.Contains($"\"Tier 1: {trackerUrl.TrimEnd('/')}\" | \"Last announce: ", screen);
        // The next announce is the daemon's next one, far off, not the last one again.
        Assert.DoesNotContain("Last announce: " + System.Text.RegularExpressions.Regex.Match(screen, "Next announce: ([^\"]+)\"").Groups[1].Value, screen);
        Assert.Contains($"\"{name}\" | [progress", screen);

        host.Do("row FilesView 0 PriorityHighButton");
        // Priorities come back one per file; the high, low and normal buttons give 1, -1 and 0.
        Assert.Equal([1], Task.Run(() => Leecher.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents[0].Priorities);
        // The button for the priority that is now set is shown disabled.
        Assert.Contains("[button PriorityHighButton] glyph U+E898 #000000 (disabled)", host.Screen());
        host.Do("row FilesView 0 PriorityLowButton");
        Assert.Equal([-1], Task.Run(() => Leecher.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents[0].Priorities);
        host.Do("row FilesView 0 PriorityNormalButton");
        Assert.Equal([0], Task.Run(() => Leecher.GetTorrents(TorrentFields.ALL_FIELDS, [])).Result!.Torrents[0].Priorities);

        // Two taps hide the priority buttons and then show them again.
        host.Do("tap PriorityToggleButton");
        Assert.DoesNotContain("PriorityLowButton", host.Screen());
        host.Do("tap PriorityToggleButton");
        Assert.Contains("PriorityLowButton", host.Screen());

        host.Do("back");
        Assert.IsType<Views.TorrentsPage>(host.CurrentPage);
        // After going back to the list, stopping the torrent on the daemon must still reach the
        // row, which shows that the list keeps refreshing.
        Task.Run(() => Leecher.TorrentStop(null)).Wait();
        Assert.True(host.Until(() => host.Rows()[0].EndsWith("\"Paused\"")));
    }

    [Fact]
    public void InformationRowsForEdgeValues()
    {
        TestApp.Start(withServer: false);
        var details = new TorrentDetails
        {
            Torrent = new Torrent
            {
                Name = "edge", ETA = -1, Status = 0, TotalSize = 0, PercentDone = 0, ErrorString = "",
                Files = [new TorrentFiles { Name = "empty", Length = 0 }, new TorrentFiles { Name = "half", Length = 2048, BytesCompleted = 1024 }],
                Priorities = [0, 1]
            }
        };
        var rows = details.Information().ToDictionary(r => r.Field, r => r.Value);
        // An ETA of -1 gives "Unknown", an empty error string gives "None", and status 0 gives
        // "Paused" in place of a running time.
        Assert.Equal(("Unknown", "None", "Paused", "Unknown", "None"),
            (rows["Remaining time"], rows["Error"], rows["Running time"], rows["Origin"], rows["Comment"]));
        var files = details.Files([]);
        // The zero-length file reports 0.0 done instead of dividing by zero, and 1024 of 2048
        // bytes gives 0.5; each file takes the priority at its own index.
        Assert.Equal([(0, 0.0, 0), (1, 0.5, 1)], files.Select(f => (f.Id, f.PercentDone, f.Priority)));
        Assert.Equal("1.00 KB of 2.00 KB", files[1].Size);
        // A torrent with neither peers nor tracker stats set yields empty lists, not an exception.
        Assert.Empty(details.Peers([]));
        Assert.Empty(details.Trackers());
    }

    [Fact]
    public void UpdateFlagsLooksUpOnceAndKeepsTheAnswer()
    {
        var host = TestApp.Start(withServer: false);
        var details = new TorrentDetails { Torrent = new Torrent() };
        GeoCache.RemoveAllCache();
        // An empty address returns an empty string and leaves nothing in the cache.
        Assert.Equal("", host.Await(details.UpdateFlags("")));
        Assert.False(GeoCache.Exists(""));

        // A cached answer is returned as it stands, without a lookup.
        GeoCache.Add("192.0.2.1", "XX");
        Assert.Equal("XX", host.Await(details.UpdateFlags("192.0.2.1")));

        // An address that is not yet cached is looked up, and the answer is stored under the
        // address itself.
        Assert.Equal("US", host.Await(details.UpdateFlags("8.8.8.8")));
        Assert.Equal("US", GeoCache.Get<string>("8.8.8.8"));
    }

    [Fact]
    public void GeoCacheKeepsTheFirstValueAndClearsByKeyPrefixOrAll()
    {
        GeoCache.RemoveAllCache();
        GeoCache.Add("peer:1", "DE");
        // A second Add for a key that is already present does not replace the first value.
        GeoCache.Add("peer:1", "FR");
        GeoCache.Add("peer:2", "IT");
        GeoCache.Add("other", "ES");
        Assert.Equal("DE", GeoCache.Get<string>("peer:1"));
        Assert.Null(GeoCache.Get<string>("missing"));
        // Clear reports whether it removed anything, so the second call for the same key returns
        // false.
        Assert.True(GeoCache.Clear("peer:1"));
        Assert.False(GeoCache.Clear("peer:1"));
        // The prefix clear removes every key that starts with the prefix and leaves the others in
        // place.
        Assert.True(GeoCache.ClearFromTablePrefix("peer:"));
        Assert.False(GeoCache.Exists("peer:2"));
        Assert.True(GeoCache.Exists("other"));
        Assert.True(GeoCache.RemoveAllCache());
        Assert.False(GeoCache.Exists("other"));
    }
}
