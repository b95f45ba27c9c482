/*
 * Draws a ring of 27 sectors on a fixed 480 × 480 logical canvas, which is scaled uniformly into
 * the largest centred square of the arranged bounds. Nothing is drawn unless AppEdition.IsPremium
 * is true and the ShellViewModel in DataContext has a LastChart. The control listens to that
 * shell's PropertyChanged and rebuilds everything when Presenter or CurrentYearAnnualFortune
 * changes. Sectors start with chart.Honmei at the top and run clockwise. Each is shaded by the
 * pair group of its RelationMap entry, with a thick outline and a 今年 marker for the current year's
 * shuku and a dot for RokugaiShuku entries. Static helpers turn azimuths and radii into canvas
 * points.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Presentation.Navigation;
using SukuyoPro.Presentation.ViewModels;

namespace SukuyoPro.Desktop.Controls;

public sealed class SankuLifetimeWheelBoard : Control
{
    /// <summary>
    /// All geometry is in logical units before scaling. Cx = Pad + OuterR = 10 + 217 = 227, and Cy
    /// = Pad + TitleH + OuterR = 253, so the ring spans x 10–444 and y 36–470 below the title.
    /// </summary>
    private const double LogicalSize = 480;
    private const double Pad = 10;
    private const double TitleH = 26;
    private const double OuterR = 217;
    /// <summary>
    /// These are ratios of OuterR, so the band runs from radius 217 × 0.55 ≈ 119.4 out to 217.
    /// </summary>
    private const double SectorOuter = 1.0;
    private const double SectorInner = 0.55;
    private static readonly double Cx = 227;
    private static readonly double Cy = 253;

    private readonly Canvas _canvas;
    private readonly ScaleTransform _scale;
    private ShellViewModel? _shell;

    public SankuLifetimeWheelBoard()
    {
        _canvas = new Canvas { Width = LogicalSize, Height = LogicalSize };
        // The 今年 marker sits at 1.09 × OuterR ≈ 236.5; for a sector on the left this reaches about
        // x = −9.5, outside the canvas, so it must not be clipped.
        _canvas.ClipToBounds = false;
        // A RenderTransform scales the drawing without changing layout; ArrangeOverride updates
        // its factors on every pass.
        _scale = new ScaleTransform(1, 1);
        _canvas.RenderTransform = _scale;
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += OnDataContextChanged;
        MinHeight = 380;
    }

    private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribes from the previous shell so it no longer triggers redraws on this control.
        if (_shell is not null)
        {
            _shell.PropertyChanged -= OnShellPropertyChanged;
        }
        _shell = DataContext as ShellViewModel;
        if (_shell is not null)
        {
            _shell.PropertyChanged += OnShellPropertyChanged;
        }
        Redraw();
    }

    private void OnShellPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two property names lead to a redraw; other shell notifications are ignored.
        if (e.PropertyName is nameof(ShellViewModel.Presenter) or nameof(ShellViewModel.CurrentYearAnnualFortune))
        {
            Redraw();
        }
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        // The side is square: 380 when both dimensions are unbounded, the finite one when only one
        // is, otherwise the smaller, and never below MinHeight. For example, 600 × 400 gives 400.
        var side = Math.Max(
            double.IsInfinity(constraint.Width)
                ? (double.IsInfinity(constraint.Height) ? 380 : constraint.Height)
                : (double.IsInfinity(constraint.Height) ? constraint.Width : Math.Min(constraint.Width, constraint.Height)),
            MinHeight);
        _canvas.Measure(new Size(LogicalSize, LogicalSize));
        return new Size(side, side);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        // The 0.0001 floor keeps the scale above zero. For 600 × 400, s = 400, k ≈ 0.833, ox = 100
        // and oy = 0; the scale applies from the canvas origin at (ox, oy), so the scaled square
        // is centred horizontally.
        var s = Math.Max(0.0001, Math.Min(arrangeBounds.Width, arrangeBounds.Height));
        var k = s / LogicalSize;
        _scale.ScaleX = k;
        _scale.ScaleY = k;
        var ox = (arrangeBounds.Width - s) / 2;
        var oy = (arrangeBounds.Height - s) / 2;
        _canvas.Arrange(new Rect(ox, oy, LogicalSize, LogicalSize));
        return arrangeBounds;
    }

    /// <summary>
    /// Looks up the pair name of the relation kind; names not listed fall through to the lightest
    /// default fill.
    /// </summary>
    private static Brush GroupShade(SankuKind kind)
    {
        return ShukuTables.PairNameOf(kind) switch
        {
            "命"   => ChartColors.Accent,
            "栄親" => ChartColors.New("#3D4A52"),
            "友衰" => ChartColors.New("#6B7280"),
            "安壊" => ChartColors.New("#98A2AC"),
            "危成" => ChartColors.New("#C4CBD1"),
            _      => ChartColors.New("#EDEDED"),
        };
    }

    /// <summary>
    /// Lists the same three names that get the first three fills in GroupShade, so those sectors
    /// use white text; the two lists must change together.
    /// </summary>
    private static bool IsDarkGroup(SankuKind kind)
    {
        var name = ShukuTables.PairNameOf(kind);
        return name is "命" or "栄親" or "友衰";
    }

    private void Redraw()
    {
        _canvas.Children.Clear();

        // In editions that are not premium the canvas stays empty after the Clear above.
        if (!AppEdition.IsPremium)
        {
            return;
        }

        var chart = _shell?.LastChart;
        if (chart is null)
        {
            return;
        }

        DrawTitle(chart);

        var rokugaiIds = new HashSet<int>(chart.RokugaiShuku.Select(s => s.Id));
        // Null when no annual fortune or year shuku is available; then no sector is marked
        // current.
        var currentShukuId = _shell?.CurrentYearAnnualFortune?.YearShuku?.Id;

        for (var i = 0; i < 27; i++)
        {
            // Rotates the ids so that i = 0 is the birth shuku, assuming ids 1–27. For Honmei.Id =
            // 25: i = 2 gives (24 + 2) % 27 + 1 = 27, and i = 3 wraps to 1.
            var shukuId = ((chart.Honmei.Id - 1 + i) % 27) + 1;
            var shuku = ShukuTables.Get(shukuId);
            var rel = chart.RelationMap[shukuId];

            // Each sector spans 360 / 27 ≈ 13.33°. Sector 0 starts at −90°, the top; because
            // screen y grows downward, rising angles move clockwise.
            var azFrom = -90 + i * (360.0 / 27);
            var azTo = azFrom + (360.0 / 27);
            var isHonmei = shukuId == chart.Honmei.Id;
            var isCurrent = shukuId == currentShukuId;

            var fill = GroupShade(rel.Kind);
            var outline = SectorOutline(Cx, Cy, OuterR * SectorInner, OuterR * SectorOuter, azFrom, azTo);
            _canvas.Children.Add(BuildFilledPolygon(outline, fill, ChartColors.Grid, 1));
            if (isCurrent)
            {
                // A second, unfilled copy of the outline with a 3-pixel stroke, added after the
                // fill so it draws on top.
                _canvas.Children.Add(BuildFilledPolygon(outline, null, ChartColors.Ink, 3));
            }

            var sectorMid = (azFrom + azTo) / 2.0;
            var textColor = IsDarkGroup(rel.Kind) ? Brushes.White : ChartColors.Ink;

            // A ratio of 0.775 is midway between the band's 0.55 and 1.0. The name sits 5 above
            // that point and the kind label 10 below it.
            var (mx, my) = PointAtRadiusRatio(Cx, Cy, OuterR, 0.775, sectorMid);
            AddCenteredText(shuku.ShortName, mx, my - 5, 13, textColor, FontWeights.Bold);
            // The birth sector is always labelled 命, not with its kind's display name.
            var kindLabel = isHonmei ? "命" : ShukuTables.KindDisplayName(rel.Kind);
            AddCenteredText(kindLabel, mx, my + 10, 11, textColor, FontWeights.Normal);

            if (isCurrent)
            {
                var (cmx, cmy) = PointAtRadiusRatio(Cx, Cy, OuterR, 1.09, sectorMid);
                AddCenteredText("今年", cmx, cmy, 10, ChartColors.Ink, FontWeights.Bold);
            }

            if (rokugaiIds.Contains(shukuId) && !isHonmei)
            {
                // The dot sits near the outer edge at 0.95, clear of the two text lines, and is
                // offset by half its size to centre it.
                var (dx, dy) = PointAtRadiusRatio(Cx, Cy, OuterR, 0.95, sectorMid);
                var dot = new Ellipse { Width = 6, Height = 6, Fill = ChartColors.Ink };
                Canvas.SetLeft(dot, dx - 3);
                Canvas.SetTop(dot, dy - 3);
                _canvas.Children.Add(dot);
            }

            // Only each sector's starting edge gets a spoke; the 27 sectors together cover every
            // boundary.
            var (innerX, innerY) = PointAtRadius(Cx, Cy, OuterR * SectorInner, azFrom);
            var (outerX, outerY) = PointAtRadius(Cx, Cy, OuterR * SectorOuter, azFrom);
            var spoke = new Line
            {
                X1 = innerX, Y1 = innerY, X2 = outerX, Y2 = outerY,
                Stroke = ChartColors.Grid,
                StrokeThickness = 0.6,
            };
            _canvas.Children.Add(spoke);
        }

        // Added after all sectors, so the outer ring and the white-filled inner disc cover sector
        // edges, and the centre text is then placed on the disc.
        _canvas.Children.Add(BuildCircle(OuterR, null, ChartColors.Ink, 1.2));
        _canvas.Children.Add(BuildCircle(OuterR * SectorInner, Brushes.White, ChartColors.Ink, 1.2));
        AddCenteredText("本命宿", Cx, Cy - 8, 11, ChartColors.Muted, FontWeights.Normal);
        AddCenteredText($"{chart.Honmei.ShortName}宿", Cx, Cy + 16, 18, ChartColors.Ink, FontWeights.Bold);
    }

    private void DrawTitle(SukuyoChart chart)
    {
        var title = new TextBlock
        {
            Text = $"生涯円環図 {Trunc(chart.Profile.DisplayName, 10)}様",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = ChartColors.Ink,
        };
        Canvas.SetLeft(title, Pad);
        Canvas.SetTop(title, 6);
        _canvas.Children.Add(title);
    }

    private static IReadOnlyList<(double X, double Y)> SectorOutline(
        double cx, double cy, double innerR, double outerR, double azFromDeg, double azToDeg)
    {
        // Builds an outline from the inner start point, 9 points along the outer arc (arcSteps +
        // 1), and the inner end point. When the polygon closes, the inner edge is a straight
        // chord, which the white inner circle later covers.
        var arcSteps = 8;
        var pts = new List<(double, double)>();

        pts.Add(PointAtRadius(cx, cy, innerR, azFromDeg));
        for (var i = 0; i <= arcSteps; i++)
        {
            var az = azFromDeg + (azToDeg - azFromDeg) * i / arcSteps;
            pts.Add(PointAtRadius(cx, cy, outerR, az));
        }

        pts.Add(PointAtRadius(cx, cy, innerR, azToDeg));
        return pts;
    }

    /// <summary>
    /// Azimuth is in degrees: 0 points right and 90 points down, because canvas y grows downward.
    /// </summary>
    private static (double X, double Y) PointAtRadius(double cx, double cy, double r, double azDeg)
    {
        var a = azDeg * Math.PI / 180.0;
        return (cx + r * Math.Cos(a), cy + r * Math.Sin(a));
    }

    private static (double X, double Y) PointAtRadiusRatio(double cx, double cy, double outerR, double ratio, double azDeg)
    {
        return PointAtRadius(cx, cy, outerR * ratio, azDeg);
    }

    private Path BuildCircle(double r, Brush? fill, Brush stroke, double thickness)
    {
        // Always centred on Cx, Cy; only the radius varies.
        var geometry = new EllipseGeometry(new Point(Cx, Cy), r, r);
        return new Path
        {
            Data = geometry,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = thickness,
        };
    }

    private static Polygon BuildFilledPolygon(
        IReadOnlyList<(double X, double Y)> points, Brush? fill, Brush stroke, double thickness)
    {
        var polygon = new Polygon { Fill = fill, Stroke = stroke, StrokeThickness = thickness, StrokeLineJoin = PenLineJoin.Round };
        foreach (var (x, y) in points)
        {
            polygon.Points.Add(new Point(x, y));
        }

        return polygon;
    }

    private void AddCenteredText(string text, double cx, double cy, double fontSize, Brush foreground, FontWeight weight)
    {
        var tb = new TextBlock
        {
            Text = text,
            FontSize = fontSize,
            Foreground = foreground,
            FontWeight = weight,
            TextAlignment = TextAlignment.Center,
        };
        // Measured with unlimited space so its natural size can place the text's centre exactly at
        // (cx, cy).
        tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = tb.DesiredSize;
        Canvas.SetLeft(tb, cx - (size.Width / 2));
        Canvas.SetTop(tb, cy - (size.Height / 2));
        _canvas.Children.Add(tb);
    }

    /// <summary>
    /// Counts UTF-16 characters; a 12-character name becomes its first 10 plus "…", while 10 or
    /// fewer stay unchanged.
    /// </summary>
    private static string Trunc(string s, int max) => s.Length > max ? s[..max] + "…" : s;
}
