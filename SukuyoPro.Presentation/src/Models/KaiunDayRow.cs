namespace SukuyoPro.Presentation.Models;

/// <summary>
/// 開運カレンダー月表示用 1 日分の行。
/// </summary>
public sealed record KaiunDayRow(
    string Date,
    string Weekday,
    string ShukuLabel,
    string RelationLabel,
    string SpecialDayLabel,
    int Score,
    string Symbol,
    bool IsCaution);
