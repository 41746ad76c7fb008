using Transmission.Manager.Models;

namespace Transmission.Manager.Common;

/// <summary>
/// A file's priority to whether the button that sets Priority is enabled: only while the file has another one.
/// </summary>
public class FilePriorityEnabledConverter : IValueConverter {
    public TorrentFilePriority Priority { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (int)value != (int)Priority;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
