/*
 * Holds the screen's fixed lookup data: glossary terms, one life area per relationship pair, and
 * Japanese weekday names.
 */
using System.Collections.Generic;
using FortuneKit.Presentation.ViewModels;

namespace SukuyoPro.Presentation.ViewModels;

/// <summary>この画面で使う主要な処理や表示状態をまとめます。</summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    private static readonly string[] CoreGlossaryTerms =
    [
        "本命宿",
        "三九の秘法",
        "業",
        "胎",
        "六害宿",
        "凌犯期間",
        "甘露日",
        "開運カレンダー"
    ];

    /// <summary>
    /// Each pair name maps to exactly one life area; a lookup by any other key finds nothing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> DomainByPairName = new Dictionary<string, string>
    {
        ["命"] = "健康",
        ["栄親"] = "恋愛",
        ["友衰"] = "家族",
        ["安壊"] = "金運",
        ["危成"] = "仕事",
        ["業胎"] = "学び"
    };

    /// <summary>
    /// Sunday comes first, so index 0 is 日曜, matching .NET DayOfWeek numbering.
    /// </summary>
    private static readonly string[] WeekdayNamesJa = ["日曜", "月曜", "火曜", "水曜", "木曜", "金曜", "土曜"];
}
