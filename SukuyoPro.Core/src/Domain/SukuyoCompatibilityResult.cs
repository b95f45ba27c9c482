/*
 * Immutable record for a two-chart comparison: both charts, each direction's relation and rokugai
 * data, each chart's group, and the scores.
 */
namespace SukuyoPro.Core.Domain;

public sealed record SukuyoCompatibilityResult(
    SukuyoChart A,
    SukuyoChart B,
    SankuRelation AtoB,
    SankuRelation BtoA,
    string PairLabel,
    ShukuGroup GroupA,
    ShukuGroup GroupB,
    bool AtoBIsRokugai,
    string AtoBRokugaiName,
    bool BtoAIsRokugai,
    string BtoARokugaiName,
    int TotalScore,
    IReadOnlyDictionary<string, int> ThemeScores,
    string Summary);
