using FortuneKit.Domain;

namespace SukuyoPro.Core.Domain;

/// <summary>指定日の算出結果。</summary>
public sealed record DailyFortuneRow(
    DateOnly Date,
    LunarDate Lunar,
    ShukuInfo DayShuku,
    DayOfWeek Weekday,
    SankuRelation Relation,
    SpecialDayKind SpecialDay,
    bool IsRyohan,
    bool IsInverted,
    bool EffectiveKichi,
    bool IsRokugaiDay,
    bool IsRokugaiKyo,
    int Score,
    string Symbol,
    string Note);
