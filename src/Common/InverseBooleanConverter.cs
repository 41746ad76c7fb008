/*
 * Negates a boolean binding value; Convert turns null into true, while ConvertBack returns null
 * for null or non-bool input.
 */
namespace Transmission.Manager.Common;

public class InverseBooleanConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        !(bool?)value ?? true;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        !(value as bool?);
}
