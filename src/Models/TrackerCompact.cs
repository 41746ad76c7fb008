using Transmission.Manager.Helpers;
using Strings = Transmission.Manager.Resources.Strings.Resources;

namespace Transmission.Manager.Models;

/// <summary>
/// One tracker of a torrent, as the details page shows it: its tier and host, the last announce and scrape,
/// and the counts the tracker reported.
/// </summary>
public class TrackerCompact(int tier, string host, long lastAnnounceTime, string lastAnnounceResult, int lastAnnouncePeerCount,
    long nextAnnounceTime, long lastScrapeTime, string lastScrapeResult, int seederCount, int leecherCount, int downloadCount) {
    public string TierHost { get; } = "Tier " + (tier + 1) + ": " + host;
    public string Announce { get; } = Strings.LastAnnounce + ": " + FormatTime(lastAnnounceTime) + " " + lastAnnounceResult
        + " (" + Strings.Got + " " + lastAnnouncePeerCount + " " + Strings.Peers.ToLower() + "), "
        + Strings.NextAnnounce + ": " + FormatTime(nextAnnounceTime);
    public string Scrape { get; } = Strings.LastScrape + ": " + FormatTime(lastScrapeTime) + " " + lastScrapeResult;
    public string SeederCount { get; } = Strings.Seeders + ": " + seederCount;
    public string LeecherCount { get; } = Strings.Leechers + ": " + leecherCount;
    public string DownloadCount { get; } = Strings.Downloads + ": " + downloadCount;

    private static string FormatTime(long unixTime) =>
        unixTime > 0 ? Functions.ConvertFromUnixTimestamp(unixTime).ToString("G") : Strings.None;
}
