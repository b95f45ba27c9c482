/*
 * Builds a date-sorted list of change points for one chart between fromDate and toDate: each new
 * yearly star under two year-fortune methods, each new monthly mansion, and the start and end of
 * each adverse (凌犯) period. The engine is queried over ranges wider than the window, and every
 * result is then kept only if its date is after fromDate and on or before toDate.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

/// <summary>会員が知りたいのは年運・月運・凌犯が"切り替わる日"とその意味。区間丸ごとの一覧より、変化点のタイムラインの方が一瞬で動きが掴める。</summary>
public sealed record SukuyoChangeEvent(DateOnly Date, string Category, string Title, string Detail);

public static class SukuyoChangeTimelineBuilder
{
    public static IReadOnlyList<SukuyoChangeEvent> Build(ISukuyoCalculationEngine engine, SukuyoChart chart, DateOnly fromDate, DateOnly toDate)
    {
        var events = new List<SukuyoChangeEvent>();
        // An empty or inverted window returns an empty list before any engine call is made.
        if (toDate <= fromDate) return events;

        // Annual rows are requested from the year before fromDate, with a count reaching past
        // toDate's year; for example 2025-03-01 to 2026-02-01 gives startYear 2024 and count 4, so
        // rows near either edge exist before filtering.
        var startYear = fromDate.Year - 1;
        var count = Math.Max(2, toDate.Year - fromDate.Year + 3);

        // The chart is recalculated twice with only the year-fortune method swapped, so both
        // methods appear whatever method the chart itself was set to.
        var shuku27 = engine.Calculate(chart.Profile, chart.Calculation with { YearFortune = YearFortuneMethod.YearShuku27 });
        var kuyo = engine.Calculate(chart.Profile, chart.Calculation with { YearFortune = YearFortuneMethod.KuyoRyunen });

        foreach (var row in engine.BuildAnnualRange(shuku27, startYear, count))
        {
            // A change falling exactly on fromDate is skipped, while one on toDate is kept.
            if (row.StartDate <= fromDate || row.StartDate > toDate) continue;
            events.Add(new SukuyoChangeEvent(row.StartDate, "年運（27宿year方式）", $"年宿が{row.YearShuku?.ShortName}宿へ切り替わり", $"{row.DisplayYear}年・{row.Relation?.Label}（{row.Symbol}）"));
        }
        foreach (var row in engine.BuildAnnualRange(kuyo, startYear, count))
        {
            if (row.StartDate <= fromDate || row.StartDate > toDate) continue;
            var star = row.KuyoStar is { } k ? ShukuTables.KuyoDisplayName(k) : "";
            events.Add(new SukuyoChangeEvent(row.StartDate, "年運（九曜流年法）", $"九曜が{star}へ切り替わり", $"{row.DisplayYear}年（{row.Symbol}）"));
        }

        // Monthly rows are gathered for every lunar year from one before fromDate's to one after
        // toDate's, since lunar months do not line up with Gregorian years.
        var lunarYearStart = engine.ToLunar(fromDate).LunarYear - 1;
        var lunarYearEnd = engine.ToLunar(toDate).LunarYear + 1;
        var lunarYears = new HashSet<int>();
        for (var ly = lunarYearStart; ly <= lunarYearEnd; ly++) lunarYears.Add(ly);

        foreach (var ly in lunarYears)
        {
            foreach (var row in engine.BuildMonthlyFortunes(chart, ly))
            {
                if (row.StartDate <= fromDate || row.StartDate > toDate) continue;
                events.Add(new SukuyoChangeEvent(row.StartDate, "月運宿", $"月運宿が{row.MonthShuku.ShortName}宿へ切り替わり" + (row.IsLeapMonth ? "（閏月）" : ""), $"{row.Relation.Label}（{row.Symbol}）"));
            }
        }

        // The search starts 40 days early so a period already running at fromDate is still
        // returned and its ending, if inside the window, becomes an event.
        var ryohanPeriods = engine.SearchKaiunDays(chart, fromDate.AddDays(-40), toDate).RyohanPeriods;
        foreach (var (start, end) in ryohanPeriods)
        {
            // A period lying wholly inside the window yields two events, one for entering and one
            // for leaving.
            if (start > fromDate && start <= toDate) events.Add(new SukuyoChangeEvent(start, "凌犯期間", "凌犯期間に入り", $"{start:yyyy-MM-dd}〜{end:yyyy-MM-dd}"));
            if (end > fromDate && end <= toDate) events.Add(new SukuyoChangeEvent(end, "凌犯期間", "凌犯期間が明け", $"{start:yyyy-MM-dd}〜{end:yyyy-MM-dd}"));
        }

        // Same-day events follow CategoryOrder: the two annual methods, then monthly, then adverse
        // periods, with any unknown category ranked 9 and placed last.
        return events.OrderBy(e => e.Date).ThenBy(e => CategoryOrder(e.Category)).ToList();
    }

    private static int CategoryOrder(string category) => category switch
    {
        "年運（27宿year方式）" => 0,
        "年運（九曜流年法）" => 1,
        "月運宿" => 2,
        "凌犯期間" => 3,
        _ => 9,
    };
}
