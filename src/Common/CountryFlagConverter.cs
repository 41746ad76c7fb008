namespace Transmission.Manager.Common;

/// <summary>
/// A country code to its flag image ("de" gives de.png); no code, no image.
/// </summary>
public class CountryFlagConverter : IValueConverter {
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is string { Length: > 0 } code ? ImageSource.FromFile(code.ToLowerInvariant() + ".png") : null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException();
    }
}
