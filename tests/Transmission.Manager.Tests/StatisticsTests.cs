/*
 * Checks the statistics page against a daemon holding two torrents, one paused and one started,
 * and checks that with no server only the message shows.
 */
namespace Transmission.Manager.Tests;

public class StatisticsTests
{
    /// <summary>
    /// Finds the first screen line that holds the quoted field name and returns its second " | "
    /// column without spaces or quotes. A line such as "Total torrents" | "2" gives 2.
    /// </summary>
    private static string Row(string screen, string field) =>
        screen.Split('\n').First(l => l.Contains($"\"{field}\"")).Split(" | ")[1].Trim().Trim('"');

    [Fact]
    public void StatisticsShowTheDaemonsCurrentAndCumulativeValues()
    {
        Daemon.Clear();
        Daemon.Add(Daemon.MakeTorrent("s1.bin", 10_000));
        Daemon.Add(Daemon.MakeTorrent("s2.bin", 10_000), paused: false);
        var host = TestApp.Start();
        host.Go("StatisticsPage");
        var screen = host.Screen();
        // Paused count and session count are read from the daemon itself, because they depend on
        // its state rather than on fixed values.
        var stats = Task.Run(() => Daemon.Rpc.GetSessionStatistics()).Result!;
        Assert.Contains("[list CurrentSessionList]", screen);
        Assert.Contains("[list CumulativeSessionList]", screen);
        Assert.Equal("2", Row(screen, "Total torrents"));
        Assert.Equal(stats.PausedTorrentCount.ToString(), Row(screen, "Paused torrents"));
        Assert.Equal(stats.CurrentStats.SessionCount.ToString(), Row(screen, "Session count"));
        // Counts the indented lines after the cumulative list marker, which are that list's rows,
        // and expects five.
        Assert.Equal(5, screen.Split("[list CumulativeSessionList]")[1].Split('\n').Count(l => l.StartsWith("    ")));
    }

    [Fact]
    public void WithoutServersOnlyTheMessageShows()
    {
        var host = TestApp.Start(withServer: false);
        host.Go("StatisticsPage");
        Assert.Contains("There are not configured servers", host.Screen());
        Assert.DoesNotContain("[list", host.Screen());
    }
}
