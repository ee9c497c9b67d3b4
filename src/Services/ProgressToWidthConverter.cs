/*
 * Turns a 0–100 percentage into a pixel width for a bound bar, with the maximum width passed as a
 * string converter parameter.
 */
using System;
using Avalonia.Data.Converters;
using System.Globalization;

namespace VelvoTor.Services;

public class ProgressToWidthConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // With 40 and parameter "200" the width is 80, and 150 is clamped to 200; a value that is
        // not a double, or a parameter that does not parse, gives 0.0.
        if (value is double progress && parameter is string maxWidthStr && double.TryParse(maxWidthStr, out double maxWidth))
        {
            // Convertir le pourcentage en largeur réelle
            // value = pourcentage (0-100), parameter = largeur max
            return Math.Max(0, Math.Min(maxWidth, (progress / 100.0) * maxWidth));
        }
        return 0.0;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
