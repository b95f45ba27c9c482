/*
 * Turns results from the calculation engine and the shuku tables into record-shaped cards for
 * social-media posts, and does no divination arithmetic itself. The daily, weekly and monthly
 * builders ask the engine for each date's shuku. They then pass its weekday and shuku Id to
 * ShukuTables.SpecialDayOf and turn the returned kind into a Japanese label through
 * SpecialDayLabel. Only the monthly card also calls SearchKaiunDays, and the intro card reads
 * ShukuTables.All directly without the engine.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

/// <summary>
/// note 等で使える整形済みカード群を組み立てるユーティリティ。
/// 占術計算そのものは行わず、<see cref="ISukuyoCalculationEngine"/> の結果を SNS 投稿用に整形する。
/// </summary>
public static class SnsContentBuilder
{
    /// <summary>
    /// 指定日の今日の宿カードを組み立てる。甘露日・金剛峯日・羅刹日も判定する。
    /// </summary>
    public static SnsTodayShukuCard BuildTodayShuku(ISukuyoCalculationEngine engine, DateOnly date)
    {
        var shuku = engine.GetDayShuku(date);
        // The special-day kind depends on both the weekday and the shuku Id, so the same shuku can
        // be special on one weekday and not on another.
        var special = ShukuTables.SpecialDayOf(date.DayOfWeek, shuku.Id);
        return new SnsTodayShukuCard(
            Date: date,
            ShukuName: shuku.Name,
            ShukuShortName: shuku.ShortName,
            Keywords: shuku.Keywords,
            ShortSummary: shuku.ShortSummary,
            GroupName: shuku.GroupName,
            SpecialDayLabel: SpecialDayLabel(special));
    }

    /// <summary>週間宿カードを組み立てる（7 日分）。</summary>
    public static SnsWeekShukuCard BuildWeekShuku(ISukuyoCalculationEngine engine, DateOnly weekStart)
    {
        var rows = new List<SnsWeekShukuRow>(7);
        for (var i = 0; i < 7; i++)
        {
            // Row 0 is weekStart itself, whatever weekday it falls on, and row 6 is weekStart plus
            // six days.
            var d = weekStart.AddDays(i);
            var shuku = engine.GetDayShuku(d);
            var special = ShukuTables.SpecialDayOf(d.DayOfWeek, shuku.Id);
            rows.Add(new SnsWeekShukuRow(
                Date: d,
                ShukuShortName: shuku.ShortName,
                SpecialDayLabel: SpecialDayLabel(special)));
        }
        return new SnsWeekShukuCard(weekStart, rows);
    }

    /// <summary>
    /// 月間凌犯カードを組み立てる。指定月に重なる凌犯期間と、その月の甘露日・金剛峯日・羅刹日を取り出す。
    /// </summary>
    public static SnsMonthlyRyohanCard BuildMonthlyRyohan(ISukuyoCalculationEngine engine, SukuyoChart referenceChart, DateOnly monthAnchor)
    {
        var monthStart = new DateOnly(monthAnchor.Year, monthAnchor.Month, 1);
        // DaysInMonth gives the last day, so a February 2024 anchor yields the range 2024-02-01 to
        // 2024-02-29.
        var monthEnd = new DateOnly(monthAnchor.Year, monthAnchor.Month, DateTime.DaysInMonth(monthAnchor.Year, monthAnchor.Month));

        // The search runs 40 days past each month edge so that periods beginning before the month
        // or ending after it are still returned and can be clipped by the overlap test.
        var search = engine.SearchKaiunDays(referenceChart, monthStart.AddDays(-40), monthEnd.AddDays(40));
        // Bounds are inclusive, so a period ending exactly on the first of the month is kept.
        var ryohanInMonth = search.RyohanPeriods
            .Where(p => p.Start <= monthEnd && p.End >= monthStart)
            .OrderBy(p => p.Start)
            .ToList();

        var specialInMonth = new List<SnsSpecialDayRow>();
        for (var d = monthStart; d <= monthEnd; d = d.AddDays(1))
        {
            var shuku = engine.GetDayShuku(d);
            var special = ShukuTables.SpecialDayOf(d.DayOfWeek, shuku.Id);
            // Ordinary days are skipped, so the list holds only special days and may be empty.
            if (special == SpecialDayKind.None) continue;
            specialInMonth.Add(new SnsSpecialDayRow(d, shuku.ShortName, SpecialDayLabel(special)));
        }

        return new SnsMonthlyRyohanCard(monthStart, ryohanInMonth, specialInMonth);
    }

    /// <summary>
    /// 指定日に応じた宿解説カードを組み立てる。
    /// </summary>
    public static SnsShukuIntroCard BuildShukuIntro(DateOnly date)
    {
        // 日付を宿の一覧に循環させて対応付ける。
        var idx = ((date.DayNumber - 1) % ShukuTables.All.Count + ShukuTables.All.Count) % ShukuTables.All.Count;
        // With n entries, DayNumber 1 maps to index 0. DayNumber 0 gives (-1 % n + n) % n = n-1,
        // which is why n is added before the second modulo.
        var shuku = ShukuTables.All[idx];
        return new SnsShukuIntroCard(
            ShukuName: shuku.Name,
            ShukuShortName: shuku.ShortName,
            Kana: shuku.Kana,
            Sanskrit: shuku.Sanskrit,
            GroupName: shuku.GroupName,
            Shijin: shuku.Shijin,
            Keywords: shuku.Keywords,
            ShortSummary: shuku.ShortSummary);
    }

    /// <summary>
    /// None and any other kind produce an empty label.
    /// </summary>
    private static string SpecialDayLabel(SpecialDayKind kind) => kind switch
    {
        SpecialDayKind.Kanro => "甘露日",
        SpecialDayKind.Kongobu => "金剛峯日",
        SpecialDayKind.Rasetsu => "羅刹日",
        _ => ""
    };
}
