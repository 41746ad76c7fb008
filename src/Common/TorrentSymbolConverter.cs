using Transmission.Manager.Models;

namespace Transmission.Manager.Common;

/// <summary>
/// A torrent's status to its status button's glyph: pause for the states the button stops, play for every other.
/// </summary>
public class TorrentSymbolConverter : IValueConverter {
    /// <summary>The states the status button stops: waiting to download or seed, downloading, seeding.</summary>
    public static bool IsRunning(int status) =>
        status is (int)TorrentStatus.QueuedToDownload or (int)TorrentStatus.Downloading or (int)TorrentStatus.QueuedToSeed or (int)TorrentStatus.Seeding;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        IsRunning((int)value) ? "\uE769" : "\uE768";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
