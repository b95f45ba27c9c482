/*
 * Runs the calculation engine as the program does: the Chart helper takes a rule set's profile
 * from the catalog and computes a chart from a birth date, then each test checks one result of it.
 * The results checked are the honmei mansion, the lunar date and relation map, the range refusal,
 * the annual, monthly and daily fortunes, the kaiun search and the compatibility of two charts.
 * The engine and catalog are static and shared by all tests. Fixed birth dates and years keep the
 * expected mansions and dates stable.
 */
using FortuneKit.Domain;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Rulesets;

namespace SukuyoPro.Tests.Core;

/// <summary>The engine as the program calls it: a rule set from the catalog, then a chart and its fortunes.</summary>
public class CalculationEngineTests
{
    private static readonly SukuyoCalculationEngine Engine = new();
    private static readonly DefaultRuleSetCatalog Catalog = new();

    /// <summary>
    /// Every chart is built with no birth time and a female gender; only the date, the rule set and
    /// the name vary.
    /// </summary>
    private static SukuyoChart Chart(DateOnly birth, string ruleSetId = "SUKUYO_STANDARD", string name = "検証") =>
        Engine.Calculate(new BirthProfile(name, birth, null, Gender.Female), Catalog.GetRequired(ruleSetId).Profile);

    [Theory]
    [InlineData("1954-01-19", "星宿")]
    [InlineData("1969-08-15", "軫宿")]
    [InlineData("1993-04-25", "觜宿")]
    public void Chart_gives_the_honmei_shuku_of_the_birth_date(string birth, string expected)
    {
        Assert.Equal(expected, Chart(DateOnly.Parse(birth)).Honmei.Name);
    }

    [Fact]
    public void Chart_holds_lunar_birth_date_rokugai_and_sanku_relations()
    {
        var chart = Chart(new DateOnly(1985, 3, 24));

        Assert.Equal("昴宿", chart.Honmei.Name);
        Assert.Equal("旧暦1985年2月4日", chart.BirthLunar.Label);
        // Both sides are sorted, so the six rokugai mansions are compared without regard to their
        // order.
        Assert.Equal(new[] { "亢", "参", "女", "心", "昴", "翼" }.Order(), chart.RokugaiShuku.Select(s => s.ShortName).Order());
        // The relation map is keyed by mansion id and holds an entry for all 27 mansions; 8 is
        // used as a key, not a position.
        Assert.Equal(27, chart.RelationMap.Count);
        Assert.Equal(10, chart.RelationMap[chart.GyoShuku.Id].K);
        Assert.Equal(19, chart.RelationMap[chart.TaiShuku.Id].K);
        Assert.Equal(SankuKind.Mei, chart.RelationMap[chart.Honmei.Id].Kind);
        Assert.Equal("友", ShukuTables.KindDisplayName(chart.RelationMap[8].Kind));
    }

    [Theory]
    [InlineData(1899, 12, 31)]
    [InlineData(2101, 1, 1)]
    public void Chart_outside_the_calendar_range_is_refused(int y, int m, int d)
    {
        // A day before 1900 and a day after 2100 both throw SukuyoCalculationException.
        Assert.Throws<SukuyoCalculationException>(() => Chart(new DateOnly(y, m, d)));
    }

    [Fact]
    public void Annual_fortunes_follow_the_rule_sets_year_method()
    {
        // Three years from 2011 give the mansions 女, 虚 and 危; each year's range starts the day
        // after the previous one ends.
        var shuku = Engine.BuildAnnualRange(Chart(new DateOnly(1990, 6, 15)), 2011, 3);
        Assert.Equal(new[] { "女", "虚", "危" }, shuku.Select(r => r.YearShuku?.ShortName));
        Assert.All(shuku, r => Assert.Null(r.KuyoStar));
        Assert.Equal(shuku[1].StartDate, shuku[0].EndDate.AddDays(1));

        var kuyo = Engine.BuildAnnualRange(Chart(new DateOnly(1990, 6, 15), "SUKUYO_KUYO_NENUN"), 2025, 1).Single();
        Assert.Null(kuyo.YearShuku);
        Assert.Equal(Kuyo.Mokuyo, kuyo.KuyoStar); // 数え年36
    }

