/*
 * Turns a torrent status code into one of two configurable booleans for binding. Only Stopped
 * yields TrueValue, plus QueuedToDownload when IsResumeNow is set; every other code, including
 * unknown ones, yields FalseValue.
 */
using Transmission.Manager.Models;

namespace Transmission.Manager.Common;

public class TorrentEnableMenuStatusConverter : IValueConverter {

    /// <summary>
    /// Both outputs default to false, so they must be set where the converter is declared; setting
    /// TrueValue false and FalseValue true inverts the result.
    /// </summary>
    public bool TrueValue { get; set; }
    public bool FalseValue { get; set; }
    public bool IsResumeNow { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        switch ((int)value) {
            case (int)TorrentStatus.Stopped:
                return TrueValue;

            case (int)TorrentStatus.QueuedToCheckFiles:
                return FalseValue;

            case (int)TorrentStatus.CheckingFiles:
                return FalseValue;

            case (int)TorrentStatus.QueuedToDownload:
                // With IsResumeNow set, a queued download is treated like a stopped torrent, so
                // status 3 yields TrueValue.
                return IsResumeNow ? TrueValue : FalseValue;

            case (int)TorrentStatus.Downloading:
                return FalseValue;

            case (int)TorrentStatus.QueuedToSeed:
                return FalseValue;

            case (int)TorrentStatus.Seeding:
                return FalseValue;

            default:
                return FalseValue;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }

}
