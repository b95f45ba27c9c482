/*
 * The framework's look for a WPF app: a Japanese UI font and spaced buttons, put into the
 * application's resources. IsActive tells the app the skin is in place, so it may lay its accent
 * colour over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FortuneKit.Wpf;

public static class FortuneSkin
{
    /// <summary>The font windows use through {DynamicResource FortuneFontFamily}.</summary>
    public const string FontFamilyKey = "FortuneFontFamily";

    public static bool IsActive { get; private set; }

    public static void Apply(System.Windows.Application app)
    {
        var resources = app.Resources;
        resources[FontFamilyKey] = new FontFamily("Yu Gothic UI, Meiryo UI, Meiryo, MS UI Gothic");
        resources[typeof(Button)] = Spaced(typeof(Button), new Thickness(0, 2, 6, 2), new Thickness(10, 3, 10, 3));
        IsActive = true;
    }

    private static Style Spaced(Type target, Thickness margin, Thickness padding)
    {
        var style = new Style(target);
        style.Setters.Add(new Setter(FrameworkElement.MarginProperty, margin));
        style.Setters.Add(new Setter(Control.PaddingProperty, padding));
        return style;
    }
}
