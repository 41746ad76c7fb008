/*
 * Checks the torrents list against three seeded torrents: how rows show their state, how the list
 * follows the daemon, sorting, filtering, search, the shell's search query and refreshing.
 * ThreeTorrents clears the shared daemon and waits for its checks to finish; ListingThree also
 * starts the app and waits for three rows. Some tests call TorrentClient directly to check
 * GetTorrents and RefreshTorrents. Two tests use a separate daemon that is made unreachable and
 * then reachable again.
 */
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.ViewModel;
using FilterMode = Transmission.Manager.Models.FilterMode;

namespace Transmission.Manager.Tests;

public class TorrentsListTests
{
    /// <summary>
    /// On a cleared daemon: "big" complete and seeding, "small" complete and paused, "mid" with no data, paused;
    /// added in that queue order.
    /// </summary>
    private static (int Big, int Small, int Mid) ThreeTorrents()
    {
        Daemon.Clear();
        // Sizes differ (300,000, 20,000 and 100,000 bytes), so sorting by size has a single
        // answer. Only big and small have their data in Daemon.Downloads.
        var big = Daemon.Add(Daemon.MakeTorrent("big.bin", 300_000, Daemon.Downloads), paused: false);
        var small = Daemon.Add(Daemon.MakeTorrent("small.bin", 20_000, Daemon.Downloads));
        var mid = Daemon.Add(Daemon.MakeTorrent("mid.bin", 100_000));
        // The daemon checks each new torrent's data first.
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents().Select(t => t.Status).Order().SequenceEqual([0, 0, (int)TorrentStatus.Seeding]), 15000));
        // The ids come from Daemon.Add and are in queue order.
        return (big, small, mid);
    }

    private static Headless.Host ListingThree()
    {
        ThreeTorrents();
        var host = TestApp.Start();
        Assert.True(host.Until(() => host.Rows().Length == 3));
        return host;
    }

    [Fact]
    public void ListShowsTheTorrentsWithTheirStateAndFollowsTheDaemon()
    {
        var (big, _, mid) = ThreeTorrents();
        var host = TestApp.Start();
        Assert.True(host.Until(() => host.Rows().Length == 3));
        var rows = host.Rows();
        // Big's data was already there, so it shows 0 B downloaded at 100%; mid has no data and
        // shows 0% progress.
        Assert.Contains(rows, r => r.Contains("\"big.bin\"") && r.Contains("\"Seeding\"") && r.Contains("Downloaded: 0 B (100.00%)"));
        Assert.Contains(rows, r => r.Contains("\"mid.bin\"") && r.Contains("\"Paused\"") && r.Contains("[progress 0 %]"));
        // Waits until some quoted text ending in " B▼" appears on screen.
        Assert.True(host.Until(() => host.Screen().Contains(" B▼\"")));

        Task.Run(() => Daemon.Rpc.TorrentRemove([big], false)).Wait();
        Task.Run(() => Daemon.Rpc.TorrentStart([mid])).Wait();
        // The list follows the daemon: big is gone and mid is no longer shown as paused.
        Assert.True(host.Until(() => host.Names().SequenceEqual(["small.bin", "mid.bin"]) && !host.Rows()[1].EndsWith("\"Paused\"")));
    }

    [Fact]
    public void AfterTheServerWasGoneTheListPollsAgainOnReturn()
    {
        var host = TestApp.StartOnOwnDaemon(out var own);
        Daemon.Gone(true);
        // The list shows the refused connection in its message label while the server is
        // unreachable.
        Assert.True(host.Until(() => host.Screen().Contains("LabelMessage \"Connection refused")));
        Daemon.Gone(false);
        // Leaving the page and coming back restarts polling; the new torrent appearing shows the
        // list polls again.
        host.Go("StatisticsPage");
        host.Go("TorrentsPage");
        Daemon.Add(Daemon.MakeTorrent("back.bin", 10_000), rpc: own);
        Assert.True(host.Until(() => host.Names().Order().SequenceEqual(["back.bin", "own.bin"])));
        Daemon.Gone(true);
    }

    [Fact]
    public void SortByEachEntryAndReverseAreKeptAcrossARestart()
    {
        var host = ListingThree();
        Assert.Equal(["big.bin", "small.bin", "mid.bin"], host.Names());
        var expected = new Dictionary<string, string[]>
        {
            ["Name"] = ["big.bin", "mid.bin", "small.bin"],
            ["Size"] = ["small.bin", "mid.bin", "big.bin"],
            ["Progress"] = ["mid.bin", "big.bin", "small.bin"],
            ["Ratio"] = ["mid.bin", "big.bin", "small.bin"],
            ["State"] = ["small.bin", "mid.bin", "big.bin"],
            ["Queue order"] = ["big.bin", "small.bin", "mid.bin"],
        };
        foreach (var (entry, names) in expected)
        {
            host.Do("set SortPicker " + entry);
            Assert.True(host.Until(() => host.Names().SequenceEqual(names)), entry + ": " + string.Join(",", host.Names()));
        }

        host.Do("set SortPicker Name");
        host.Do("tap SortOrderButton");
        Assert.True(host.Until(() => host.Names().SequenceEqual(["small.bin", "mid.bin", "big.bin"])));
        // A fresh AppSettings reads the saved mode and direction, so the choice was stored in
        // preferences.
        Assert.Equal(("Name", true), (new AppSettings().SortMode, new AppSettings().SortOrderReverse));

        // Starting again on the same preferences file must show the reversed name order without
        // setting anything.
        var again = TestApp.Start(preferences: host.PreferencesPath);
        Assert.True(again.Until(() => again.Names().SequenceEqual(["small.bin", "mid.bin", "big.bin"])));
        Assert.Contains("[picker SortPicker] Name of", again.Screen());
    }

    [Fact]
    public void FilterShowsOnlyTheTorrentsInThatState()
    {
        var host = ListingThree();
        var expected = new Dictionary<string, string[]>
        {
            ["Seeding"] = ["big.bin"], ["Paused"] = ["small.bin", "mid.bin"], ["Active"] = ["big.bin"],
            ["Downloading"] = [], ["Error"] = [], ["All"] = ["big.bin", "small.bin", "mid.bin"],
        };
        foreach (var (entry, names) in expected)
        {
            host.Do("set FilterPicker " + entry);
            Assert.True(host.Until(() => host.Names().SequenceEqual(names)), entry + ": " + string.Join(",", host.Names()));
        }
    }

    [Fact]
    public void SearchNarrowsTheListAndClearingBringsTheRestBack()
    {
        var host = ListingThree();
        host.Do("set SearchBar SMA");
        // The search ignores case, so "SMA" matches small.bin at once.
        Assert.Equal(["small.bin"], host.Names());
        host.Do("wait 1.5");
        // After waiting 1.5 seconds the search still applies.
        Assert.Equal(["small.bin"], host.Names());
        host.Do("set SearchBar");
        Assert.True(host.Until(() => host.Rows().Length == 3));
    }

    [Fact]
    public void ShellQuerySearchQueryFillsAnEmptySearchBox()
    {
        var host = ListingThree();
        host.Go("//TorrentsPage?searchQuery=mid");
        Assert.Contains("[search SearchBar] mid", host.Screen());
        Assert.Equal(["mid.bin"], host.Names());
        host.Go("//TorrentsPage?searchQuery=big");
        // A second query does not replace text already in the box.
        Assert.Contains("[search SearchBar] mid", host.Screen());
    }

    [Fact]
    public void GetTorrentsFiltersAndSortsBothWaysIncludingByRatio()
    {
        var (big, small, mid) = ThreeTorrents();
        // Sort mode is set before start, and the direct client below uses it.
        var host = TestApp.Start(settings: s => s.SortMode = "uploadRatio");
        var client = new TorrentClient();
        client.SetupServer();
        int[] Ids(FilterMode filter) => host.Await(client.GetTorrents(TorrentFields.MIN_FIELDS, filter)).Select(t => t.Id).ToArray();

        // Ratio -1 (nothing to share yet) comes before the complete ones' 0, whatever the queue order.
        Assert.Equal(mid, Ids(FilterMode.All)[0]);
        new AppSettings().SortOrderReverse = true;
        // The reverse setting takes effect only after UpdateSorting, and it moves mid from first
        // to last.
        client.UpdateSorting();
        Assert.Equal(mid, Ids(FilterMode.All)[2]);
        // Paused ids are ordered before comparing, since this checks which ids match, not their
        // order.
        Assert.Equal([small, mid], Ids(FilterMode.Paused).Order());
        Assert.Equal([big], Ids(FilterMode.Seeding));
        Assert.Empty(Ids(FilterMode.Error));
    }

    [Fact]
    public void RefreshAddsRemovesAndUpdatesRowsAndKeepsTheirSelection()
    {
        var (big, small, mid) = ThreeTorrents();
        var host = TestApp.Start();
        var client = App.Client;
        // RefreshTorrents has no result, so ContinueWith turns its task into true for Await.
        host.Await(client.RefreshTorrents().ContinueWith(_ => true));
        Assert.Equal([big, small, mid], client.Torrents.Select(t => t.Id));
        // Selects the small row, which moves to index 0 after big is removed.
        client.Torrents[1].IsSelected = true;

        Task.Run(() => Daemon.Rpc.TorrentRemove([big], false)).Wait();
        Task.Run(() => Daemon.Rpc.TorrentStart([small])).Wait();
        Assert.True(SpinWait.SpinUntil(() => Daemon.Get(small).Status != 0, 15000));
        host.Await(client.RefreshTorrents().ContinueWith(_ => true));
        Assert.Equal([small, mid], client.Torrents.Select(t => t.Id));
        // The selection stays on the small row through the refresh while its status changes.
        Assert.True(client.Torrents[0].IsSelected);
        Assert.NotEqual(0, client.Torrents[0].Status);

        client.FilterActive = true;
        // With FilterActive set, a row removed locally is not added back by the next refresh.
        client.Torrents.RemoveAt(1);
        host.Await(client.RefreshTorrents().ContinueWith(_ => true));
        Assert.Equal([small], client.Torrents.Select(t => t.Id));
    }
}
