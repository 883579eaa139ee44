using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace PelvizaBaseControls;

internal static class ConverterParameter
{
    /// <summary>The converter parameter as a number (XAML gives it as text), or fallback.</summary>
    public static double ToDouble(object? parameter, double fallback) =>
        parameter != null && Tools.ValueToDouble(parameter, out double value) ? value : fallback;
}

/// <summary>
/// Line thickness from a visibility flag: true gives the parameter (default 1), false gives 0,
/// which hides the line.
/// </summary>
public class ThicknessConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        double thickness = value is true ? ConverterParameter.ToDouble(parameter, 1) : 0;
        return targetType == typeof(int) ? (int)Math.Round(thickness) : thickness;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}

/// <summary>
/// Rounds a number to the number of decimals given as parameter (default 0), both ways.
/// </summary>
public class RoundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null || !Tools.ValueToDouble(value, out double number))
            return value;
        int digits = Math.Clamp((int)ConverterParameter.ToDouble(parameter, 0), 0, 15);
        return Math.Round(number, digits);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Convert(value, targetType, parameter, culture);
}

/// <summary>
/// Joins the text values with the parameter (default a space) as separator; values that are not
/// text, or are empty, are left out.
/// </summary>
public class TextArrayConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        string.Join(parameter as string ?? " ", values.OfType<string>().Where(s => s.Length > 0));
}

/// <summary>
/// The same colour with its opacity multiplied by the parameter, in percent (default 50).
/// </summary>
public class ColorOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Color source)
            return AvaloniaProperty.UnsetValue;
        double percent = Math.Clamp(ConverterParameter.ToDouble(parameter, 50), 0, 100);
        return Color.FromArgb((byte)Math.Round(source.A * percent / 100), source.R, source.G, source.B);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}

/// <summary>
/// A frequency in Hz as text in the unit given by the parameter (the unit's size in Hz, e.g. "1e6" for MHz).
/// </summary>
public class ValueFrequencyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null || !Tools.ValueToDouble(value, out double frequency))
            return "";
        double unit = ConverterParameter.ToDouble(parameter, 1);
        return (frequency / (unit == 0 ? 1 : unit)).ToString("0.######", culture);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}

/// <summary>
/// A readable text colour for a fill brush: black on light colours, white on dark ones.
/// </summary>
public class ColorTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not ISolidColorBrush { Color: var fill })
            return Brushes.Black;
        double luminance = (0.299 * fill.R + 0.587 * fill.G + 0.114 * fill.B) / 255;
        return luminance > 0.5 ? Brushes.Black : Brushes.White;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        BindingOperations.DoNothing;
}
