/*
 * Draws a score chart on a private Canvas that the control hosts as its only visual child,
 * rebuilding every shape from scratch on each redraw. Data comes from a ShellViewModel found in
 * DataContext: Mode "monthly" reads MonthlyRows and draws bars, and any other value reads
 * AnnualRows and draws a line with dots. Observe points a CollectionChanged subscription at
 * whichever collection Mode selects, and it runs again whenever DataContext or Mode changes.
 * Redraw runs on collection changes, resizes and every arrange pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SukuyoPro.Presentation.Models;
using SukuyoPro.Presentation.ViewModels;

namespace SukuyoPro.Desktop.Controls;

public sealed class FortuneGraph : Control
{
    /// <summary>
    /// Sub is drawn just above its point or bar, Label sits in a fixed row below the plot, and
    /// IsCurrent switches both texts, the fill and the dot size to the highlight style.
    /// </summary>
    private sealed record GraphPoint(string Label, string Sub, int Score, bool IsCurrent);

    public FortuneGraph()
    {
        // A Control has no child collection of its own, so the canvas is attached by hand; this
        // pairs with the VisualChildrenCount and GetVisualChild overrides below.
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);

        DataContextChanged += (_, _) => Observe();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 220;
    }

    /// <summary>
    /// Changing Mode calls Observe, so the subscription moves to the other collection before the
    /// redraw.
    /// </summary>
    public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register(
            nameof(Mode),
            typeof(string),
            typeof(FortuneGraph),
            new FrameworkPropertyMetadata("annual", FrameworkPropertyMetadataOptions.AffectsRender,
                (d, _) => ((FortuneGraph)d).Observe()));

    public string Mode
    {
        get => (string)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    private readonly Canvas _canvas = new();
    private ShellViewModel? _shell;
    /// <summary>
    /// Holds the exact collection that was subscribed, so the handler can be removed from that one
    /// even after DataContext or Mode has changed.
    /// </summary>
    private System.Collections.Specialized.INotifyCollectionChanged? _observed;

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        // An unbounded constraint, for example inside a horizontal ScrollViewer, falls back to 640
        // wide or MinHeight tall, so the canvas always gets a finite size.
        var width = double.IsInfinity(constraint.Width) ? 640 : constraint.Width;
        var height = double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height;
        var size = new Size(width, height);
        _canvas.Measure(size);
        return size;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(arrangeBounds));
        // Redraw runs on every arrange, and the SizeChanged handler redraws again, so the shapes
        // track the final size.
        Redraw();
        return arrangeBounds;
    }

    private void Observe()
    {
        // Detaches from the old collection first; otherwise each DataContext or Mode change would
        // add another handler and another redraw per change.
        if (_observed is not null)
        {
            _observed.CollectionChanged -= OnRowsChanged;
        }

        _shell = DataContext as ShellViewModel;
        _observed = _shell is null
            ? null
            : Mode == "monthly" ? _shell.MonthlyRows : _shell.AnnualRows;

        if (_observed is not null)
        {
            _observed.CollectionChanged += OnRowsChanged;
        }

        Redraw();
    }

    private void OnRowsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => Redraw();

    /// <summary>
    /// Builds a fresh array on every call from the collection Mode selects. A leap month gets a 閏
    /// prefix, so leap month 4 is labelled "閏4", while annual rows use DisplayYear as the label.
    /// </summary>
    private IReadOnlyList<GraphPoint> ResolvePoints()
    {
        if (_shell is null)
        {
            return Array.Empty<GraphPoint>();
        }

        return Mode == "monthly"
            ? _shell.MonthlyRows.Select(m => new GraphPoint(
                m.IsLeapMonth ? $"閏{m.LunarMonth}" : $"{m.LunarMonth}",
                m.Symbol,
                m.Score,
                m.IsCurrent)).ToArray()
            : _shell.AnnualRows.Select(a => new GraphPoint(
                a.DisplayYear.ToString(),
                a.Symbol,
                a.Score,
                a.IsCurrent)).ToArray();
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        var points = ResolvePoints();
        // With no shell or no rows, the canvas stays empty after the Clear above.
        if (points.Count == 0)
        {
            return;
        }

        const double padL = 18;
        const double padR = 14;
        const double padT = 18;
        // The large bottom padding leaves room for the label row, which is placed at h - padB +
        // 10.
        const double padB = 54;

        // Before the first layout pass ActualWidth and ActualHeight are 0, so the same fallbacks
        // as in MeasureOverride apply.
        var w = ActualWidth <= 0 ? 640 : ActualWidth;
        var h = ActualHeight <= 0 ? MinHeight : ActualHeight;
        var plotW = w - padL - padR;
        var plotH = h - padT - padB;

        // Score is clamped to 0–100 and inverted, because canvas y grows downward. With h = 220,
        // plotH = 148: a score of 75 gives 18 + 148 × 0.25 = 55, and 130 clamps to the top edge at
        // 18.
        double Y(int score) => padT + plotH * (1 - Math.Clamp(score / 100d, 0, 1));
        // A single point is centred. Otherwise the first and last points sit on the plot edges;
        // for 5 points with w = 640, plotW = 608 and point 1 lands at 18 + 608 / 4 = 170.
        double X(int i) => points.Count == 1
            ? padL + plotW / 2
            : padL + plotW * i / (points.Count - 1);

        // Grid levels use the same mapping as Y, so a score of 66 lies exactly on its line.
        foreach (var level in new[] { 100, 66, 33 })
        {
            var y = padT + plotH * (1 - level / 100d);
            var grid = new Line { X1 = padL, Y1 = y, X2 = w - padR, Y2 = y, Stroke = ChartColors.Grid, StrokeThickness = 1 };
            _canvas.Children.Add(grid);
        }

        if (Mode == "monthly")
        {
            // Each point owns an equal slot, and the bar is the slot minus 8 but at least 8,
            // centred in the slot. For 12 months with plotW = 608, the slot is about 50.7, the bar
            // about 42.7 and the offset 4.
            var slotWidth = plotW / points.Count;
            var barWidth = Math.Max(8, slotWidth - 8);
            for (var i = 0; i < points.Count; i++)
            {
                var pt = points[i];
                var x = padL + (i * slotWidth) + ((slotWidth - barWidth) / 2);
                var y = Y(pt.Score);
                // The bar runs from the score's y down to the plot bottom; the minimum height of 1
                // keeps a score of 0 visible.
                var bar = new Rectangle
                {
                    Width  = barWidth,
                    Height = Math.Max(1, padT + plotH - y),
                    Fill = pt.IsCurrent ? ChartColors.Current : ChartColors.Accent,
                };
                _canvas.Children.Add(Positioned(bar, x, y));
                AddLabel(pt, padL + (i * slotWidth) + (slotWidth / 2), y - 20, h - padB + 10, w);
            }

            return;
        }

        // Canvas children paint in insertion order, so the line is added before the dots and the
        // dots cover its joints.
        var line = new Polyline
        {
            Stroke = ChartColors.Accent,
            StrokeThickness = 2.4,
        };
        for (var i = 0; i < points.Count; i++)
        {
            line.Points.Add(new Point(X(i), Y(points[i].Score)));
        }

        _canvas.Children.Add(line);

        for (var i = 0; i < points.Count; i++)
        {
            var pt = points[i];
            var cx = X(i);
            var cy = Y(pt.Score);
            var dot = new Ellipse
            {
                Width  = pt.IsCurrent ? 13 : 9,
                Height = pt.IsCurrent ? 13 : 9,
                Fill   = pt.IsCurrent ? ChartColors.Current : ChartColors.Accent,
                Stroke = Brushes.White,
                StrokeThickness = 1.5,
            };
            // The offset by half the size centres the dot on the point; the current point's
            // 13-pixel dot stays centred as well.
            _canvas.Children.Add(Positioned(dot, cx - (dot.Width / 2), cy - (dot.Height / 2)));
            AddLabel(pt, cx, cy - 22, h - padB + 10, w);
        }
    }

    /// <summary>
    /// Both texts are measured with unlimited space to get their natural width, then centred on
    /// centerX and clamped to stay between 0 and totalWidth. Sub goes at subY above the point, and
    /// Label goes at the shared labelY row.
    /// </summary>
    private void AddLabel(GraphPoint pt, double centerX, double subY, double labelY, double totalWidth)
    {
        var sub = new TextBlock
        {
            Text = pt.Sub,
            FontSize = 10,
            Foreground = pt.IsCurrent ? ChartColors.Current : ChartColors.Muted,
            FontWeight = pt.IsCurrent ? FontWeights.SemiBold : FontWeights.Normal,
        };
        sub.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        _canvas.Children.Add(Positioned(sub, Math.Clamp(centerX - (sub.DesiredSize.Width / 2), 0, totalWidth - sub.DesiredSize.Width), subY));

        var label = new TextBlock
        {
            Text = pt.Label,
            FontSize = 10,
            Foreground = pt.IsCurrent ? ChartColors.Ink : ChartColors.Muted,
            FontWeight = pt.IsCurrent ? FontWeights.SemiBold : FontWeights.Normal,
        };
        label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        _canvas.Children.Add(Positioned(label, Math.Clamp(centerX - (label.DesiredSize.Width / 2), 0, totalWidth - label.DesiredSize.Width), labelY));
    }

    /// <summary>
    /// Returns the same element so placement and Children.Add fit in one expression.
    /// </summary>
    private static UIElement Positioned(UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        return element;
    }
}
