using System.Globalization;

namespace SolleNix.App.Converters;

public partial class BrushKeyConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// The brush that the application's resources hold under the given key (such as
    /// SectionEntry.GetAccentColorKey gives); nothing for an unknown key.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string key ? System.Windows.Application.Current?.TryFindResource(key) : null;

    /// <summary>
    /// Only one-way bindings are supported; writing back always throws.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
