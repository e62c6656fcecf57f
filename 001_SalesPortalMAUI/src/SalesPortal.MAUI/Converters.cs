using System.Globalization;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI;

// The converters App.xaml puts in the application's resources; pages reach them by key.

/// <summary>Shows what is hidden while a flag is set (IsBusy → enabled), and back.</summary>
public class InvertBoolConverter : IValueConverter
{
    /// <summary>
    /// Null and any non-bool count as false, so they convert to true. ConvertBack is the same
    /// inversion, so two-way bindings round-trip.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}

/// <summary>A count worth showing: more than zero.</summary>
public class CountToBoolConverter : IValueConverter
{
    /// <summary>
    /// ToDecimal accepts any numeric type and numeric strings in the given culture: 3 → true, 0 →
    /// false, -2 → false, null → false. A non-numeric string throws.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not null && System.Convert.ToDecimal(value, culture) > 0;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A text worth showing: not empty or blank. Messages and notes stay hidden until there is one.</summary>
public class StringToBoolConverter : IValueConverter
{
    /// <summary>
    /// Any value goes through ToString, so a number such as 0 reads as "0" and counts as text worth
    /// showing.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value?.ToString());
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Inside the shop's fence reads as success, outside as a warning.</summary>
public class BoolToGeofenceColorConverter : IValueConverter
{
    /// <summary>
    /// Null counts as outside the fence.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeColors.Get("Success") : ThemeColors.Get("Warning");
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Something there to show (a QR image, a selection).</summary>
public class NotNullToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>An outstanding over the shop's credit limit reads as danger; within it, as ordinary text.</summary>
public class BoolToCreditColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeColors.Get("Danger") : ThemeColors.Get("TextBody");
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A grid column that takes its share only while its content is shown.</summary>
public class BoolToStarConverter : IValueConverter
{
    /// <summary>
    /// A zero width collapses the column while its content is hidden.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? GridLength.Star : new GridLength(0);
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>The chosen one of a set of choice buttons is filled with the brand colour.</summary>
public class BoolToChoiceBackgroundConverter : IValueConverter
{
    /// <summary>
    /// Unchosen buttons are transparent, so whatever is behind them shows through.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? ThemeColors.Get("Brand") : Colors.Transparent;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Text on a chosen choice button is white, on the others the brand colour.</summary>
public class BoolToChoiceTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Colors.White : ThemeColors.Get("Brand");
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
