/*
 * The 27 mansions × six domains (general, personality, love, work, money, health): one passage per
 * pair, keyed "{shukuId}-{domain}", composed from the mansion's ShukuInfo and the per-mansion texts
 * of SukuyoReadingMaster. Find returns null for an id outside 1..27 or an unknown domain.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Text.Library;

public static class ShukuDomainLibrary
{
    private const string Category = "27宿×分野";
    private static readonly string[] Domains = ["general", "personality", "love", "work", "money", "health"];

    internal static IReadOnlyList<PremiumReadingEntry> Entries { get; } =
        ShukuTables.All.SelectMany(info => Domains.Select(domain => Build(info, domain))).ToList();

    public static PremiumReadingEntry? Find(int shukuId, string domain) =>
        Entries.FirstOrDefault(e => e.Key == $"{shukuId}-{domain}");

    private static PremiumReadingEntry Build(ShukuInfo info, string domain)
    {
        int id = info.Id;
        string body = domain switch
        {
            "general" => $"{info.Name}（{info.GroupName}・{info.Shijin}）は、{info.ShortSummary}{SukuyoReadingMaster.Kaiun(id)}",
            "personality" => SukuyoReadingMaster.Personality(id) + SukuyoReadingMaster.Interpersonal(id),
            "love" => SukuyoReadingMaster.Romance(id),
            "work" => SukuyoReadingMaster.Work(id),
            "money" => SukuyoReadingMaster.Money(id),
            _ => SukuyoReadingMaster.Health(id),
        };
        return new PremiumReadingEntry(Category, $"{id}-{domain}", $"{info.Name}×{PremiumReadingLibrary.DomainLabel(domain)}", body);
    }
}
