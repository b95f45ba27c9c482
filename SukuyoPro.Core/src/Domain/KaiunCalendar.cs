using System;
using System.Collections.Generic;

namespace SukuyoPro.Core.Domain;

/// <summary>月運表示用の統合DTO。</summary>
public sealed record MonthlyFortuneRow(
    int LunarYear,
    int LunarMonth,
    bool IsLeapMonth,
    DateOnly StartDate,
    DateOnly EndDate,
    ShukuInfo MonthShuku,
    SankuRelation Relation,
    bool IsRyohanMonth,
    int Score,
    string Symbol);

/// <summary>年運表示用の統合DTO。</summary>
public sealed record AnnualFortuneRow(
    int DisplayYear,
    DateOnly StartDate,
    DateOnly EndDate,
    YearFortuneMethod Method,
    ShukuInfo? YearShuku,
    SankuRelation? Relation,
    Kuyo? KuyoStar,
    string Label,
    int Score,
    string Symbol);

/// <summary>カウンセリングシート一括生成の戻り値。</summary>
public sealed record KaiunCalendarResult(
    DateOnly From,
    DateOnly To,
    IReadOnlyList<DailyFortuneRow> Days,
    IReadOnlyList<DailyFortuneRow> RecommendedDays,
    IReadOnlyList<DailyFortuneRow> CautionDays,
    IReadOnlyList<(DateOnly Start, DateOnly End)> RyohanPeriods);
