using Transmission.Manager.Models;

namespace Transmission.Manager.Common;

/// <summary>
/// A torrent's status to its status button's glyph: pause for the states the button stops (waiting to
/// download, downloading), play for every other.
/// </summary>
public class TorrentSymbolConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (int)value is (int)TorrentStatus.QueuedToDownload or (int)TorrentStatus.Downloading ? "\uE769" : "\uE768";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
