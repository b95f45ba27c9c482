/*
 * Builds the WPF element tree for one social-media card at a given pixel size, either from a
 * template's content or from a prepared week card. Both entry points take the same steps: they
 * choose background, main and secondary brushes from the theme and make a two-row grid. They put
 * the template's stack panel into a uniformly scaled Viewbox in the top row and the practitioner
 * footer in the auto-sized bottom row. Sizes, margins and font sizes are fractions of the card
 * width or height, so one layout serves square and tall cards. The returned element is not hosted
 * anywhere, so the caller must measure, arrange and render it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SukuyoPro.Application.Operations;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using FortuneKit.Application.Operations;

namespace SukuyoPro.Desktop.Rendering;

public static class SnsCardElementBuilder
{
    /// <summary>
    /// Picks the body by template kind and asks SnsContentBuilder for that template's data; only
    /// the monthly template uses the reference chart. Any other kind gets an empty TextBlock, so
    /// the card shows only background and footer.
    /// </summary>
    public static FrameworkElement Build(
        ISukuyoCalculationEngine engine,
        SukuyoChart referenceChart,
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardColorThemeKind theme,
        PractitionerProfile profile,
        double width,
        double height)
    {
        var (bg, fg, muted) = ThemeColors(theme);
        // Padding is 7% of the width: a 1080 px card gets 75.6 px. The same value goes to the
        // footer, so content and footer edges line up.
        var pad = width * 0.07;

        var root = new Grid
        {
            Width = width,
            Height = height,
            Background = bg
        };
        // Row 0 gets whatever height is left after row 1, which sizes to the footer's own content.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        FrameworkElement contentElement = template switch
        {
            SnsCardTemplateKind.TodayShuku => BuildTodayShuku(SnsContentBuilder.BuildTodayShuku(engine, date), fg, muted, width, height),
            SnsCardTemplateKind.MonthlyRyohan => BuildMonthlyRyohan(SnsContentBuilder.BuildMonthlyRyohan(engine, referenceChart, date), fg, muted, width, height),
            SnsCardTemplateKind.ShukuIntro => BuildShukuIntro(SnsContentBuilder.BuildShukuIntro(date), fg, muted, width, height),
            _ => new TextBlock()
        };
        // The content box is the width minus both paddings by 78% of the height: 928.8×842.4 for a
        // 1080×1080 card, 928.8×1497.6 for 1080×1920.
        var content = WrapInViewbox(
            contentElement,
            width - pad * 2,
            height * 0.78);
        // The bottom margin is only 40% of the padding, so the body sits close to the footer's
        // rule.
        content.Margin = new Thickness(pad, pad, pad, pad * 0.4);
        Grid.SetRow(content, 0);
        root.Children.Add(content);

        var footer = BuildFooter(profile, fg, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// Same layout as Build, but the caller supplies the week data already built instead of the
    /// engine being queried here.
    /// </summary>
    public static FrameworkElement BuildWeek(
        SnsWeekShukuCard card,
        SnsCardColorThemeKind theme,
        PractitionerProfile profile,
        double width,
        double height)
    {
        var (bg, fg, muted) = ThemeColors(theme);
        var pad = width * 0.07;

        var root = new Grid { Width = width, Height = height, Background = bg };
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var content = WrapInViewbox(BuildWeekShuku(card, fg, muted, width, height), width - pad * 2, height * 0.78);
        content.Margin = new Thickness(pad, pad, pad, pad * 0.4);
        Grid.SetRow(content, 0);
        root.Children.Add(content);

        var footer = BuildFooter(profile, fg, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);
        return root;
    }

    /// <summary>
    /// Fixing the inner width to the box width makes wrapping text break at that width. Because the
    /// width ratio is then 1, the uniform scale is never above 1: a body whose natural height is
    /// 1000 in an 842.4 box is scaled by 0.8424, and a short body keeps its natural size.
    /// </summary>
    private static Viewbox WrapInViewbox(FrameworkElement inner, double availableWidth, double availableHeight)
    {
        inner.Width = availableWidth;
        return new Viewbox
        {
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.Both,
            Width = availableWidth,
            Height = availableHeight,
            Child = inner
        };
    }

    /// <summary>
    /// Returns background, main-text and secondary-text brushes. Navy takes its background from the
    /// default branding accent colour, Kinari a paper tone, and any theme without its own case gets a
    /// white background with dark text.
    /// </summary>
    private static (Brush bg, Brush fg, Brush muted) ThemeColors(SnsCardColorThemeKind theme) => theme switch
    {
        SnsCardColorThemeKind.Navy =>
            (Brush(SukuyoBranding.DefaultProfile.AccentColorHex), Brushes.White, Brush(185, 194, 208)),
        SnsCardColorThemeKind.Kinari =>
            (Brush(243, 235, 221), Brush(31, 36, 48), Brush(124, 115, 99)),
        _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128))
    };

    private static SolidColorBrush Brush(byte r, byte g, byte b)
        => new(Color.FromRgb(r, g, b));

    /// <summary>
    /// ColorConverter throws on a string it cannot read as a colour, so a bad accent value fails
    /// when the Navy theme is built.
    /// </summary>
    private static SolidColorBrush Brush(string hex)
        => new((Color)ColorConverter.ConvertFromString(hex));

    private static FrameworkElement BuildTodayShuku(SnsTodayShukuCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new System.Windows.Controls.StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        // Font sizes and spacing follow the card size: at 1080 px wide this heading is about 45 px
        // and the mansion name below about 92 px.
        panel.Children.Add(Text($"{card.Date:yyyy年M月d日}の宿と過ごし方", width * 0.042, muted, TextAlignment.Center));
        panel.Children.Add(Text($"{card.ShukuName}（{card.ShukuShortName}）", width * 0.085, fg, TextAlignment.Center, bold: true,
            margin: new Thickness(0, height * 0.03, 0, 0)));
        // With an empty special-day label the line is the group name alone; otherwise the two are
        // joined with a middle dot.
        var groupLine = card.SpecialDayLabel.Length == 0
            ? card.GroupName
            : $"{card.GroupName}・{card.SpecialDayLabel}";
        panel.Children.Add(Text(groupLine, width * 0.05, fg, TextAlignment.Center, bold: true,
            margin: new Thickness(0, height * 0.02, 0, 0)));
        panel.Children.Add(Text($"キーワード：{card.Keywords}", width * 0.036, fg, TextAlignment.Center,
            wrap: true, margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text(card.ShortSummary, width * 0.036, fg, TextAlignment.Center,
            wrap: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        return panel;
    }

    private static FrameworkElement BuildMonthlyRyohan(SnsMonthlyRyohanCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new System.Windows.Controls.StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        panel.Children.Add(Text("今月の凌犯・特殊日", width * 0.06, fg, TextAlignment.Center, bold: true));
        panel.Children.Add(Text($"{card.MonthStart:yyyy年M月}", width * 0.04, muted, TextAlignment.Center,
            margin: new Thickness(0, height * 0.01, 0, height * 0.03)));

        panel.Children.Add(Text("凌犯期間", width * 0.032, muted, TextAlignment.Left));
        // An empty list still gets a "none this month" line, so the section heading is never left
        // on its own.
        if (card.RyohanPeriods.Count == 0)
        {
            panel.Children.Add(Text("今月は該当なし", width * 0.036, fg, TextAlignment.Left,
                margin: new Thickness(0, height * 0.005, 0, height * 0.02)));
        }
        else
        {
            // Each period is a start and end date pair shown as month/day, listed in the card's
            // order.
            foreach (var (start, end) in card.RyohanPeriods)
            {
                panel.Children.Add(Text($"{start:M/d}〜{end:M/d}", width * 0.038, fg, TextAlignment.Left, bold: true,
                    margin: new Thickness(0, height * 0.005, 0, 0)));
            }
        }

        panel.Children.Add(Text("特殊日（甘露日・金剛峯日・羅刹日）", width * 0.032, muted, TextAlignment.Left,
            margin: new Thickness(0, height * 0.03, 0, 0)));
        if (card.SpecialDays.Count == 0)
        {
            panel.Children.Add(Text("今月は該当なし", width * 0.036, fg, TextAlignment.Left,
                margin: new Thickness(0, height * 0.005, 0, 0)));
        }
        else
        {
            foreach (var entry in card.SpecialDays)
            {
                panel.Children.Add(Text($"{entry.Date:M/d}（{entry.ShukuShortName}宿）{entry.Label}",
                    width * 0.034, fg, TextAlignment.Left,
                    margin: new Thickness(0, height * 0.004, 0, 0)));
            }
        }

        return panel;
    }

    private static FrameworkElement BuildShukuIntro(SnsShukuIntroCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new System.Windows.Controls.StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        panel.Children.Add(Text("27宿の紹介", width * 0.05, muted, TextAlignment.Center));
        panel.Children.Add(Text($"{card.ShukuName}（{card.ShukuShortName}）", width * 0.09, fg, TextAlignment.Center, bold: true,
            margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text($"{card.Kana}・{card.Sanskrit}", width * 0.032, muted, TextAlignment.Center,
            margin: new Thickness(0, height * 0.01, 0, 0)));
        panel.Children.Add(Text($"{card.GroupName}・{card.Shijin}", width * 0.042, fg, TextAlignment.Center, bold: true,
            margin: new Thickness(0, height * 0.03, 0, 0)));
        panel.Children.Add(Text($"キーワード：{card.Keywords}", width * 0.036, fg, TextAlignment.Center,
            wrap: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        panel.Children.Add(Text(card.ShortSummary, width * 0.036, fg, TextAlignment.Center,
            wrap: true, margin: new Thickness(0, height * 0.02, 0, 0)));
        return panel;
    }

    /// <summary>
    /// Draws the week as a table with one row per entry in Days: date with weekday, mansion short
    /// name and special-day label. The columns are sized 1 : 1.2 : 1, so the middle one gets
    /// 1.2/3.2, or 37.5%, of the width.
    /// </summary>
    private static FrameworkElement BuildWeekShuku(SnsWeekShukuCard card, Brush fg, Brush muted, double width, double height)
    {
        var panel = new System.Windows.Controls.StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        panel.Children.Add(Text("今週の宿と過ごし方", width * 0.06, fg, TextAlignment.Center, bold: true));
        // The header always spans seven days from WeekStart, whatever the number of rows below.
        panel.Children.Add(Text($"{card.WeekStart:yyyy年M月d日}〜{card.WeekStart.AddDays(6):M月d日}", width * 0.04, muted, TextAlignment.Center,
            margin: new Thickness(0, height * 0.01, 0, height * 0.03)));

        var grid = new Grid();
        for (var i = 0; i < card.Days.Count; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition());
        }
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        for (var i = 0; i < card.Days.Count; i++)
        {
            var row = card.Days[i];
            var dateText = Text($"{row.Date:M/d}（{JapaneseDayOfWeek(row.Date)}）", width * 0.038, fg, TextAlignment.Left);
            Grid.SetRow(dateText, i);
            Grid.SetColumn(dateText, 0);
            grid.Children.Add(dateText);

            var shuku = Text($"{row.ShukuShortName}宿", width * 0.042, fg, TextAlignment.Center, bold: true);
            Grid.SetRow(shuku, i);
            Grid.SetColumn(shuku, 1);
            grid.Children.Add(shuku);

            var label = Text(row.SpecialDayLabel, width * 0.030, muted, TextAlignment.Center);
            Grid.SetRow(label, i);
            Grid.SetColumn(label, 2);
            grid.Children.Add(label);

            // Every row except the last gets a faint bottom rule. The Border shares the row with
            // that row's cells and spans all three columns, so it follows the row's lower edge
            // without needing rows of its own.
            if (i < card.Days.Count - 1)
            {
                var line = new Border
                {
                    BorderBrush = muted,
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Opacity = 0.35
                };
                Grid.SetRow(line, i);
                Grid.SetColumnSpan(line, 3);
                grid.Children.Add(line);
            }
        }

        panel.Children.Add(grid);
        return panel;
    }

    /// <summary>
    /// The footer sits outside the Viewbox, so its 22 px name does not scale with the card. It has
    /// a faint top rule with 10 px below it and the card padding on both sides and at the bottom.
    /// </summary>
    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var panel = new System.Windows.Controls.StackPanel
        {
            Margin = new Thickness(pad, 0, pad, pad)
        };
        panel.Children.Add(new Border
        {
            BorderBrush = muted,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Opacity = 0.4,
            Margin = new Thickness(0, 0, 0, 10)
        });
        // A blank or whitespace-only practitioner name shows the brand alone; otherwise brand and
        // name are separated by a full-width space.
        var name = string.IsNullOrWhiteSpace(profile.PractitionerName)
            ? profile.Brand
            : $"{profile.Brand}　{profile.PractitionerName}";
        panel.Children.Add(Text(name, 22, fg, TextAlignment.Center, bold: true));
        return panel;
    }

    /// <summary>
    /// Font sizes below 10 are raised to 10: a 0.030 factor on a 300 px card gives 9, which renders
    /// as 10. Text stretches across its parent, so alignment is measured against the full panel
    /// width.
    /// </summary>
    private static TextBlock Text(string text, double fontSize, Brush foreground, TextAlignment alignment, bool bold = false, bool wrap = false, Thickness? margin = null) =>
        new()
        {
            Text = text,
            FontSize = Math.Max(10, fontSize),
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            Foreground = foreground,
            TextAlignment = alignment,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Margin = margin ?? new Thickness(0)
        };

    /// <summary>
    /// Gives the single-kanji weekday for the week table. The empty default is reached only for
    /// values outside the seven weekdays.
    /// </summary>
    private static string JapaneseDayOfWeek(DateOnly date) => date.DayOfWeek switch
    {
        DayOfWeek.Sunday => "日",
        DayOfWeek.Monday => "月",
        DayOfWeek.Tuesday => "火",
        DayOfWeek.Wednesday => "水",
        DayOfWeek.Thursday => "木",
        DayOfWeek.Friday => "金",
        DayOfWeek.Saturday => "土",
        _ => ""
    };
}
