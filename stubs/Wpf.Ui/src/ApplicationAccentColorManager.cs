/*
 * A stand-in for WPF-UI written for this project: the application theme kinds and the accent
 * colour manager. Apply writes the accent colour, three shades of it and their brushes into the
 * application's resources, where markup reads them with DynamicResource.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Unknown,
    Dark,
    Light,
    HighContrast
}

public static class ApplicationAccentColorManager
{
    /// <summary>
    /// Sets SystemAccentColor and its Primary/Secondary/Tertiary shades (darker for a light theme,
    /// lighter for a dark one), each also as a "...Brush" resource. The two flags ask for the
    /// system's glass and accent colours, which this stand-in does not read: the given colour is used.
    /// </summary>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light, bool systemGlassColor = false, bool systemAccentColor = false)
    {
        var resources = System.Windows.Application.Current?.Resources;
        if (resources is null) return;

        var step = applicationTheme == ApplicationTheme.Dark ? 0.15 : -0.15;
        Set(resources, "SystemAccentColor", systemAccent);
        Set(resources, "SystemAccentColorPrimary", Shade(systemAccent, step));
        Set(resources, "SystemAccentColorSecondary", Shade(systemAccent, step * 2));
        Set(resources, "SystemAccentColorTertiary", Shade(systemAccent, step * 3));
    }

    private static void Set(ResourceDictionary resources, string key, Color color)
    {
        resources[key] = color;
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        resources[key + "Brush"] = brush;
    }

    /// <summary>Moves each channel toward white (positive amount) or black (negative).</summary>
    private static Color Shade(Color c, double amount)
    {
        byte Move(byte v) => (byte)Math.Clamp(amount >= 0 ? v + (255 - v) * amount : v * (1 + amount), 0, 255);
        return Color.FromArgb(c.A, Move(c.R), Move(c.G), Move(c.B));
    }
}
