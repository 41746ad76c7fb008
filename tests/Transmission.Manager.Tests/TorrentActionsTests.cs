/*
 * Drives the torrents page through a headless host and checks each action both in the visible rows
 * and in the daemon's own state. The actions covered are adding by magnet, file or stream, start,
 * pause, selection, queue moves, remove, verify, relocate and rename. Each test first clears the
 * shared daemon and seeds it through WithTorrents or Daemon.Add, then starts the app, so the tests
 * depend on that order. Daemon state is polled with SpinWait for up to 15 seconds because the
 * daemon acts asynchronously. Status numbers follow the mapping noted above the converter test.
 */
using Transmission.Manager.Common;
using Transmission.Manager.Models;

namespace Transmission.Manager.Tests;

public class TorrentActionsTests
{
    /// <summary>
    /// Seeds the daemon with the default one-second update interval, so the list keeps polling
    /// during the test.
    /// </summary>
    private static Headless.Host WithTorrents(params string[] names) => WithTorrents(1, names);

    /// <summary>
    /// Each file's size grows with its name length, so "one.bin" gives 57,000 bytes. Files are
    /// written into Daemon.Downloads, so every torrent starts with complete data. The method
    /// returns only after the list shows one row per name.
    /// </summary>
    private static Headless.Host WithTorrents(int updateInterval, params string[] names)
    {
        Daemon.Clear();
        foreach (var name in names)
            Daemon.Add(Daemon.MakeTorrent(name, 50_000 + name.Length * 1000, Daemon.Downloads));
        var host = TestApp.Start(settings: s => s.UpdateInterval = updateInterval);
        Assert.True(host.Until(() => host.Rows().Length == names.Length));
        return host;
    }

    [Fact]
    public void AddByMagnetLinkAddsItPausedAnEmptyLinkIsNotValidAndRenameWaitsForMetadata()
    {
        var host = WithTorrents();
        host.Do("tap AddTorrentButton");
        host.Do("answer Address");
        host.Do("answer " + Daemon.Magnet("first"));
        host.Do("tap AddTorrentButton");
        host.Do("answer Address");
        host.Do("answer " + Daemon.Magnet("second"));
        Assert.True(host.Until(() => host.Rows().Length == 2));
        // A magnet has no metadata yet, so both rows show that state, and status 0 in the daemon
        // confirms they were added paused.
        Assert.All(host.Rows(), r => Assert.EndsWith("\"Retrieving metadata\"", r));
        Assert.All(Daemon.Torrents(), t => Assert.Equal(0, t.Status));

        // The finger's empty answer cancels the prompt, which returns what an empty link does.
        host.Do("tap AddTorrentButton");
        host.Do("answer Address");
        host.Do("answer");
        // Neither call added anything, so the daemon still holds the two magnets.
        Assert.Contains("[alert] Error / URL not valid", host.Screen());
        host.Do("answer OK");
        Assert.Equal(2, Daemon.Torrents().Length);

        // Rename is not offered before the metadata is whole.
        host.Do("menu TorrentsList 0 Rename");
        Assert.Empty(host.Dialogs.Open);
    }

    [Fact]
    public void AddAFileFromThePickerAndTheBytesAndroidHandsOver()
    {
        var host = WithTorrents();
        // "pick" sets the file the picker will return; choosing "File" in the add prompt then
        // reads it and sends it to the daemon.
        host.Do("pick " + Daemon.MakeTorrent("picked.bin", 40_000));
        host.Do("tap AddTorrentButton");
        host.Do("answer File");
        Assert.True(host.Until(() => host.Names().SequenceEqual(["picked.bin"])));
        // A picked file that cannot be read is told, not dropped.
        host.Do("pick " + Path.Combine(Path.GetTempPath(), "tm-data", "missing.torrent"));
        host.Do("tap AddTorrentButton");
        host.Do("answer File");
        Assert.Contains("[alert] Error / Could not find file", host.Screen());
        host.Do("answer OK");

        var bytes = File.ReadAllBytes(Daemon.MakeTorrent("opened.bin", 30_000));
        // Await yields the task's bool, which is true when the daemon accepted the stream's bytes.
        Assert.True(host.Await(App.Client.AddTorrentFileAndroid(new MemoryStream(bytes))));
        Assert.True(host.Until(() => host.Names().Contains("opened.bin")));
    }

