/*
 * Compares the selected server id with the id of the item being drawn and returns whatever type
 * the binding target asks for: a pink or grey brush, a bool, or a thickness of 2 or 0.
 * GetDefaultValue supplies the unselected value whenever the inputs are unusable.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VelvoTor.Services;

public class ServerSelectionConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Both values must be strings; a null id or a wrong number of values gives the unselected
        // look instead of an error.
        if (values?.Count != 2 || values[0] is not string selectedServerId || values[1] is not string currentServerId)
            return GetDefaultValue(targetType);

        // Ids match ignoring case, so "Eu1" and "eu1" count as selected.
        var isSelected = string.Equals(selectedServerId, currentServerId, StringComparison.OrdinalIgnoreCase);

        // Si c'est pour un pinceau (BorderBrush ou Background)
        if (targetType == typeof(IBrush) || targetType == typeof(Brush))
        {
            return isSelected
                ? new SolidColorBrush(Color.Parse("#ff66cc"), 1.0)  // Rose pour la sélection
                : new SolidColorBrush(Color.Parse("#444"), 1.0);   // Gris par défaut
        }
        
        // Si c'est pour du Boolean
        if (targetType == typeof(bool))
        {
            return isSelected;
        }
        
        // Si c'est pour un Thickness (épaisseur de bordure)
        if (targetType == typeof(Thickness))
        {
            return isSelected ? new Thickness(2) : new Thickness(0);
        }

        return GetDefaultValue(targetType);
    }

    /// <summary>
    /// Any other target type gives null from both this method and Convert.
    /// </summary>
    private static object? GetDefaultValue(Type targetType)
    {
        if (targetType == typeof(IBrush) || targetType == typeof(Brush))
            return new SolidColorBrush(Color.Parse("#444"), 1.0);
        
        if (targetType == typeof(bool))
            return false;
        
        if (targetType == typeof(Thickness))
            return new Thickness(0);
            
        return null;
    }
}
