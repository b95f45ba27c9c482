/*
 * The year mansions of the 27-mansion year method: one passage per mansion on how to spend its
 * year, keyed "{shukuId}-way", composed from the mansion's ShukuInfo. Find returns null for any
 * other id or theme.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Text.Library;

public static class AnnualShukuLibrary
{
    private const string Category = "年運27宿×テーマ";

    internal static IReadOnlyList<PremiumReadingEntry> Entries { get; } = ShukuTables.All.Select(Build).ToList();

    public static PremiumReadingEntry? Find(int yearShukuId, string theme) =>
        Entries.FirstOrDefault(e => e.Key == $"{yearShukuId}-{theme}");

    private static PremiumReadingEntry Build(ShukuInfo info)
    {
        string keywords = string.Join("・", info.Keywords.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        return new PremiumReadingEntry(
            Category,
            $"{info.Id}-way",
            $"{info.Name}の年の過ごし方",
            $"27宿year方式で{info.Name}が巡る年は、{info.Name}の象意「{keywords}」が一年の基調となります。" +
            $"{info.Name}は、{info.ShortSummary}この象意を自分の行動に取り入れることが、この年の流れに乗る過ごし方です。");
    }
}