    [Fact]
    public void StartAllAndPauseAllActOnEveryTorrent()
    {
        var host = WithTorrents("one.bin", "two.bin");
        host.Do("tap StartTorrentsButton");
        // The daemon is checked rather than the rows, since every torrent leaves status 0 once it
        // starts.
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents().All(t => t.Status != 0), 15000));
        host.Do("tap PauseTorrentsButton");
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents().All(t => t.Status == 0), 15000));
    }

    [Fact]
    public void SpeedLimitButtonTurnsAlternativeSpeedsOnAndOff()
    {
        var host = WithTorrents();
        host.Do("tap SpeedLimitButton");
        Assert.True(SpinWait.SpinUntil(() => Daemon.Session().AlternativeSpeedEnabled, 15000));
        // The button keeps its glyph and shows the on and off states by colour only.
        Assert.Contains("[button SpeedLimitButton] glyph U+EA79 #FF4500", host.Screen());
        host.Do("tap SpeedLimitButton");
        Assert.True(SpinWait.SpinUntil(() => !Daemon.Session().AlternativeSpeedEnabled, 15000));
        Assert.Contains("[button SpeedLimitButton] glyph U+EA79 #000000", host.Screen());
    }

    [Fact]
    public void SelectionModeActsOnTheCheckedRows()
    {
        // No refresh comes between: the rows show the states the buttons set.
        var host = WithTorrents(60, "a.bin", "b.bin", "c.bin");
        // Selection mode adds an unchecked box to every row.
        host.Do("tap SelectionModeButton");
        Assert.Contains("[check TorrentCheckBox] off", host.Rows()[0]);
        host.Do("row TorrentsList 0 TorrentCheckBox");
        host.Do("row TorrentsList 2 TorrentCheckBox");
        host.Do("tap ResumeAppBarButton");
        // Only rows 0 and 2 were checked, so only they switch, and the middle row stays paused.
        Assert.Equal(["\"Downloading\"", "\"Paused\"", "\"Downloading\""], host.Rows().Select(r => r.Split(" | ")[^1]));
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents().Count(t => t.Status != 0) == 2, 15000));
        Assert.Equal(0, Daemon.Torrents().Single(t => t.Name == "b.bin").Status);
        // Running a bulk action leaves selection mode, so the check boxes disappear.
        Assert.DoesNotContain("TorrentCheckBox", host.Screen());

        host.Do("tap SelectionModeButton");
        host.Do("row TorrentsList 0 TorrentCheckBox");
        // One box was already checked, so this checks that Mark all sets every box rather than
        // toggling them.
        host.Do("tap MarkAllAppBarButton");
        Assert.All(host.Rows(), r => Assert.Contains("[check TorrentCheckBox] on", r));
        host.Do("tap PauseAppBarButton");
        Assert.All(host.Rows(), r => Assert.EndsWith("\"Paused\"", r));
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents().All(t => t.Status == 0), 15000));

        host.Do("tap SelectionModeButton");
        host.Do("row TorrentsList 1 TorrentCheckBox");
        host.Do("tap DeleteAppBarButton");
        // Answering No sends nothing to the daemon.
        host.Do("answer No");
        Assert.Equal(3, Daemon.Torrents().Length);
        host.Do("tap DeleteAppBarButton");
        host.Do("answer Yes");
        Assert.True(host.Until(() => host.Names().SequenceEqual(["a.bin", "c.bin"])));
        Assert.Equal(["a.bin", "c.bin"], Daemon.Torrents().Select(t => t.Name).Order());
        // Deleting also removes the torrent's data from the downloads folder.
        Assert.False(File.Exists(Path.Combine(Daemon.Downloads, "b.bin")));
    }

    [Fact]
    public void StatusButtonStartsAStoppedTorrentAndStopsARunningOne()
    {
        Daemon.Clear();
        // The file is not placed in Daemon.Downloads, so this torrent has no data and starting it
        // makes it download rather than seed.
        Daemon.Add(Daemon.MakeTorrent("empty.bin", 60_000));
        // The daemon checks a new torrent's data first; the app opens once that is done.
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 0, 15000));
        // No refresh comes between: the row shows the state the button sets.
        var host = TestApp.Start(settings: s => s.UpdateInterval = 60);
        Assert.True(host.Until(() => host.Rows().Length == 1 && host.Rows()[0].EndsWith("\"Paused\"")));
        host.Do("row TorrentsList 0 StatusButton");
        Assert.EndsWith("\"Downloading\"", host.Rows()[0]);
        // Status 3 or 4 is queued for download or downloading, depending on how quickly the daemon
        // picks the torrent up.
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status is 3 or 4, 15000));
        host.Do("row TorrentsList 0 StatusButton");
        Assert.EndsWith("\"Paused\"", host.Rows()[0]);
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 0, 15000));
    }

    [Fact]
    public void AStatusButtonTapWhileTheServerIsGoneLetsTheListPollAgain()
    {
        // Uses a separate daemon, so making it unreachable does not disturb the shared one.
        var host = TestApp.StartOnOwnDaemon(out var own);
        Daemon.Gone(true);
        // This tap fails while the server is unreachable.
        host.Do("row TorrentsList 0 StatusButton");
        Daemon.Gone(false);
        // Leaving the torrents page and coming back restarts its polling; the second row appearing
        // below proves the list polls again.
        host.Go("StatisticsPage");
        host.Go("TorrentsPage");
        Assert.True(host.Until(() => host.Rows().Length == 1));
        Daemon.Add(Daemon.MakeTorrent("two.bin", 10_000), rpc: own);
        Assert.True(host.Until(() => host.Rows().Length == 2));
        Daemon.Gone(true);
    }

    [Fact]
    public void StatusButtonShowsPauseForASeedingTorrentAndPausesIt()
    {
        Daemon.Clear();
        // The data is already in Daemon.Downloads and the torrent is started, so the daemon seeds
        // it (status 6) once its check ends.
        Daemon.Add(Daemon.MakeTorrent("seed.bin", 60_000, Daemon.Downloads), paused: false);
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 6, 15000));
        var host = TestApp.Start(settings: s => s.UpdateInterval = 60);
        Assert.True(host.Until(() => host.Rows().Length == 1 && host.Rows()[0].EndsWith("\"Seeding\"")));
        // Row text starts with the row index, then the status button's glyph, which for a seeding
        // torrent is the one that pauses it.
        Assert.StartsWith("0: [button StatusButton] glyph U+E769", host.Rows()[0]);
        host.Do("row TorrentsList 0 StatusButton");
        Assert.EndsWith("\"Paused\"", host.Rows()[0]);
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 0, 15000));
    }

    [Fact]
    public void ContextActionsPauseResumeAndResumeNow()
    {
        var host = WithTorrents("r.bin");
        host.Do("menu TorrentsList 0 Resume");
        // With complete data, resuming goes straight to seeding.
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 6, 15000));
        host.Do("menu TorrentsList 0 Pause");
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 0, 15000));
        host.Do("menu TorrentsList 0 Resume now");
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents()[0].Status == 6, 15000));
    }

    [Fact]
    public void QueueMovesReorderTheDaemonsQueueAndTheList()
    {
        var host = WithTorrents("q1.bin", "q2.bin", "q3.bin");
        // Reads the daemon's queue as names sorted by queue position, to compare with the list.
        string[] Queue() => Daemon.Torrents().OrderBy(t => t.QueuePosition).Select(t => t.Name).ToArray();
        host.Do("menu TorrentsList 0 Move to bottom");
        // The list reorders at once, before the daemon confirms. q1 moves from the top to the
        // bottom of q1, q2, q3.
        Assert.Equal(["q2.bin", "q3.bin", "q1.bin"], host.Names());
        Assert.True(SpinWait.SpinUntil(() => host.Names().SequenceEqual(Queue()), 15000));
        host.Do("menu TorrentsList 2 Move to top");
        // Move to top on row 2 (q1) restores q1, q2, q3; Move down on row 0 then gives q2, q1, q3.
        host.Do("menu TorrentsList 0 Move down");
        Assert.Equal(["q2.bin", "q1.bin", "q3.bin"], host.Names());
        host.Do("menu TorrentsList 2 Move up");
        // Move up on row 2 (q3) swaps it with q1.
        Assert.Equal(["q2.bin", "q3.bin", "q1.bin"], host.Names());
        Assert.True(SpinWait.SpinUntil(() => host.Names().SequenceEqual(Queue()), 15000));

        // At the ends of the list the row stays where it is.
        host.Do("menu TorrentsList 0 Move up");
        host.Do("menu TorrentsList 2 Move down");
        Assert.Equal(["q2.bin", "q3.bin", "q1.bin"], host.Names());
        Assert.True(SpinWait.SpinUntil(() => host.Names().SequenceEqual(Queue()), 15000));
    }

    [Fact]
    public void RemoveAsksAndRemovesTheTorrentWithItsData()
    {
        var host = WithTorrents("gone.bin");
        host.Do("menu TorrentsList 0 Remove");
        host.Do("answer No");
        Assert.Single(Daemon.Torrents());
        host.Do("menu TorrentsList 0 Remove");
        host.Do("answer Yes");
        // The row goes at once, without waiting for a refresh.
        Assert.Empty(host.Rows());
        Assert.Empty(Daemon.Torrents());
        Assert.False(File.Exists(Path.Combine(Daemon.Downloads, "gone.bin")));
    }

    [Fact]
    public void VerifySetLocationAndRename()
    {
        // No refresh comes between: the row shows the state the menu sets.
        var host = WithTorrents(60, "v.bin");
        host.Do("menu TorrentsList 0 Verify local data");
        // The row shows the state the daemon is given, before any refresh.
        Assert.Contains("\"Queued to check files\"", host.Rows()[0]);

        var moved = Path.Combine(Daemon.Dir, "moved");
        host.Do("menu TorrentsList 0 Set location");
        // An empty answer leaves the download folder unchanged.
        host.Do("answer");
        Assert.Equal(Daemon.Downloads, Daemon.Torrents()[0].DownloadDir);
        host.Do("menu TorrentsList 0 Set location");
        host.Do("answer " + moved);
        Assert.Equal(moved, Daemon.Torrents()[0].DownloadDir);
        // The new location also moves the data file there.
        Assert.True(File.Exists(Path.Combine(moved, "v.bin")));

        host.Do("menu TorrentsList 0 Rename");
        host.Do("answer w.bin");
        Assert.Equal("w.bin", Daemon.Torrents()[0].Name);
        Assert.Contains("\"w.bin\"", host.Rows()[0]);
    }

    [Fact]
    public void AddResultsForSuccessDuplicateAndRejection()
    {
        var host = WithTorrents();
        var torrent = Daemon.MakeTorrent("dup.bin", 10_000);
        Assert.True(host.Await(App.Client.AddTorrentFileAndroid(new MemoryStream(File.ReadAllBytes(torrent)))));
        // Adding the same file again also returns true, while the daemon keeps only one copy.
        Assert.True(host.Await(App.Client.AddTorrentFileAndroid(new MemoryStream(File.ReadAllBytes(torrent)))));
        Assert.Single(Daemon.Torrents());
        // Bytes that are not a torrent and text that is not a magnet link both give false.
        Assert.False(host.Await(App.Client.AddTorrentFileAndroid(new MemoryStream("not a torrent"u8.ToArray()))));
        Assert.False(host.Await(App.Client.AddMagnetLink("no link at all")));
    }

    [Fact]
    public void MenuEnableConvertersFollowTheStatus()
    {
        // Pause and resume use the same converter with TrueValue and FalseValue swapped;
        // IsResumeNow adds queued-for-download to the statuses where Resume now is enabled.
        var pause = new TorrentEnableMenuStatusConverter { FalseValue = true, TrueValue = false };
        var resume = new TorrentEnableMenuStatusConverter { FalseValue = false, TrueValue = true };
        var resumeNow = new TorrentEnableMenuStatusConverter { FalseValue = false, TrueValue = true, IsResumeNow = true };
        bool[] For(TorrentEnableMenuStatusConverter c) =>
            Enumerable.Range(-1, 8).Select(s => (bool)c.Convert(s, typeof(bool), null!, null!)).ToArray();
        //                      Error  Stopped Queued-check Checking Queued-down Downloading Queued-seed Seeding
        Assert.Equal([true, false, true, true, true, true, true, true], For(pause));
        Assert.Equal([false, true, false, false, false, false, false, false], For(resume));
        Assert.Equal([false, true, false, false, true, false, false, false], For(resumeNow));
    }
}
