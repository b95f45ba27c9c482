/*
 * Scores two charts' compatibility from the mansion relation each person's natal mansion has to
 * the other. Only a's view of b sets the label, base score and theme scores; b's view is carried
 * for display and the summary. Each direction is checked separately against the rokugai set.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

public static class SukuyoCompatibilityAnalyzer
{
    public static SukuyoCompatibilityResult Analyze(SukuyoChart a, SukuyoChart b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);

        var aToB = a.RelationMap[b.Honmei.Id];
        var bToA = b.RelationMap[a.Honmei.Id];
        var label = aToB.Label;
        var baseScore = BaseScoreOf(aToB);

        // Each side is tested on its own K value, so one can fall in the set while the other does
        // not; the name stays null when it does not.
        var aInRokugai = ShukuTables.RokugaiK.Contains(aToB.K);
        var aRokugai = aInRokugai ? ShukuTables.RokugaiName[aToB.K] : null;
        var bInRokugai = ShukuTables.RokugaiK.Contains(bToA.K);
        var bRokugai = bInRokugai ? ShukuTables.RokugaiName[bToA.K] : null;

        var scores = new Dictionary<string, int>
        {
            ["恋愛"] = Blend(baseScore, aToB, 1.1, 0.9),
            ["結婚"] = Blend(baseScore, aToB, 1.0, 1.0),
            ["仕事"] = Blend(baseScore, aToB, 0.9, 1.05),
            ["友情"] = Blend(baseScore, aToB, 1.05, 0.95),
            ["家族"] = Blend(baseScore, aToB, 0.95, 1.0),
        };

        var summary = $"{a.Profile.DisplayName}様から見た{b.Profile.DisplayName}様は「{aToB.Label}」、{b.Profile.DisplayName}様から見た{a.Profile.DisplayName}様は「{bToA.Label}」という関係性の傾向です。";

        return new SukuyoCompatibilityResult(a, b, aToB, bToA, label, a.Honmei.Group, b.Honmei.Group,
            aInRokugai, aRokugai, bInRokugai, bRokugai, baseScore, scores, summary);
    }

    //表示用の目安なので絶対評価ではなく傾向として扱う。
    private static int BaseScoreOf(SankuRelation relation) => relation.Kind switch
    {
        SankuKind.Mei => 68,
        SankuKind.Gyo or SankuKind.Tai => 80,
        SankuKind.Ei or SankuKind.Shin => relation.Distance switch { SankuDistance.Near => 96, SankuDistance.Middle => 90, _ => 85 },
        SankuKind.Sui or SankuKind.Yu => relation.Distance switch { SankuDistance.Near => 82, SankuDistance.Middle => 76, _ => 70 },
        SankuKind.An or SankuKind.Kai => relation.Distance switch { SankuDistance.Near => 60, SankuDistance.Middle => 55, _ => 50 },
        SankuKind.Ki or SankuKind.Sei => relation.Distance switch { SankuDistance.Near => 65, SankuDistance.Middle => 60, _ => 55 },
        _ => 50,
    };

    private static int Blend(int baseScore, SankuRelation relation, double weightNear, double weightFar)
    {
        // Near and Far relations scale the base score by the theme's two weights; Middle or any
        // other distance leaves it unchanged.
        var multiplier = relation.Distance switch { SankuDistance.Near => weightNear, SankuDistance.Far => weightFar, _ => 1.0 };
        // The product is rounded half away from zero and capped to 0–100; for example Ei at Near
        // distance gives 96 × 1.1 = 105.6, rounded to 106, then clamped to 100 for 恋愛.
        return Math.Clamp((int)Math.Round(baseScore * multiplier, MidpointRounding.AwayFromZero), 0, 100);
    }

    /// <summary>
    /// Same names, in the same order, as the keys of the scores dictionary built in Analyze.
    /// </summary>
    private static readonly IReadOnlyList<string> ThemeNames = ["恋愛", "結婚", "仕事", "友情", "家族"];
    public static IReadOnlyList<string> Themes => ThemeNames;
}
