namespace Transmission.Manager.Common;

/// <summary>
/// An on/off flag to its icon's colour: on is highlighted, off follows the theme.
/// </summary>
public class SpeedLimitConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? Colors.OrangeRed : Application.Current?.RequestedTheme == AppTheme.Dark ? Colors.White : Colors.Black;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
