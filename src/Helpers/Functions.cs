using System.Net.Http;
using System.Text.Json;
using Transmission.Manager.Models;
using Strings = Transmission.Manager.Resources.Strings.Resources;

namespace Transmission.Manager.Helpers;

public static class Functions {
    private static readonly string[] SizeUnits = ["B", "KB", "MB", "GB", "TB", "PB"];

    /// <summary>
    /// Where the geo-IP web service answers; the GEOIP_URL environment variable points the app at another.
    /// </summary>
    private static readonly string GeoIpUrl = Environment.GetEnvironmentVariable("GEOIP_URL") ?? "http://127.0.0.1:8765";

    private static readonly HttpClient GeoIpClient = new() { Timeout = TimeSpan.FromSeconds(5) };

    /// <summary>
    /// Bytes in the largest unit that keeps the number at 1 or more, with two decimals: 1536 gives "1.50 KB".
    /// </summary>
    public static string HumanReadableSize(this long size) {
        double value = size;
        int unit = 0;
        while (Math.Abs(value) >= 1024 && unit < SizeUnits.Length - 1) {
            value /= 1024;
            unit++;
        }
        return value.ToString(unit == 0 ? "N0" : "N2") + " " + SizeUnits[unit];
    }

    public static string TorrentStatusToName(this int status) {
        return (TorrentStatus)status switch {
            TorrentStatus.Error => Strings.Error,
            TorrentStatus.Stopped => Strings.Paused,
            TorrentStatus.QueuedToCheckFiles => Strings.QueuedToCheckFiles,
            TorrentStatus.CheckingFiles => Strings.VerifyingLocalData,
            TorrentStatus.QueuedToDownload => Strings.QueuedToDownload,
            TorrentStatus.Downloading => Strings.Downloading,
            TorrentStatus.QueuedToSeed => Strings.QueuedToSeed,
            TorrentStatus.Seeding => Strings.Seeding,
            _ => Strings.StatusUnknown
        };
    }

    /// <summary>
    /// The whole days, hours, minutes and seconds of a span, leaving out the leading zero parts.
    /// </summary>
    public static string ConvertTimeSpanToRemaining(TimeSpan span) {
        var parts = new List<string>();
        if (span.Days > 0) parts.Add(span.Days + " " + Strings.Days.ToLower());
        if (span.Days > 0 || span.Hours > 0) parts.Add(span.Hours + " " + Strings.Hours.ToLower());
        if (span.TotalMinutes >= 1) parts.Add(span.Minutes + " " + Strings.Minutes.ToLower());
        parts.Add(span.Seconds + " " + Strings.Seconds.ToLower());
        return string.Join(" ", parts);
    }

    public static DateTime ConvertFromUnixTimestamp(long timestamp) {
        return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
    }

    /// <summary>
    /// The country code of an address from the geo-IP web service; "" when it has none or does not answer.
    /// </summary>
    public static async Task<string> GetCountryFromIP(string address) {
        try {
            var reply = await GeoIpClient.GetStringAsync(GeoIpUrl + "/json/" + Uri.EscapeDataString(address) + "?fields=countryCode");
            return JsonDocument.Parse(reply).RootElement.GetProperty("countryCode").GetString() ?? "";
        }
        catch (Exception) {
            return "";
        }
    }
}
