/*
 * Defines a fixed set of named solid-colour brushes, parsed once from hex strings when the class
 * is first used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Desktop.Controls;

internal static class ChartColors
{
    /// <summary>
    /// The null-forgiving operator only silences the compiler; an unreadable string throws during
    /// type initialisation.
    /// </summary>
    public static Brush New(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex)!);

    public static readonly Brush Ink = New("#1A1410");
    public static readonly Brush Muted = New("#555555");
    public static readonly Brush Grid = New("#CCCCCC");
    public static readonly Brush Accent = New("#1F2A30");
    public static readonly Brush AccentSoft = New("#F2F2F2");
    public static readonly Brush Shade = New("#E8E8E8");
    public static readonly Brush Current = New("#C0392B");
}
