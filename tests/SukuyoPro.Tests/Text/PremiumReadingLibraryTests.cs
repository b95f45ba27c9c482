/*
 * The texts the premium libraries are composed from, as the viewer and the reports read them: the
 * 安壊 texts under Kai (with the 凌犯 verdicts of that pair group), and the special-day weekday
 * table read from the engine.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Text;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Tests.Text;

public sealed class PremiumReadingLibraryTests
{
    [Fact]
    public void The_an_kai_texts_are_reached_through_kai_and_the_ei_texts_through_ei()
    {
        Assert.StartsWith("「壊」", SukuyoReadingMaster.SankuPairOverview(SankuKind.Kai));
        Assert.StartsWith("「栄」", SukuyoReadingMaster.SankuPairOverview(SankuKind.Ei));
        Assert.StartsWith("安壊の関係", SukuyoReadingMaster.CompatibilityAdvice(SankuKind.Kai, "恋愛"));
        Assert.StartsWith("栄親の関係", SukuyoReadingMaster.CompatibilityAdvice(SankuKind.Ei, "恋愛"));
        Assert.Contains("「壊」の日は平時は注意、凌犯期間中は吉", RyohanLibrary.FindRyohanGroup(SankuKind.An)!.Body);
    }

    [Fact]
    public void Special_day_keys_come_from_the_engine_table()
    {
        var map = SukuyoLifeReadingMaster.SpecialKindToMap(SpecialDayKind.Kanro);

        Assert.Equal(7, map.Count);
        Assert.Equal(("軫", "軫"), SukuyoLifeReadingMaster.DayPairKeys(map, DayOfWeek.Sunday));
    }
}
