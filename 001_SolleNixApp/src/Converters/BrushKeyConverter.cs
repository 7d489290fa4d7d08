using System.Globalization;

namespace SolleNix.App.Converters;

public partial class BrushKeyConverter : System.Windows.Data.IValueConverter
{
    /// <summary>
    /// Only one-way bindings are supported; writing back always throws.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
