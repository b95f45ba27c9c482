/*
 * Holds a lunar calendar date and builds its display label once, at construction.
 */
namespace SukuyoPro.Core.Domain;

public sealed record LunarDate(
    int LunarYear,
    int LunarMonth,
    int LunarDay,
    bool IsLeapMonth)
{
    /// <summary>
    /// A leap month inserts 閏, e.g. year 2024, leap month 4, day 10 gives 旧暦2024年閏4月10日.
    /// </summary>
    public string Label { get; } =
        $"旧暦{LunarYear}年{(IsLeapMonth ? "閏" : "")}{LunarMonth}月{LunarDay}日";
}
