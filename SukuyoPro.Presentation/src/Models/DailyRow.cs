/*
 * Defines one immutable, value-equal row per day, holding preformatted display text alongside a
 * numeric score and boolean flags.
 */
namespace SukuyoPro.Presentation.Models;

public sealed record DailyRow(
    string Date,
    string LunarLabel,
    string Weekday,
    string ShukuLabel,
    string RelationLabel,
    string SpecialDayLabel,
    bool IsRyohan,
    bool IsRokugaiKyo,
    int Score,
    string Symbol,
    string Note,
    bool IsToday);
