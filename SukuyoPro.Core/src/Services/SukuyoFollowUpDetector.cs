/*
 * Builds a date-sorted list of follow-up events for each client, looking one to three months ahead
 * from today. Detect gets a chart from the engine and passes it to SukuyoChangeTimelineBuilder for
 * that window. It keeps only year-fortune and 凌犯期間 entries, via ResolveKind, then adds the next
 * birthday if it falls in range. DetectAll runs Detect for each customer and merges the results,
 * and no state is shared between calls.
 */
using FortuneKit.Domain;

using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

/// <summary>
/// 月次「事後フォローメール」用の検出器。
///
/// 顧客ごとに、今日から指定期間内（1〜3か月）に「今後起こりうる切替」
/// （年運変化日・凌犯期間・誕生日）を静的に洗い出す。
/// 日単位の運勢評価は行わない。
/// </summary>
public static class SukuyoFollowUpDetector
{
    /// <summary>
    /// 既定プロファイル。年運は27宿方式。
    /// </summary>
    public static readonly CalculationProfile DefaultProfile =
        new(YearFortuneMethod.YearShuku27, UseRyohan: true, UseSpecialDays: true, UseRokugai: true);

    public static IReadOnlyList<SukuyoFollowUpEvent> Detect(
        ISukuyoCalculationEngine engine,
        string customerId,
        string customerName,
        DateOnly birthDate,
        Gender gender,
        DateOnly today,
        int months,
        CalculationProfile? calcProfile = null)
    {
        var events = new List<SukuyoFollowUpEvent>();
        // Out-of-range month counts are clamped, so 0 becomes 1 and 5 becomes 3.
        var end = today.AddMonths(Math.Clamp(months, 1, 3));
        var profile = calcProfile ?? DefaultProfile;

        SukuyoChart chart;
        string yearCategory;
        DateOnly nextBirthday;
        try
        {
            var profileBirth = new BirthProfile(customerName, birthDate, null, gender);
            chart         = engine.Calculate(profileBirth, profile);
        }
        catch
        {
            // A failure while building the chart yields an empty list for this customer instead of
            // an exception.
            return events;
        }

        // This label must exactly equal the timeline's Category string for the chosen year method,
        // because ResolveKind matches by plain string equality.
        yearCategory  = profile.YearFortune == YearFortuneMethod.KuyoRyunen
                            ? "年運（九曜流年法）"
                            : "年運（27宿year方式）";

        foreach (var ev in SukuyoChangeTimelineBuilder.Build(engine, chart, today, end))
        {
            var kind = ResolveKind(ev.Category, yearCategory);
            if (kind is null) continue;
            events.Add(new SukuyoFollowUpEvent(
                customerId,
                customerName,
                ev.Date,
                kind,
                ev.Title,
                ev.Detail));
        }

        nextBirthday  = NextBirthday(birthDate, today);
        if (nextBirthday <= end)
        {
            // Age is the plain year difference, e.g. someone born in 1990 with a birthday in 2026
            // turns 36.
            var ageTurning = nextBirthday.Year - birthDate.Year;
            events.Add(new SukuyoFollowUpEvent(
                customerId,
                customerName,
                nextBirthday,
                "誕生日",
                $"{ageTurning}歳の誕生日",
                $"{nextBirthday:M月d日}"));
        }

        return events.OrderBy(e => e.Date).ToList();
    }

    public static IReadOnlyList<SukuyoFollowUpEvent> DetectAll(
        ISukuyoCalculationEngine engine,
        IEnumerable<(string customerId, string displayName, DateOnly birthDate, Gender gender)> customers,
        DateOnly today,
        int months,
        CalculationProfile? calcProfile = null)
    {
        var all = new List<SukuyoFollowUpEvent>();
        foreach (var (id, name, birth, gender) in customers)
        {
            all.AddRange(Detect(engine, id, name, birth, gender, today, months, calcProfile));
        }
        // Events on the same date are ordered by customer name with ordinal comparison, so the
        // order does not depend on culture.
        return all.OrderBy(e => e.Date).ThenBy(e => e.CustomerName, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Any category other than the year-fortune label or 凌犯期間 maps to null and is dropped.
    /// </summary>
    private static string? ResolveKind(string category, string yearCategory)
    {
        if (category == yearCategory)
        {
            return "年運";
        }

        return category == "凌犯期間" ? "凌犯期間" : null;
    }

    private static DateOnly NextBirthday(DateOnly birthDate, DateOnly today)
    {
        // 存在しない日（平年の2月29日など）はその月の末日に丸める。
        var day = Math.Min(birthDate.Day, DateTime.DaysInMonth(today.Year, birthDate.Month));
        var candidate = new DateOnly(today.Year, birthDate.Month, day);
        // A birthday falling today counts as past and moves to next year. For example, born
        // 2000-02-29 with today 2025-03-01 gives 2025-02-28, which is past, so the result is
        // 2026-02-28.
        if (candidate <= today)
        {
            day = Math.Min(birthDate.Day, DateTime.DaysInMonth(today.Year + 1, birthDate.Month));
            candidate = new DateOnly(today.Year + 1, birthDate.Month, day);
        }
        return candidate;
    }
}