    [Fact]
    public void Monthly_fortunes_list_a_leap_month_after_its_normal_month()
    {
        // 1993 has a leap third month, so the year has 13 rows: the leap row sits at index 3,
        // right after the normal third month, and shares its mansion, and the rows run on without
        // gaps.
        var rows = Engine.BuildMonthlyFortunes(Chart(new DateOnly(1985, 3, 24)), 1993);

        Assert.Equal(13, rows.Count);
        Assert.Equal((3, true), (rows[3].LunarMonth, rows[3].IsLeapMonth));
        Assert.Equal(rows[3].MonthShuku, rows[2].MonthShuku);
        for (var i = 1; i < rows.Count; i++) Assert.Equal(rows[i].StartDate, rows[i - 1].EndDate.AddDays(1));
    }

    [Fact]
    public void Daily_fortunes_invert_in_ryohan_and_mark_special_days()
    {
        var chart = Chart(new DateOnly(1990, 6, 15));
        // June 2026 gives 30 rows; day 22 is outside ryohan, and day 23 is both ryohan and
        // inverted.
        var june = Engine.BuildDailyFortunes(chart, 2026, 6);

        Assert.Equal(30, june.Count);
        Assert.False(june.Single(r => r.Date.Day == 22).IsRyohan);
        var ryohan = june.Single(r => r.Date.Day == 23);
        Assert.True(ryohan.IsRyohan && ryohan.IsInverted);
        Assert.Contains(june, r => r.SpecialDay == SpecialDayKind.Kanro && r.Score >= 95 && r.Symbol == "◎");

        // The SIMPLE rule set flags no ryohan day, no rokugai day and no special day.
        var simple = Engine.BuildDailyFortunes(Chart(new DateOnly(1990, 6, 15), "SUKUYO_SIMPLE"), 2026, 6);
        Assert.All(simple, r => Assert.False(r.IsRyohan || r.IsRokugaiDay || r.SpecialDay != SpecialDayKind.None));
    }

    [Fact]
    public void Kaiun_search_gives_lucky_and_caution_days_and_the_ryohan_periods()
    {
        var chart = Chart(new DateOnly(1990, 6, 15));
        // 2026 is not a leap year, so 365 days; one ryohan period runs from 6/23, the day the
        // daily test shows as ryohan, to 7/19. A start after the end throws
        // ArgumentOutOfRangeException.
        var year = Engine.SearchKaiunDays(chart, new DateOnly(2026, 1, 1), new DateOnly(2026, 12, 31));

        Assert.Equal(365, year.Days.Count);
        Assert.Contains((new DateOnly(2026, 6, 23), new DateOnly(2026, 7, 19)), year.RyohanPeriods);
        Assert.All(year.RecommendedDays, d => Assert.True(d.EffectiveKichi && !d.IsRokugaiKyo));
        Assert.All(year.CautionDays, d => Assert.True(d.IsRokugaiKyo || d.SpecialDay == SpecialDayKind.Rasetsu || !d.EffectiveKichi));
        Assert.Throws<ArgumentOutOfRangeException>(() => Engine.SearchKaiunDays(chart, new DateOnly(2026, 2, 1), new DateOnly(2026, 1, 1)));
    }

    [Fact]
    public void Compatibility_reads_each_direction_of_the_two_charts()
    {
        var a = Chart(new DateOnly(1985, 3, 24), name: "甲");
        var b = Chart(new DateOnly(1954, 1, 19), name: "乙");
        // A is the 昴 chart from 1985-03-24 and B the 星 chart from 1954-01-19; the kinds differ by
        // direction (友 from A, 衰 from B), and the pair label follows A to B.
        var result = Engine.Analyze(a, b);

        Assert.Equal("友", ShukuTables.KindDisplayName(result.AtoB.Kind));
        Assert.Equal("衰", ShukuTables.KindDisplayName(result.BtoA.Kind));
        Assert.Equal(result.AtoB.Label, result.PairLabel);
        Assert.Equal(SukuyoCompatibilityAnalyzer.Themes, result.ThemeScores.Keys);
        Assert.StartsWith("甲様から見た乙様は「", result.Summary);
    }
}
