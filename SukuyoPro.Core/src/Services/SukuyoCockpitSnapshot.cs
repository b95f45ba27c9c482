/*
 * Picks, for one date, the chart's annual row, the monthly row containing that date and that day's
 * own row, each taken from the engine's wider listings.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

/// <summary>年・月・日の運勢のうち、指定日に当たるものを絞り込む。</summary>
public sealed record SukuyoCockpitSnapshot(AnnualFortuneRow? ThisYear, MonthlyFortuneRow? ThisMonth, DailyFortuneRow? Today);

public static class SukuyoCockpitSnapshotBuilder
{
    public static SukuyoCockpitSnapshot Build(ISukuyoCalculationEngine engine, SukuyoChart chart, DateOnly asOf)
    {
        var thisYear = engine.BuildAnnualRange(chart, asOf.Year, 1)[0];

        var lunarYear = engine.ToLunar(asOf).LunarYear;
        var monthCandidates = engine.BuildMonthlyFortunes(chart, lunarYear)
            .Concat(engine.BuildMonthlyFortunes(chart, lunarYear - 1))
            .Concat(engine.BuildMonthlyFortunes(chart, lunarYear + 1));
        // Neighbouring lunar years are searched too, since asOf may fall in a month listed under
        // the previous or next one; if no month contains asOf, ThisMonth is null.
        var thisMonth = monthCandidates.FirstOrDefault(m => m.StartDate <= asOf && m.EndDate >= asOf);

        // A one-day search range yields just that day's row.
        var today = engine.SearchKaiunDays(chart, asOf, asOf).Days[0];

        return new SukuyoCockpitSnapshot(thisYear, thisMonth, today);
    }
}
