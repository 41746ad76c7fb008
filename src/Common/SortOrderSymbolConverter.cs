namespace Transmission.Manager.Common;

/// <summary>
/// The reverse-order flag to the sort button's arrow: up for ascending, down for reversed.
/// </summary>
public class SortOrderSymbolConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? "\uE74B" : "\uE74A";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
