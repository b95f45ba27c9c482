/*
 * Compatibility passages per pair group (命, 栄親, 友衰, 安壊, 危成, 業胎) and perspective
 * (friend, romance, colleague, family, longterm), keyed "{pair}-{perspective}", from
 * SukuyoReadingMaster.CompatibilityAdvice under the matching aspect (友情, 恋愛, 仕事, 家族, 結婚).
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Text.Library;

public static class CompatGroupLibrary
{
    /// <summary>Perspective key, the CompatibilityAdvice aspect it reads, and its label.</summary>
    private static readonly (string Key, string Aspect, string Label)[] Perspectives =
    [
        ("friend", "友情", "友人"),
        ("romance", "恋愛", "恋人"),
        ("colleague", "仕事", "仕事仲間"),
        ("family", "家族", "家族"),
        ("longterm", "結婚", "長く連れ添うパートナー"),
    ];

    internal static IReadOnlyList<PremiumReadingEntry> Entries { get; } =
        PremiumReadingLibrary.PairGroups.SelectMany(kind => Perspectives.Select(p => new PremiumReadingEntry(
            "相性グループ×視点",
            $"{PremiumReadingLibrary.PairKey(kind)}-{p.Key}",
            $"{ShukuTables.PairNameOf(kind)}の相性（{p.Label}）",
            $"{p.Label}として見た場合：{SukuyoReadingMaster.CompatibilityAdvice(kind, p.Aspect)}"))).ToList();

    /// <summary>The passage for kind's pair group; both kinds of a pair find the same one.</summary>
    public static PremiumReadingEntry? Find(SankuKind kind, string perspective) =>
        Entries.FirstOrDefault(e => e.Key == $"{PremiumReadingLibrary.PairKey(kind)}-{perspective}");
}
