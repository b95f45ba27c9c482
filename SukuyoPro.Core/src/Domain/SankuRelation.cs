/*
 * Immutable record relating two mansion ids, with classification fields and display labels.
 */
namespace SukuyoPro.Core.Domain;

public sealed record SankuRelation(
    int FromShukuId,
    int TargetShukuId,
    int K,
    SankuKind Kind,
    SankuDistance Distance,
    SankuWeek Week,
    bool IsKichi,
    string PairName,
    string Label);
