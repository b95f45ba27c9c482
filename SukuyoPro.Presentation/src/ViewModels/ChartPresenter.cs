/*
 * Converts an already computed SukuyoChart into ready-made strings and row lists for display,
 * doing no calculation of its own. All the work happens once in the constructor and every property
 * is get-only, so a changed chart needs a new presenter. Most labels copy chart fields.
 * RokugaiText looks up a name for each harmful mansion from its k value relative to the honmei.
 * RelationRows holds one row for each mansion id from 1 to 27, built from the chart's RelationMap.
 */
using System.Linq;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Presentation.Models;

namespace SukuyoPro.Presentation.ViewModels;

/// <summary>
/// 算出済みの <see cref="SukuyoChart"/> を表示行へ変換するプレゼンタ（計算はしない）。
/// </summary>
public sealed class ChartPresenter
{
    public ChartPresenter(SukuyoChart chart)
    {
        Chart = chart;
        var p = chart.Profile;
        HeaderLine =
            $"{p.DisplayName} 様（{p.BirthDate:yyyy/MM/dd}{(p.BirthTime is { } t ? $" {t:HH:mm}" : "")}・{GenderLabel(p.Gender)}）";
        HonmeiLabel = $"本命宿 {chart.Honmei.Name}（{chart.Honmei.ShortName}）";
        GyoShukuLabel = $"業宿 {chart.GyoShuku.Name}（{chart.GyoShuku.ShortName}）";
        TaiShukuLabel = $"胎宿 {chart.TaiShuku.Name}（{chart.TaiShuku.ShortName}）";
        GroupLabel = "七科分宿 " + chart.Honmei.GroupName;
        ShijinLabel = "四神 " + chart.Honmei.Shijin;
        BirthLunarLabel = chart.BirthLunar.Label;
        RuleSetLabel = chart.RuleSetId;
        BoundaryBasis = chart.BoundaryBasis;
        MastersUsed = chart.MastersUsed;
        EngineVersion = chart.EngineVersion;
        RokugaiText = string.Join(
            "・",
            chart.RokugaiShuku.Select(s =>
            {
                // SankuK derives k from the honmei id and the harmful mansion's id. A k missing
                // from RokugaiName falls back to an empty string, giving "…宿（）" instead of
                // throwing.
                var k = ShukuTables.SankuK(chart.Honmei.Id, s.Id);
                var rokugaiName = ShukuTables.RokugaiName.GetValueOrDefault(k, "");
                return s.ShortName + "宿（" + rokugaiName + "）";
            }));
        // The harmful-mansion row reuses RokugaiText so both displays stay identical. The k values
        // in the third column are fixed text, not read from the chart.
        FactRows =
        [
            new ChartFactRow("本命宿", chart.Honmei.Name + "（" + chart.Honmei.ShortName + "）", chart.Honmei.Kana + "・" + chart.Honmei.Sanskrit),
            new ChartFactRow("七科分宿", chart.Honmei.GroupName, "性質7グループによる副読み"),
            new ChartFactRow("四神方位", chart.Honmei.Shijin, "本命宿が帰属する方位グループ"),
            new ChartFactRow("業宿（前世の因縁）", chart.GyoShuku.Name + "（" + chart.GyoShuku.ShortName + "）", "三九循環 k=10"),
            new ChartFactRow("胎宿（来世の縁）", chart.TaiShuku.Name + "（" + chart.TaiShuku.ShortName + "）", "三九循環 k=19"),
            new ChartFactRow("六害宿（6宿）", RokugaiText, "命-意-事-克-聚-同（k=1,4,10,13,16,20）"),
            new ChartFactRow("旧暦（生年月日）", chart.BirthLunar.Label, "月切り方式の基準"),
        ];
        KeywordRows =
        [
            new ChartFactRow("象意（本命宿）", chart.Honmei.Keywords, chart.Honmei.ShortSummary),
        ];
        // Holds the ids of the harmful mansions so each relation row can be flagged with a set
        // lookup.
        var rokugaiIds = new System.Collections.Generic.HashSet<int>(chart.RokugaiShuku.Select((ShukuInfo s) => s.Id));
        RelationRows =
        [
            .. Enumerable.Range(1, 27).Select((int id) =>
            {
                ShukuInfo x = ShukuTables.Get(id);
                // Expects an entry in RelationMap for every id from 1 to 27.
                SankuRelation r = chart.RelationMap[id];
                return new ShukuRelationRow(id, x.Name, x.ShortName, x.GroupName, r.PairName, r.Label, r.IsKichi, rokugaiIds.Contains(id), ShukuTables.WeekDisplayName(r.Week));
            }),
        ];
    }

    public SukuyoChart Chart { get; }

    public string HeaderLine { get; }

    public string HonmeiLabel { get; }

    public string GyoShukuLabel { get; }

    public string TaiShukuLabel { get; }

    public string GroupLabel { get; }

    public string ShijinLabel { get; }

    public string BirthLunarLabel { get; }

    public string RuleSetLabel { get; }

    public string BoundaryBasis { get; }

    public string MastersUsed { get; }

    public string EngineVersion { get; }

    public string RokugaiText { get; }

    public System.Collections.Generic.IReadOnlyList<ChartFactRow> FactRows { get; }

    public System.Collections.Generic.IReadOnlyList<ChartFactRow> KeywordRows { get; }

    public System.Collections.Generic.IReadOnlyList<ShukuRelationRow> RelationRows { get; }

    /// <summary>
    /// Any value other than Male or Female, including undefined enum values, gets the unspecified
    /// label.
    /// </summary>
    public static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別未指定",
    };
}
