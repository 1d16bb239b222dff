using System.Globalization;
using System.Windows.Data;

namespace Calritix.Backup.Platform.Ui.Converters;

/// <summary>
/// XAML value converter that inverts a Boolean in both directions; non-Boolean
/// values convert to true.
/// </summary>
public sealed class InverseBooleanConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not a bool, including null, converts to true in both directions.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool boolean ? !boolean : true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool boolean ? !boolean : true;
    }
}
