/*
 * Calculation contract: Calculate builds a chart from birth and calculation profiles, and that
 * chart feeds the annual, monthly and daily fortune builders, the lucky-day search and the
 * two-chart comparison. ToLunar and GetDayShuku work from a date alone.
 */
namespace SukuyoPro.Core.Services;

using SukuyoPro.Core.Domain;

public interface ISukuyoCalculationEngine
{
    SukuyoChart Calculate(BirthProfile profile, CalculationProfile calc);
    LunarDate ToLunar(DateOnly date);
    ShukuInfo GetDayShuku(DateOnly date);
    /// <summary>
    /// The range is given as a start year and a count of years, not as an end year.
    /// </summary>
    IReadOnlyList<AnnualFortuneRow> BuildAnnualRange(SukuyoChart chart, int startYear, int years);
    IReadOnlyList<MonthlyFortuneRow> BuildMonthlyFortunes(SukuyoChart chart, int lunarYear);
    IReadOnlyList<DailyFortuneRow> BuildDailyFortunes(SukuyoChart chart, int year, int month);
    KaiunCalendarResult SearchKaiunDays(SukuyoChart chart, DateOnly from, DateOnly to);
    SukuyoCompatibilityResult Analyze(SukuyoChart a, SukuyoChart b);
}
