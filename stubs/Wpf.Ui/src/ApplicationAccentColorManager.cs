/*
 * A stand-in for WPF-UI written for this project: the application theme kind the program passes
 * and the accent colour manager. Apply writes the accent colour and its brush into the
 * application's resources, where markup reads them with DynamicResource.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Light
}

public static class ApplicationAccentColorManager
{
    /// <summary>
    /// Sets SystemAccentColor and SystemAccentColorBrush. The theme and the two flags (the
    /// system's glass and accent colours) are not read by this stand-in: the given colour is used.
    /// </summary>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme = ApplicationTheme.Light, bool systemGlassColor = false, bool systemAccentColor = false)
    {
        var resources = System.Windows.Application.Current?.Resources;
        if (resources is null) return;

        resources["SystemAccentColor"] = systemAccent;
        var brush = new SolidColorBrush(systemAccent);
        brush.Freeze();
        resources["SystemAccentColorBrush"] = brush;
    }
}
