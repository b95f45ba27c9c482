/*
 * The nine stars of the nine-star year method: one passage per star on the theme of its year,
 * keyed "{kuyo}-theme" (lower-case member name), composed from SukuyoReadingMaster.KuyoYearMeaning.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Text.Library;

public static class KuyoLibrary
{
    private const string Category = "九曜流年×視点";

    internal static IReadOnlyList<PremiumReadingEntry> Entries { get; } =
        Enum.GetValues<Kuyo>().Select(kuyo => new PremiumReadingEntry(
            Category,
            Key(kuyo, "theme"),
            $"{ShukuTables.KuyoDisplayName(kuyo)}の年のテーマ",
            $"九曜流年法で{ShukuTables.KuyoDisplayName(kuyo)}が巡る年のテーマです。{SukuyoReadingMaster.KuyoYearMeaning(kuyo)}")).ToList();

    public static PremiumReadingEntry? Find(Kuyo kuyo, string viewpoint) =>
        Entries.FirstOrDefault(e => e.Key == Key(kuyo, viewpoint));

    private static string Key(Kuyo kuyo, string viewpoint) => $"{kuyo.ToString().ToLowerInvariant()}-{viewpoint}";
}
