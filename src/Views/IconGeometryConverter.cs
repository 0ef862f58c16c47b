/*
 * Looks up an application resource by a bound string key, for showing icons by name, one way only.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace Renmevia.Desktop.Views;

/// <summary>Turns a row's `IconKey` into the geometry resource of that key.</summary>
public sealed class IconGeometryConverter : IValueConverter
{
    /// <summary>
    /// Anything but a string, or a key with no resource, gives null instead of throwing; a running
    /// Application is required.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string key && Application.Current!.TryGetResource(key, null, out var geometry) ? geometry : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
