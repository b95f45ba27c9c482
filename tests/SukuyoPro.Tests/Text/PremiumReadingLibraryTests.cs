/*
 * The premium libraries as the viewer and the reports read them: every category the library
 * viewer lists, every key the generator and the reports look up, and the texts the libraries are
 * composed from (the 安壊 texts under Kai, the special-day weekday table).
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Text;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Tests.Text;

public sealed class PremiumReadingLibraryTests
{
    [Fact]
    public void Every_viewer_category_has_entries_with_unique_keys()
    {
        string[] viewerCategories =
        [
            "27宿×分野", "三九関係×距離", "三九関係×場面", "年運27宿×テーマ", "九曜流年×視点", "六害宿の心得",
            "特殊日の活用", "凌犯期間の心得", "月運活用×関係グループ", "日運（週）の活かし方", "相性グループ×視点",
        ];
        var entries = PremiumReadingLibrary.AllEntries().ToList();

        Assert.Equal(viewerCategories.Order(), entries.Select(e => e.Category).Distinct().Order());
        Assert.All(entries, e => Assert.False(string.IsNullOrWhiteSpace(e.Title) || string.IsNullOrWhiteSpace(e.Body), e.Key));
        Assert.Equal(entries.Count, entries.Select(e => e.Category + "/" + e.Key).Distinct().Count());
    }

    [Fact]
    public void Every_key_the_callers_look_up_finds_an_entry_of_the_library()
    {
        var all = PremiumReadingLibrary.AllEntries().ToHashSet();
        void Found(PremiumReadingEntry? e) => Assert.True(e is not null && all.Contains(e));

        for (int id = 1; id <= 27; id++)
        {
            foreach (string domain in new[] { "general", "personality", "love", "work", "money", "health" }) Found(ShukuDomainLibrary.Find(id, domain));
            Found(AnnualShukuLibrary.Find(id, "way"));
        }
        foreach (Kuyo kuyo in Enum.GetValues<Kuyo>()) Found(KuyoLibrary.Find(kuyo, "theme"));
        foreach (int k in ShukuTables.RokugaiK) Found(RyohanLibrary.FindRokugai(k));
        foreach (SankuKind kind in Enum.GetValues<SankuKind>())
        {
            Found(RyohanLibrary.FindRyohanGroup(kind));
            Found(GetsuNichiLibrary.FindGetsuun(kind, "way"));
            foreach (string p in new[] { "friend", "romance", "colleague", "family", "longterm" }) Found(CompatGroupLibrary.Find(kind, p));
        }
        foreach (string domain in new[] { "general", "personality", "work", "health" })
        {
            foreach (SankuWeek week in Enum.GetValues<SankuWeek>()) Found(GetsuNichiLibrary.FindNichiun(week, domain));
            foreach (var kind in new[] { SpecialDayKind.Kanro, SpecialDayKind.Kongobu, SpecialDayKind.Rasetsu }) Found(SpecialDayLibrary.Find(kind, domain));
        }

        Assert.Null(ShukuDomainLibrary.Find(28, "general"));
        Assert.Null(RyohanLibrary.FindRokugai(2));
        Assert.Same(RyohanLibrary.FindRyohanGroup(SankuKind.An), RyohanLibrary.FindRyohanGroup(SankuKind.Kai));
        Assert.Contains("「壊」の日は平時は注意、凌犯期間中は吉", RyohanLibrary.FindRyohanGroup(SankuKind.Kai)!.Body);
    }

    [Fact]
    public void The_an_kai_texts_are_reached_through_kai_and_the_ei_texts_through_ei()
    {
        Assert.StartsWith("「壊」", SukuyoReadingMaster.SankuPairOverview(SankuKind.Kai));
        Assert.StartsWith("「栄」", SukuyoReadingMaster.SankuPairOverview(SankuKind.Ei));
        Assert.StartsWith("安壊の関係", SukuyoReadingMaster.CompatibilityAdvice(SankuKind.Kai, "恋愛"));
        Assert.StartsWith("栄親の関係", SukuyoReadingMaster.CompatibilityAdvice(SankuKind.Ei, "恋愛"));
    }

    [Theory]
    [InlineData(DayOfWeek.Sunday, SpecialDayKind.Kanro, "軫")]
    [InlineData(DayOfWeek.Monday, SpecialDayKind.Kongobu, "女")]
    [InlineData(DayOfWeek.Saturday, SpecialDayKind.Rasetsu, "柳")]
    public void Special_day_keys_come_from_the_engine_table(DayOfWeek weekday, SpecialDayKind kind, string mansion)
    {
        var map = SukuyoLifeReadingMaster.SpecialKindToMap(kind);

        Assert.Equal(7, map.Count);
        Assert.Equal((mansion, mansion), SukuyoLifeReadingMaster.DayPairKeys(map, weekday));
    }
}
