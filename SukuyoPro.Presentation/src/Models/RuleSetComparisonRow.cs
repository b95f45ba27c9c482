namespace SukuyoPro.Presentation.Models;

/// <summary>
/// 流儀比較ダイアログ用の 1 行表示データ。
/// </summary>
/// <param name="DisplayName">流儀表示名。</param>
/// <param name="HonmeiShuku">本命宿。</param>
/// <param name="YearFortuneMethodName">吉凶作用宿年運方式。</param>
/// <param name="RyohanUsage">両半会の使用。</param>
public sealed record RuleSetComparisonRow(
    string DisplayName,
    string HonmeiShuku,
    string YearFortuneMethodName,
    string RyohanUsage,
    string SpecialDayUsage,
    string RokugaiUsage,
    string DifferenceMemo);
