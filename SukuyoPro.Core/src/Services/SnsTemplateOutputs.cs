/*
 * Sealed records hold structured output for SNS templates; the week and month cards nest row
 * records inside read-only lists, and records compare by value.
 */
namespace SukuyoPro.Core.Services;

/// <summary>SNS テンプレート向けの構造化出力型。</summary>
public sealed record SnsTodayShukuCard(
    DateOnly Date,
    string ShukuName,
    string ShukuShortName,
    string Keywords,
    string ShortSummary,
    string GroupName,
    string SpecialDayLabel);

public sealed record SnsWeekShukuRow(
    DateOnly Date,
    string ShukuShortName,
    string SpecialDayLabel);

/// <summary>
/// Days holds one SnsWeekShukuRow per listed date; the record itself does not check the count.
/// </summary>
public sealed record SnsWeekShukuCard(
    DateOnly WeekStart,
    IReadOnlyList<SnsWeekShukuRow> Days);

public sealed record SnsSpecialDayRow(
    DateOnly Date,
    string ShukuShortName,
    string Label);

/// <summary>
/// Each period is a pair of start and end dates in an unnamed tuple.
/// </summary>
public sealed record SnsMonthlyRyohanCard(
    DateOnly MonthStart,
    IReadOnlyList<(DateOnly Start, DateOnly End)> RyohanPeriods,
    IReadOnlyList<SnsSpecialDayRow> SpecialDays);

public sealed record SnsShukuIntroCard(
    string ShukuName,
    string ShukuShortName,
    string Kana,
    string Sanskrit,
    string GroupName,
    string Shijin,
    string Keywords,
    string ShortSummary);
