/*
 * Passages on using the special days (甘露日, 金剛峯日, 羅刹日) per day domain, keyed
 * "{kind}-{domain}" (lower-case member name): SpecialDayMeaning, then the weekday and mansion
 * pairs that make the day (read from ShukuTables through SukuyoLifeReadingMaster).
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Text.Library;

public static class SpecialDayLibrary
{
    private static readonly SpecialDayKind[] Kinds = [SpecialDayKind.Kanro, SpecialDayKind.Kongobu, SpecialDayKind.Rasetsu];
    private static readonly string[] WeekdayNames = ["日曜", "月曜", "火曜", "水曜", "木曜", "金曜", "土曜"];

    internal static IReadOnlyList<PremiumReadingEntry> Entries { get; } =
        Kinds.SelectMany(kind => PremiumReadingLibrary.DayDomains.Select(domain => Build(kind, domain))).ToList();

    /// <summary>The passage for a special-day kind and a day domain (general, personality, work, health).</summary>
    public static PremiumReadingEntry? Find(SpecialDayKind kind, string domain) =>
        Entries.FirstOrDefault(e => e.Key == $"{kind.ToString().ToLowerInvariant()}-{domain}");

    private static PremiumReadingEntry Build(SpecialDayKind kind, string domain)
    {
        string name = kind switch { SpecialDayKind.Kanro => "甘露日", SpecialDayKind.Kongobu => "金剛峯日", _ => "羅刹日" };
        string label = PremiumReadingLibrary.DomainLabel(domain)!;
        var map = SukuyoLifeReadingMaster.SpecialKindToMap(kind);
        string days = string.Join("・", Enum.GetValues<DayOfWeek>().Select(d =>
        {
            var (sel, opp) = SukuyoLifeReadingMaster.DayPairKeys(map, d);
            return $"{WeekdayNames[(int)d]}×{string.Join("・", new[] { sel, opp }.Distinct().Select(s => s + "宿"))}";
        }));
        return new PremiumReadingEntry(
            "特殊日の活用",
            $"{kind.ToString().ToLowerInvariant()}-{domain}",
            $"{name}の活用（{label}）",
            $"{SukuyoReadingMaster.SpecialDayMeaning(kind)}{name}になるのは、{days}の日です。" +
            $"{label}の面でも、この日の性質を予定づくりの目安にしてください。");
    }
}
