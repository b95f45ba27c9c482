/*
 * Immutable records that carry finished labels, flags and scores to the views; they hold no logic,
 * and rows with equal fields compare as equal.
 */
namespace SukuyoPro.Presentation.Models;

public sealed record ShukuRelationRow(
    int ShukuId,
    string ShukuName,
    string ShukuShortName,
    string GroupName,
    string PairName,
    string Label,
    bool IsKichi,
    bool IsRokugai,
    string Week);

public sealed record AnnualRow(
    int DisplayYear,
    string StartLabel,
    string ShukuOrKuyoLabel,
    string RelationLabel,
    string Symbol,
    int Score,
    bool IsCurrent);

/// <summary>
/// A leap month shares its LunarMonth number with the regular month, so IsLeapMonth is what tells
/// the two apart.
/// </summary>
public sealed record MonthlyRow(
    int LunarMonth,
    bool IsLeapMonth,
    string PeriodLabel,
    string ShukuLabel,
    string RelationLabel,
    bool IsRyohanMonth,
    string Symbol,
    int Score,
    bool IsCurrent);
