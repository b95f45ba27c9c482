/*
 * Converts a birth date to a lunar date, picks a birth mansion id from the lunar month and day,
 * and precomputes that mansion's relation to all 27 mansions into a chart. The daily, monthly,
 * annual and range builders each take that chart and look up each period's mansion in its relation
 * map. They then pass the relation through one shared scoring routine that yields a 0–100 score, a
 * grade mark and a reason. The calculation flags in the chart switch the rokugai, ryohan and
 * special-day rules on or off. Calculate must run first, and every other public builder only reads
 * the chart it returns.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

public sealed class SukuyoCalculationEngine : ISukuyoCalculationEngine
{
    public const string Version = "1.0.0";

    /// <summary>
    /// Both texts are copied unchanged into every chart Calculate returns, as a record of the
    /// calendar and table sources behind its values.
    /// </summary>
    private const string BoundaryBasisText =
        "旧暦変換: LunarCalendar v1 (朔・中気をJSTで天文計算・天保暦置閏規則)";
    private const string MastersUsedText =
        "LunarCalendar (computed, 1900-01-01..2100-12-31, JST暦日) / ShukuTables (C#) v1";

    /// <summary>
    /// Chains the lookups: birth date to lunar date, lunar month and day to honmeiId, then offsets
    /// from honmeiId for the gyo and tai mansions and the rokugai list. Throws
    /// ArgumentNullException when either argument is null.
    /// </summary>
    public SukuyoChart Calculate(BirthProfile profile, CalculationProfile calc)
    {
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(calc);

        var birthLunar = LunarCalendar.ToLunar(profile.BirthDate);
        int honmeiId = ShukuTables.ShukuIdByMonthCut(birthLunar.LunarMonth, birthLunar.LunarDay);
        var honmei = ShukuTables.Get(honmeiId);
        // k counts inclusively from honmeiId and wraps past 27 back to 1. For honmeiId 20 and k 10
        // the result is ((20 − 1 + 9) mod 27) + 1 = 2, k 19 gives 11, and k 1 returns the start id
        // itself.
        int gyoId = ResolveTargetId(honmeiId, 10);
        int taiId = ResolveTargetId(honmeiId, 19);
        var relationMap = BuildRelationMap(honmeiId);
        // BuildRelation stores the target id it was given, so relationMap[x].TargetShukuId equals
        // x. Each rokugai entry is therefore the mansion at offset k, kept in RokugaiK order.
        var rokugai = ShukuTables.RokugaiK
            .Select(k => ShukuTables.Get(relationMap[ResolveTargetId(honmeiId, k)].TargetShukuId))
            .ToList();

        return new SukuyoChart(
            profile, calc, "", birthLunar, honmei,
            ShukuTables.Get(gyoId), ShukuTables.Get(taiId), rokugai, relationMap,
            BoundaryBasisText, MastersUsedText, Version);
    }

    public LunarDate ToLunar(DateOnly date) => LunarCalendar.ToLunar(date);

    /// <summary>
    /// Uses the same month-and-day lookup as Calculate, so a day's mansion and a birth mansion
    /// always follow one rule.
    /// </summary>
    public ShukuInfo GetDayShuku(DateOnly date)
    {
        var lunar = LunarCalendar.ToLunar(date);
        return ShukuTables.Get(ShukuTables.ShukuIdByMonthCut(lunar.LunarMonth, lunar.LunarDay));
    }

    /// <summary>出典V1-3§1 k = ((出発宿番号-1+(k-1)) mod 27)+1。</summary>
    private static int ResolveTargetId(int fromShukuId, int k)
        => ((fromShukuId - 1 + (k - 1)) % 27) + 1;

    /// <summary>
    /// Every field comes from the single offset k that SankuK gives for the pair. Kind, distance
    /// and week derive from k, then the kichi flag, pair name and label derive from the kind, with
    /// the label also using distance.
    /// </summary>
    private static SankuRelation BuildRelation(int fromShukuId, int targetShukuId)
    {
        var k = ShukuTables.SankuK(fromShukuId, targetShukuId);
        var kind = ShukuTables.SankuKindOf(k);
        var distance = ShukuTables.DistanceOf(k);
        var week = ShukuTables.WeekOf(k);
        bool isKichi = ShukuTables.IsKichiNormal(kind);
        string pairName = ShukuTables.PairNameOf(kind);
        string label = ShukuTables.LabelOf(kind, distance);
        return new SankuRelation(fromShukuId, targetShukuId, k, kind, distance, week, isKichi, pairName, label);
    }

    /// <summary>出発宿から27宿すべての三九関係マップを生成する。</summary>
    private static IReadOnlyDictionary<int, SankuRelation> BuildRelationMap(int fromShukuId)
    {
        // Keys run over every id from 1 to 27, so indexing this map with any mansion id from
        // ShukuTables finds an entry.
        var map = new Dictionary<int, SankuRelation>(27);
        for (int id = 1; id <= 27; id++)
            map[id] = BuildRelation(fromShukuId, id);
        return map;
    }

    /// <summary>
    /// 凌犯判定。
    /// 凌犯期間の日に当たる → IsRyohan=true / さらに六害判定が有効 → IsRokugaiKyo=true。
    /// </summary>
    private static (bool IsRyohan, bool IsRokugaiKyo) EvaluateRyohan(
        DateOnly date, LunarDate lunar, int dayShukuId, bool useRyohan, bool useRokugai)
    {
        // With ryohan disabled nothing is flagged, whatever the date.
        if (!useRyohan) return (false, false);

        var monthStart = LunarCalendar.MonthStartDate(lunar.LunarYear, lunar.LunarMonth, lunar.IsLeapMonth);
        // A month whose start date is not known is treated as not ryohan rather than throwing.
        if (!monthStart.HasValue) return (false, false);

        // The ryohan span depends on the lunar month and the weekday its first day falls on. The
        // test is inclusive at both ends, so with a range of 3..7 lunar days 3 through 7 qualify,
        // and a null range means no ryohan that month.
        var range = ShukuTables.RyohanRangeOf(lunar.LunarMonth, monthStart.Value.DayOfWeek);
        bool ryohan = range.HasValue
                      && lunar.LunarDay >= range.Value.StartDay
                      && lunar.LunarDay <= range.Value.EndDay;
        bool kyo = ryohan && useRokugai;
        return (ryohan, kyo);
    }

    /// <summary>
    /// Builds one row per civil day of the given month. DateTime.DaysInMonth throws
    /// ArgumentOutOfRangeException for a month outside 1–12 or a year outside 1–9999. Each day's
    /// relation comes from the chart's map, so scores are always relative to the birth mansion.
    /// </summary>
    public IReadOnlyList<DailyFortuneRow> BuildDailyFortunes(SukuyoChart chart, int year, int month)
    {
        ArgumentNullException.ThrowIfNull(chart);
        var calc = chart.Calculation;
        // Built once per call so each day's rokugai test is a set lookup.
        var rokugaiIds = new HashSet<int>(chart.RokugaiShuku.Select(s => s.Id));

        var rows = new List<DailyFortuneRow>(DateTime.DaysInMonth(year, month));
        for (int day = 1; day <= DateTime.DaysInMonth(year, month); day++)
        {
            var date = new DateOnly(year, month, day);
            var lunar = LunarCalendar.ToLunar(date);
            int shukuId = ShukuTables.ShukuIdByMonthCut(lunar.LunarMonth, lunar.LunarDay);
            var shuku = ShukuTables.Get(shukuId);

            var relation = chart.RelationMap[shukuId];
            // A rokugai mansion only counts when the calculation enables it.
            bool isRokugai = calc.UseRokugai && rokugaiIds.Contains(shukuId);
            var ryohan = EvaluateRyohan(date, lunar, shukuId, calc.UseRyohan, calc.UseRokugai);
            // On ryohan days InvertedKichi decides the effective luck from the kind and the normal
            // flag; on other days the normal flag stands.
            bool inverted = ryohan.IsRyohan
                ? ShukuTables.InvertedKichi(relation.Kind, relation.IsKichi)
                : relation.IsKichi;
            // Heavy-misfortune marking needs both a rokugai mansion and a ryohan day.
            bool isRokugaiKyo = isRokugai && ryohan.IsRyohan;

            var special = calc.UseSpecialDays
                ? ShukuTables.SpecialDayOf(date.DayOfWeek, shukuId)
                : SpecialDayKind.None;

            // The ryohan flag is passed both as the inversion flag and as the reason flag, since
            // every ryohan day is scored as inverted.
            var (score, grade, reason) = ScoreDailyRow(
                relation, inverted, ryohan.IsRyohan, ryohan.IsRyohan, isRokugai, isRokugaiKyo, special);

            rows.Add(new DailyFortuneRow(
                Date: date,
                Lunar: lunar,
                DayShuku: shuku,
                Weekday: date.DayOfWeek,
                Relation: relation,
                SpecialDay: special,
                IsRyohan: ryohan.IsRyohan,
                IsRokugaiDay: isRokugai,
                EffectiveKichi: inverted,
                IsInverted: ryohan.IsRyohan,
                IsRokugaiKyo: isRokugaiKyo,
                Score: score,
                Symbol: grade,
                Note: reason));
        }
        return rows;
    }

    /// <summary>
    /// Scoring runs in a fixed order: a base from kind and distance, then inversion, then the
    /// rokugai cap, then special days, then clamp and grade. Because special days come after the
    /// cap, a Kanro day lifts even a capped score to 95. Worked example: Ei at Near is 95 and
    /// inverted becomes 5, while An at a far distance is 45 and inverted becomes 55, grade △.
    /// </summary>
    private static (int Score, string Grade, string Reason) ScoreDailyRow(
        SankuRelation relation, bool effectiveKichi, bool isInverted, bool isRyohan, bool isRokugaiDay,
        bool isRokugaiKyo, SpecialDayKind specialDay)
    {
        // Ei and Shin score highest and An and Kai lowest. Within a kind, Near scores above
        // Middle, and Middle above any other distance; kinds not listed score 50.
        int score = relation.Kind switch
        {
            SankuKind.Mei => 70,
            SankuKind.Gyo or SankuKind.Tai => 75,
            SankuKind.Ei or SankuKind.Shin => relation.Distance switch
            {
                SankuDistance.Near => 95,
                SankuDistance.Middle => 88,
                _ => 82
            },
            SankuKind.Sui or SankuKind.Yu => relation.Distance switch
            {
                SankuDistance.Near => 78,
                SankuDistance.Middle => 72,
                _ => 66
            },
            SankuKind.An or SankuKind.Kai => relation.Distance switch
            {
                SankuDistance.Near => 55,
                SankuDistance.Middle => 50,
                _ => 45
            },
            SankuKind.Ki or SankuKind.Sei => relation.Distance switch
            {
                SankuDistance.Near => 60,
                SankuDistance.Middle => 55,
                _ => 50
            },
            _ => 50
        };

        // 凌犯で反転し、六害と重なる日は10以下に抑える。
        if (isInverted) score = 100 - score;
        // The cap runs after inversion, so an inverted Near Ei day stays at 5 while an inverted
        // far An day of 55 drops to 10.
        if (isRokugaiKyo) score = Math.Min(score, 10);

        var reasons = new List<string>();
        // Only one of the rokugai and ryohan reasons appears. Rokugai wins because every
        // rokugai-kyo day is also a ryohan day.
        if (isRokugaiKyo)
            reasons.Add("六害日（大凶）");
        else if (isRyohan)
            reasons.Add("凌犯期間（吉凶反転）");

        // Kanro and Kongobu raise the score to at least 95 or 85, and Rasetsu lowers it to at most
        // 15. A special day therefore overrides both inversion and the rokugai cap.
        switch (specialDay)
        {
            case SpecialDayKind.Kanro:
                reasons.Add("甘露日");
                score = Math.Max(score, 95);
                break;
            case SpecialDayKind.Kongobu:
                reasons.Add("金剛峯日");
                score = Math.Max(score, 85);
                break;
            case SpecialDayKind.Rasetsu:
                reasons.Add("羅刹日");
                score = Math.Min(score, 15);
                break;
        }

        // Plain rokugai days carry a note but no score change.
        if (isRokugaiDay && !isRokugaiKyo)
            reasons.Add("六害宿の日");

        score = Math.Clamp(score, 0, 100);
        // Bands are lower bounds: 90 and up is ◎, 70–89 is ○, 50–69 is △, 30–49 is ▲, and below 30
        // is ×. For example, a Mei relation's 70 grades ○.
        string grade = score switch
        {
            >= 90 => "◎",
            >= 70 => "○",
            >= 50 => "△",
            >= 30 => "▲",
            _ => "×"
        };
        // Reasons are joined with ・ in the order they were added; with none, the relation's own
        // label becomes the reason.
        string reason = reasons.Count > 0 ? string.Join("・", reasons) : relation.Label;
        return (score, grade, reason);
    }

    /// <summary>
    /// Lists each lunar month of lunarYear in date order, leap months included, and scores it by
    /// the mansion tied to its month number. Months always score as uninverted, even when flagged
    /// as ryohan.
    /// </summary>
    public IReadOnlyList<MonthlyFortuneRow> BuildMonthlyFortunes(SukuyoChart chart, int lunarYear)
    {
        ArgumentNullException.ThrowIfNull(chart);
        var calc = chart.Calculation;

        // Capacity covers twelve months plus at most one leap month.
        var rows = new List<MonthlyFortuneRow>(13);
        var monthStarts = new List<(int LunarMonth, bool IsLeap, DateOnly Start)>();
        // Both variants are probed for each month number, and a variant is kept only when
        // MonthStartDate returns a date for it.
        for (int m = 1; m <= 12; m++)
        {
            var normal = LunarCalendar.MonthStartDate(lunarYear, m, isLeapMonth: false);
            if (normal.HasValue) monthStarts.Add((m, false, normal.Value));
            var leap = LunarCalendar.MonthStartDate(lunarYear, m, isLeapMonth: true);
            if (leap.HasValue) monthStarts.Add((m, true, leap.Value));
        }
        // Sorting by start date puts a leap month right after its normal month of the same number.
        monthStarts.Sort((a, b) => a.Start.CompareTo(b.Start));

        for (int i = 0; i < monthStarts.Count; i++)
        {
            var (lunarMonth, isLeap, startDate) = monthStarts[i];
            // A month ends the day before the next one starts. The last month in the list has no
            // successor, so it falls back to a fixed length.
            var endDate = i + 1 < monthStarts.Count
                ? monthStarts[i + 1].Start.AddDays(-1)
                : NextMonthEndFallback(startDate);
            // A leap month gets the same mansion as its normal month, since only the month number
            // feeds the lookup.
            int monthShukuId = ShukuTables.MonthSeedShukuIdOf(lunarMonth);
            var shuku = ShukuTables.Get(monthShukuId);
            var relation = chart.RelationMap[monthShukuId];

            bool ryohanMonth = false;
            // Flags the month when any ryohan span exists for its number and starting weekday;
            // which days fall inside that span is left to the daily view.
            if (calc.UseRyohan)
                ryohanMonth = ShukuTables.RyohanRangeOf(lunarMonth, startDate.DayOfWeek).HasValue;

            var (score, grade, reason) = ScoreDailyRow(
                relation, relation.IsKichi, isInverted: false, isRyohan: false, isRokugaiDay: false,
                isRokugaiKyo: false, specialDay: SpecialDayKind.None);

            rows.Add(new MonthlyFortuneRow(
                LunarYear: lunarYear,
                LunarMonth: lunarMonth,
                IsLeapMonth: isLeap,
                StartDate: startDate,
                EndDate: endDate,
                MonthShuku: shuku,
                Relation: relation,
                IsRyohanMonth: ryohanMonth,
                Score: score,
                Symbol: grade));
        }
        return rows;
    }

    /// <summary>
    /// Start plus 29 days gives a 30-day inclusive span, so a month starting March 2 ends March 31.
    /// The result never goes past LunarCalendar.MaxDate.
    /// </summary>
    private static DateOnly NextMonthEndFallback(DateOnly start)
    {
        var end = start.AddDays(29);
        return end > LunarCalendar.MaxDate ? LunarCalendar.MaxDate : end;
    }

    /// <summary>
    /// Produces one row per year from startYear for the given count. A count of zero or less yields
    /// an empty list, and Math.Max keeps the list capacity from going negative.
    /// </summary>
    public IReadOnlyList<AnnualFortuneRow> BuildAnnualRange(SukuyoChart chart, int startYear, int years)
    {
        ArgumentNullException.ThrowIfNull(chart);
        var rows = new List<AnnualFortuneRow>(Math.Max(years, 0));
        var method = chart.Calculation.YearFortune;

        for (int y = startYear; y < startYear + years; y++)
        {
            // A year spans from its lunar new year to the day before the next one. A missing new
            // year falls back to January 1, and a missing next one falls back to December 31 of
            // the same year.
            var thisNewYear = LunarCalendar.LunarNewYearDate(y);
            var nextNewYear = LunarCalendar.LunarNewYearDate(y + 1);
            var startDate = thisNewYear ?? new DateOnly(y, 1, 1);
            var endDate = nextNewYear.HasValue ? nextNewYear.Value.AddDays(-1) : new DateOnly(y, 12, 31);

            // The chart's setting chooses between a mansion for the year, scored by the shared
            // routine, and a kuyo derived from age, scored by KuyoScore.
            if (method == YearFortuneMethod.YearShuku27)
            {
                int shukuId = ShukuTables.YearShukuIdOf(y);
                var shuku = ShukuTables.Get(shukuId);
                var relation = chart.RelationMap[shukuId];
                string label = $"{shuku.ShortName}宿の年（{relation.Label}）";
                var (score, grade, _) = ScoreDailyRow(
                    relation, relation.IsKichi, isInverted: false, isRyohan: false, isRokugaiDay: false,
                    isRokugaiKyo: false, specialDay: SpecialDayKind.None);
                rows.Add(new AnnualFortuneRow(y, startDate, endDate, method, shuku, relation, null, label, score, grade));
            }
            else
            {
                // Age counts the birth year as 1, so someone born in 1990 is 36 in 2025. Years
                // before birth clamp to 1.
                int age = Math.Max(y - chart.Profile.BirthDate.Year + 1, 1);
                var kuyo = ShukuTables.KuyoOf(age);
                string label = $"{ShukuTables.KuyoDisplayName(kuyo)}の年";
                int score = KuyoScore(kuyo);
                // Uses the same bands as ScoreDailyRow, so kuyo and mansion grades compare
                // directly; Kayo's 40 grades ▲.
                string grade = score switch
                {
                    >= 90 => "◎",
                    >= 70 => "○",
                    >= 50 => "△",
                    >= 30 => "▲",
                    _ => "×"
                };
                rows.Add(new AnnualFortuneRow(y, startDate, endDate, method, null, null, kuyo, label, score, grade));
            }
        }
        return rows;
    }

    /// <summary>
    /// 九曜年運のスコア。該当しない九曜は 50。
    /// </summary>
    private static int KuyoScore(Kuyo kuyo) => kuyo switch
    {
        Kuyo.Nichiyo  => 95,
        Kuyo.Mokuyo   => 92,
        Kuyo.Doyo     => 65,
        Kuyo.Suiyo    => 60,
        Kuyo.Kinyo    => 58,
        Kuyo.Getsuyo  => 62,
        Kuyo.Kayo     => 40,
        Kuyo.Keito    => 15,
        Kuyo.Rago     => 10,
        _             => 50
    };

    /// <summary>
    /// Scores every day from from to to inclusively, then splits out a best-day list, a caution
    /// list and the ryohan stretches. Equal dates give a single day, and an end before the start
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public KaiunCalendarResult SearchKaiunDays(SukuyoChart chart, DateOnly from, DateOnly to)
    {
        ArgumentNullException.ThrowIfNull(chart);
        if (to < from) throw new ArgumentOutOfRangeException(nameof(to), to, "検索期間の終了日が開始日より前です。");

        var scored = new List<DailyFortuneRow>();

        // The per-day steps mirror BuildDailyFortunes, so a date gets the same score here as in
        // the month view.
        for (var d = from; d <= to; d = d.AddDays(1))
        {
            var lunar = LunarCalendar.ToLunar(d);
            int shukuId = ShukuTables.ShukuIdByMonthCut(lunar.LunarMonth, lunar.LunarDay);
            var shuku = ShukuTables.Get(shukuId);
            var relation = chart.RelationMap[shukuId];

            bool isRokugai = chart.Calculation.UseRokugai
                && new HashSet<int>(chart.RokugaiShuku.Select(s => s.Id)).Contains(shukuId);
            var ryohan = EvaluateRyohan(d, lunar, shukuId, chart.Calculation.UseRyohan, chart.Calculation.UseRokugai);
            bool inverted = ryohan.IsRyohan
                ? ShukuTables.InvertedKichi(relation.Kind, relation.IsKichi)
                : relation.IsKichi;
            bool isRokugaiKyo = isRokugai && ryohan.IsRyohan;
            var special = chart.Calculation.UseSpecialDays
                ? ShukuTables.SpecialDayOf(d.DayOfWeek, shukuId)
                : SpecialDayKind.None;

            var (score, grade, reason) = ScoreDailyRow(
                relation, inverted, ryohan.IsRyohan, ryohan.IsRyohan, isRokugai, isRokugaiKyo, special);

            scored.Add(new DailyFortuneRow(
                d, lunar, shuku, d.DayOfWeek, relation, special,
                ryohan.IsRyohan, ryohan.IsRyohan, inverted, isRokugai, isRokugaiKyo,
                score, grade, reason));
        }

        // Keeps rows flagged EffectiveKichi and not IsRokugaiKyo that are either Kanro or Kongobu
        // or score 80 or more, highest score first. OrderByDescending is stable, so ties stay in
        // date order.
        var daikichi = scored
            .Where(d => d.EffectiveKichi
                        && !d.IsRokugaiKyo
                        && (d.SpecialDay is SpecialDayKind.Kanro or SpecialDayKind.Kongobu || d.Score >= 80))
            .OrderByDescending(d => d.Score)
            .ToList();

        // A row lands here if any one holds: it is rokugai-kyo, it is a Rasetsu day, or
        // EffectiveKichi is unset.
        var caution = scored
            .Where(d => d.IsRokugaiKyo
                        || d.SpecialDay == SpecialDayKind.Rasetsu
                        || !d.EffectiveKichi)
            .ToList();

        // Consecutive ryohan days merge into one inclusive range. For example, if days 3–5 are
        // ryohan and day 6 is not, day 6 closes the range (3, 5).
        var ryohanRanges = new List<(DateOnly Start, DateOnly End)>();
        DateOnly? curStart = null;
        DateOnly? curEnd = null;
        foreach (var day in scored)
        {
            if (day.IsRyohan)
            {
                curStart ??= day.Date;
                curEnd = day.Date;
            }
            else if (curStart.HasValue)
            {
                ryohanRanges.Add((curStart.Value, curEnd!.Value));
                curStart = null;
                curEnd = null;
            }
        }
        // A run still open when the search ends is closed at the last day searched.
        if (curStart.HasValue) ryohanRanges.Add((curStart.Value, curEnd!.Value));

        return new KaiunCalendarResult(from, to, scored, daikichi, caution, ryohanRanges);
    }

    /// <summary>
    /// Compatibility is computed entirely by SukuyoCompatibilityAnalyzer; the engine adds nothing
    /// to its result.
    /// </summary>
    public SukuyoCompatibilityResult Analyze(SukuyoChart a, SukuyoChart b)
        => SukuyoCompatibilityAnalyzer.Analyze(a, b);
}
