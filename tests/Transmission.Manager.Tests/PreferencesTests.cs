/*
 * Drives the app's preferences page against the test daemon and checks what reaches the daemon's
 * session. Each test runs inside Restoring, which reads the session first and writes the touched
 * settings back afterwards, so one test's saved changes do not leak into the next. The tests cover
 * showing and saving settings, start-when-added for torrents the app adds, fetching a blocklist
 * from a one-shot local HTTP server, and refusing a relative download folder.
 */
using System.Net;
using System.Net.Sockets;
using Transmission.API.Models;

namespace Transmission.Manager.Tests;

public class PreferencesTests
{
    /// <summary>Runs the test, then puts back the daemon's settings that the page may change.</summary>
    private static void Restoring(Action test)
    {
        // The snapshot is taken before the test touches anything, and the finally block writes it
        // back even when an assertion fails.
        var before = Daemon.Session();
        try { test(); }
        finally
        {
            // The blocklist is always left switched off, whatever its state was before.
            Daemon.SetSession(new SessionSettings
            {
                DownloadDirectory = before.DownloadDirectory, SpeedLimitDown = before.SpeedLimitDown,
                SpeedLimitDownEnabled = before.SpeedLimitDownEnabled, Encryption = before.Encryption,
                AlternativeSpeedTimeDay = before.AlternativeSpeedTimeDay, AlternativeSpeedTimeBegin = before.AlternativeSpeedTimeBegin,
                BlocklistEnabled = false, BlocklistUrl = before.BlocklistUrl
            });
        }
    }

    [Fact]
    public void PageShowsTheDaemonsSettingsAndSavesTheChanges() => Restoring(() =>
    {
        var host = TestApp.Start();
        host.Go("PreferencesPage");
        var session = Daemon.Session();
        Assert.Contains("[entry DownloadToEntry] " + session.DownloadDirectory, host.Screen());
        Assert.Contains("[entry PeerPortEntry] " + session.PeerPort, host.Screen());
        Assert.Contains("[picker EncryptionPicker] Prefer encryption", host.Screen());

        var folder = Path.Combine(Daemon.Dir, "elsewhere");
        host.Do("set DownloadToEntry " + folder);
        host.Do("set DownloadLimitEntry 250");
        host.Do("set DownloadLimitSwitch on");
        host.Do("set EncryptionPicker Require encryption");
        host.Do("set DaysPicker Weekends");
        host.Do("set FromTimePicker 07:30");
        host.Do("tap SaveButton");
        Assert.Contains("Message \"Success\"", host.Screen());

        session = Daemon.Session();
        // "required" is the daemon's value for Require encryption, and 450 is 07:30 as minutes
        // after midnight, 7 × 60 + 30.
        Assert.Equal((folder, 250, true, "required", 65, 450),
            (session.DownloadDirectory, session.SpeedLimitDown, session.SpeedLimitDownEnabled, session.Encryption,
             session.AlternativeSpeedTimeDay, session.AlternativeSpeedTimeBegin));
        // Leaving the page and coming back reloads it from the daemon, so the pickers show what
        // was saved rather than what was typed.
        host.Go("SettingsPage");
        host.Go("PreferencesPage");
        Assert.Contains("[picker DaysPicker] Weekends", host.Screen());
        Assert.Contains("[time FromTimePicker] 07:30", host.Screen());

        host.Do("tap PortTestButton");
        Assert.Contains("PortTestLabel \"Port is closed\"", host.Screen());
    });

    [Fact]
    public void StartWhenAddedIsKeptForTheTorrentsTheAppAdds() => Restoring(() =>
    {
        Daemon.Clear();
        var host = TestApp.Start();
        host.Go("PreferencesPage");
        host.Do("set StartWhenAddedSwitch on");
        host.Do("tap SaveButton");
        host.Go("TorrentsPage");
        host.Do("tap AddTorrentButton");
        // The first answer picks adding by address, and the second gives the magnet link.
        host.Do("answer Address");
        host.Do("answer " + Daemon.Magnet("started"));
        // Status 0 is a stopped torrent, so any other status shows that the torrent was started
        // when it was added.
        Assert.True(SpinWait.SpinUntil(() => Daemon.Torrents().Single().Status != 0, 15000));
    });

    [Fact]
    public void BlocklistUpdateFetchesTheListAndShowsItsRuleCount() => Restoring(() =>
    {
        // Port 0 lets the system pick a free port, which is read back below to build the list's
        // address.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var serve = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            // The request is read once and not parsed, and the server answers only this one
            // request.
            await stream.ReadAsync(new byte[4096]);
            // Three lines give three rules, which is the count the label must show.
            var body = "one:1.2.3.0-1.2.3.255\ntwo:5.6.7.0-5.6.7.255\nthree:9.9.9.9-9.9.9.9\n"u8.ToArray();
            await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
            await stream.WriteAsync(body);
        });
        var host = TestApp.Start();
        host.Go("PreferencesPage");
        host.Do("set BlocklistSwitch on");
        host.Do($"set BlocklistUrlEntry http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/list.txt");
        host.Do("tap SaveButton");
        host.Do("tap BlocklistUpdateButton");
        Assert.True(host.Until(() => host.Screen().Contains("BlocklistLabel \"Rules in blocklist: 3\"")));
        // Waiting on the server task makes any exception inside it fail the test.
        serve.Wait();
        listener.Stop();
    });

    [Fact]
    public void ADownloadFolderThatIsNotAbsoluteIsRefused() => Restoring(() =>
    {
        var host = TestApp.Start();
        host.Go("PreferencesPage");
        var before = Daemon.Session().DownloadDirectory;
        host.Do("set DownloadToEntry relative/folder");
        host.Do("tap SaveButton");
        Assert.Contains("Message \"Error\"", host.Screen());
        // The refused folder never reaches the daemon.
        Assert.Equal(before, Daemon.Session().DownloadDirectory);
    });
}
