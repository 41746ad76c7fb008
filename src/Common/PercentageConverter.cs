namespace Transmission.Manager.Common;

/// <summary>
/// A percentage (0 to 100) to the 0 to 1 a progress bar takes.
/// </summary>
public class PercentageConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        System.Convert.ToDouble(value) / 100;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
