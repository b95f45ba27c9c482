/*
 * Immutable chart result bundling inputs, rule set, derived mansions and an int-keyed relation
 * map; record equality compares those collections by reference, not contents.
 */
namespace SukuyoPro.Core.Domain;

public sealed record SukuyoChart(
    BirthProfile Profile,
    CalculationProfile Calculation,
    string RuleSetId,
    LunarDate BirthLunar,
    ShukuInfo Honmei,
    ShukuInfo GyoShuku,
    ShukuInfo TaiShuku,
    IReadOnlyList<ShukuInfo> RokugaiShuku,
    IReadOnlyDictionary<int, SankuRelation> RelationMap,
    string BoundaryBasis,
    string MastersUsed,
    string EngineVersion);
