/*
 * Defines one cross-customer follow-up item and the fixed kind names used to filter such items.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Core.Services;

/// <summary>全顧客を横断して、誰にアクションすべきかを並べた1件。</summary>
public sealed record SukuyoFollowUpEvent(string CustomerId, string CustomerName, DateOnly Date, string Kind, string Title, string Detail);

/// <summary>変化点タイムラインの種別とは別軸で、フォロー一覧に絞り込みを出すための種別名。</summary>
public static class SukuyoFollowUpKinds
{
    public const string YearFortune = "年運";
    public const string Ryohan = "凌犯期間";
    public const string Birthday = "誕生日";

    /// <summary>
    /// All keeps filter order: year fortune, adverse period, birthday; 凌犯期間 matches the timeline's
    /// adverse-period category string.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [YearFortune, Ryohan, Birthday];
}
