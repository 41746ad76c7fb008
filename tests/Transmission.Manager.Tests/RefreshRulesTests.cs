/*
 * Checks what a refresh of the torrents list raises on the test daemon. SeedingTorrent makes a
 * torrent whose data already sits in the download folder, so it completes without any peer. The
 * notification tests then start that torrent and watch which notifications are shown, once with
 * notifications on and once with them off. The disk-space test adds a torrent far larger than the
 * free space next to a small one and checks which row carries the message.
 */
using Plugin.LocalNotification;

namespace Transmission.Manager.Tests;

/// <summary>What a refresh of the torrents list raises: the finished notification and the disk-space message.</summary>
public class RefreshRulesTests
{
    private static int SeedingTorrent()
    {
        Daemon.Clear();
        // The torrent is made in the daemon's download folder, so the daemon finds the data
        // complete and PercentDone reaches 1 without any peer.
        var id = Daemon.Add(Daemon.MakeTorrent("done.bin", 200_000, Daemon.Downloads));
        Assert.True(SpinWait.SpinUntil(() => Daemon.Get(id).PercentDone == 1, 10000));
        return id;
    }

    [Fact]
    public void ATorrentTurningToSeedingIsNotifiedOnce()
    {
        var id = SeedingTorrent();
        var host = TestApp.Start();
        Assert.True(LocalNotificationCenter.Current.Enabled);
        Assert.True(host.Until(() => host.Rows().Length == 1));
        // Starting the finished torrent turns it to seeding, which is the change that the refresh
        // notifies.
        Task.Run(() => Daemon.Rpc.TorrentStart([id])).Wait();
        Assert.True(host.Until(() => LocalNotificationCenter.Current.Shown.Count == 1));
        Assert.Contains("[notification] Transmission Manager: Torrent finished - done.bin", host.Screen());

        // A stop and a restart bring the torrent back to seeding, yet no second notification may
        // follow.
        Task.Run(() => Daemon.Rpc.TorrentStop([id])).Wait();
        Assert.True(host.Until(() => host.Rows()[0].EndsWith("\"Paused\"")));
        Task.Run(() => Daemon.Rpc.TorrentStart([id])).Wait();
        Assert.True(host.Until(() => host.Rows()[0].EndsWith("\"Seeding\"")));
        Assert.Single(LocalNotificationCenter.Current.Shown);
    }

    [Fact]
    public void NoNotificationWhenTheyAreOff()
    {
        var id = SeedingTorrent();
        var host = TestApp.Start(settings: s => s.NotificationsEnabled = false);
        Assert.True(host.Until(() => host.Rows().Length == 1));
        Task.Run(() => Daemon.Rpc.TorrentStart([id])).Wait();
        Assert.True(host.Until(() => host.Rows()[0].EndsWith("\"Seeding\"")));
        Assert.Empty(LocalNotificationCenter.Current.Shown);
    }

    /// <summary>A .torrent of one 1 TiB file in 1 GiB pieces: more than this machine's free space.</summary>
    private static string HugeTorrent()
    {
        // One 20-byte hash per piece: 2^40 bytes in 2^30-byte pieces makes 1024 pieces.
        var pieces = new byte[1024 * 20];
        Random.Shared.NextBytes(pieces);
        // The info keys are written in bencode's sorted order: length, name, piece length, pieces.
        var info = System.Text.Encoding.ASCII.GetBytes($"d6:lengthi{1L << 40}e4:name8:huge.bin12:piece lengthi{1 << 30}e6:pieces{pieces.Length}:");
        var path = Path.Combine(Path.GetTempPath(), "huge.torrent");
        File.WriteAllBytes(path, [.. "d4:info"u8, .. info, .. pieces, .. "ee"u8]);
        return path;
    }

    [Fact]
    public void ATorrentLargerThanTheFreeSpaceShowsTheMessageUnlessTheCheckIsOff()
    {
        Daemon.Clear();
        Daemon.Add(HugeTorrent());
        Daemon.Add(Daemon.MakeTorrent("fits.bin", 10_000));
        var host = TestApp.Start();
        Assert.True(host.Until(() => host.Rows().Any(r => r.EndsWith("\"Not enough disk space\""))));
        // Later refreshes must keep the message on the huge torrent alone.
        host.Do("wait 1.5");
        Assert.Contains("\"huge.bin\"", host.Rows().Single(r => r.EndsWith("\"Not enough disk space\"")));

        var unchecked_ = TestApp.Start(settings: s => s.DisableFreeSpaceCheck = true);
        Assert.True(unchecked_.Until(() => unchecked_.Rows().Length == 2));
        // Several refreshes pass with the check off, and none of them may add the message.
        unchecked_.Do("wait 2.5");
        Assert.DoesNotContain(unchecked_.Rows(), r => r.EndsWith("\"Not enough disk space\""));
    }
}
