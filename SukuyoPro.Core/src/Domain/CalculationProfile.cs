namespace SukuyoPro.Core.Domain;

/// <summary>
/// 計算に影響する設定。年運方式の切替はここで行う（九曜流年法 / 27宿方式）。
/// </summary>
public sealed record CalculationProfile(
    YearFortuneMethod YearFortune = YearFortuneMethod.YearShuku27,
    bool UseRyohan = true,
    bool UseSpecialDays = true,
    bool UseRokugai = true);
