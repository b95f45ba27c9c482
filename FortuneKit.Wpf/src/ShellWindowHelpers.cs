/*
 * Window helpers for the shell: fit the main window into the screen's work area, and render a
 * window's content to a PNG file without showing it (for screenshots from the command line).
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FortuneKit.Wpf;

public static class ShellWindowHelpers
{
    /// <summary>Sizes the window to at most 1440×920 inside the work area and centres it there.</summary>
    public static void SizeToWorkArea(Window window)
    {
        var area = SystemParameters.WorkArea;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Width = Math.Min(1440, area.Width);
        window.Height = Math.Min(920, area.Height);
        window.Left = area.Left + (area.Width - window.Width) / 2;
        window.Top = area.Top + (area.Height - window.Height) / 2;
    }

    /// <summary>
    /// Lays the window's content out at width×height, lets pending bindings run, and writes it as a
    /// PNG (96 dpi, so one unit is one pixel) over the window's background, else white.
    /// </summary>
    public static void RenderToPng(Window window, string path, double width, double height)
    {
        var element = window.Content as FrameworkElement ?? throw new InvalidOperationException("The window has no content to render.");
        var size = new Size(width, height);
        for (var pass = 0; pass < 2; pass++)
        {
            element.Measure(size);
            element.Arrange(new Rect(size));
            element.UpdateLayout();
            // Bindings and deferred layout run at lower priorities; let them finish before drawing.
            element.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            dc.DrawRectangle(window.Background ?? Brushes.White, null, new Rect(size));
            dc.DrawRectangle(new VisualBrush(element), null, new Rect(size));
        }

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        var full = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        using var stream = File.Create(full);
        encoder.Save(stream);
    }
}
