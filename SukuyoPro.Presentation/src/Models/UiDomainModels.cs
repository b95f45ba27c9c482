/*
 * Holds screen-facing records for compatibility and batch rows, a customer wrapper whose selection
 * flag notifies bindings, and label/value tables for rule-set options. Views list an axis with
 * Labels, turn the picked label back into a value with Parse, and preselect with LabelOf. Both
 * lookups fall back to the axis's first entry.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Presentation.Models;

/// <summary>グループ間相性表の 1 行。</summary>
public sealed record GroupPairRow(string NameA, string NameB, int Score, string Label);

/// <summary>バッチ本命宿の 1 行。</summary>
public sealed record BatchReadingRow(string DisplayName, string HonmeiShuku, string GroupName, string Error);

/// <summary>複数鑑定生成ダイアログ用の選択可能メンバー。</summary>
public sealed partial class SelectableMember : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    public SelectableMember(CustomerListItem customer)
    {
        Customer = customer;
    }

    public CustomerListItem Customer { get; }

    /// <summary>
    /// Both display properties are recomputed from Customer on every read; only IsSelected raises
    /// change notifications.
    /// </summary>
    public string DisplayName => Customer.DisplayName;

    public string BirthLabel => $"{Customer.BirthDate:yyyy/MM/dd}・{Customer.GenderLabel}";

    [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
    private bool _isSelected;
}

/// <summary>27宿ルールセット設定の選択肢軸（表示ラベル ⇔ 列挙値）。</summary>
public static class RuleSetAxisLabels
{
    /// <summary>
    /// The first entry of every axis is the fallback for unmatched labels and values, so keep the
    /// standard option first.
    /// </summary>
    public static readonly (string Label, YearFortuneMethod Value)[] YearFortune =
    [
        ("27宿year方式（標準・アンカー2011年=女宿）", YearFortuneMethod.YearShuku27),
        ("九曜流年法（数え年→羅睺-土-水-金-日-火-計都-月-木）", YearFortuneMethod.KuyoRyunen),
    ];

    public static readonly (string Label, bool Value)[] UseRyohan =
    [
        ("凌犯期間（七曜陵逼）判定・吉凶反転を採用する（標準）", true),
        ("凌犯期間の判定・吉凶反転を採用しない", false),
    ];

    public static readonly (string Label, bool Value)[] UseSpecialDays =
    [
        ("甘露日-金剛峯日-羅刹日を採用する（標準）", true),
        ("甘露日-金剛峯日-羅刹日を採用しない", false),
    ];

    public static readonly (string Label, bool Value)[] UseRokugai =
    [
        ("六害宿-六害日を採用する（標準）", true),
        ("六害宿-六害日を採用しない", false),
    ];

    public static IReadOnlyList<string> Labels<T>((string Label, T Value)[] axis)
        => axis.Select(a => a.Label).ToArray();

    /// <summary>
    /// When nothing matches, FirstOrDefault yields a tuple whose Label is null, which selects the
    /// first entry instead; the axis must be non-empty.
    /// </summary>
    public static string LabelOf<T>((string Label, T Value)[] axis, T value)
        => axis.FirstOrDefault(a => a.Value!.Equals(value)).Label ?? axis[0].Label;

    public static T Parse<T>((string Label, T Value)[] axis, string label)
    {
        var match = axis.FirstOrDefault(a => a.Label == label);
        // An unknown label falls back to the first entry, so Parse(UseRyohan, "other") returns
        // true.
        return match.Label is null ? axis[0].Value : match.Value;
    }
}
