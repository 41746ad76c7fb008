/*
 * Maps a torrent status, received as its integer code, to a display color for one-way binding;
 * unlisted codes fall through to one shared color.
 */
using Transmission.Manager.Models;

namespace Transmission.Manager.Common;

public class TorrentColorConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        // A null value makes this cast throw; each case compares against the enum member's integer
        // value.
        switch ((int)value) {
            case (int)TorrentStatus.Error:
                return Colors.Red;

            case (int)TorrentStatus.Stopped:
                return Colors.Gray;

            case (int)TorrentStatus.QueuedToCheckFiles:
                return Colors.LightYellow;

            case (int)TorrentStatus.CheckingFiles:
                return Colors.Yellow;

            case (int)TorrentStatus.QueuedToSeed:
                return Colors.Green;

            case (int)TorrentStatus.Seeding:
                return Colors.LimeGreen;

            // Any other code, such as QueuedToDownload (3) or Downloading (4), is shown sky blue.
            default:
                return Colors.SkyBlue;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }

}
