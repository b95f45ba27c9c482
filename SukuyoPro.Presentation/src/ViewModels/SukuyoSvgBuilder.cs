/*
 * Builds self-contained SVG strings for the reading screens and printouts: two 27-mansion ring
 * charts, a day-by-day table for one month, a monthly bar graph, a yearly line graph, and
 * two-person compatibility figures. Every builder works the same way. It appends a root svg with a
 * viewBox, a full white background rect and a title to a StringBuilder, then draws shapes whose
 * later elements paint over earlier ones. The ring charts share the polar helpers SectorPathD and
 * PointAtRadius, which place angle -90° at the top and run clockwise on screen. All numbers pass
 * through F and all text through Esc, most of it after Trunc.
 */
namespace SukuyoPro.Presentation.ViewModels;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

/// <summary>
/// SVG（縮尺可能ベクター描画）文字列の生成
/// ・配色：前景 #1A1410 / 補助 #555555 / 罫線 #CCCCCC / 薄塗り #E8E8E8 / 淡灰面 #F2F2F2
/// ・font-family は "sans-serif"（環境依存のフォント指定を避ける）
/// ・曼荼羅（27宿の円環図）の角度は -90°＋i×13.333°（時計回り）、sin/cos で座標化
/// </summary>
public static class SukuyoSvgBuilder
{
    private const string Ink = "#1A1410";       // 前景
    private const string Sub = "#555555";       // 補助（凡例・注釈）
    private const string Line = "#CCCCCC";      // 罫線
    private const string Shade = "#E8E8E8";     // 薄塗り（六害宿・六害日）
    private const string Light = "#F2F2F2";     // 淡い面（吉宿・凌犯日・カード地）
    private const string Accent = "#1F2A30";    // 本命宿・月運の棒

    // ===== 宿曜盤（曼荼羅図形式） =====

    /// <summary>本命宿を真上（-90°）に置き、27宿と三九関係・六害・距離帯を環状に表す円形の図</summary>
    public static string BuildMandalaSvg(SukuyoChart chart)
    {
        // The center sits 26 units below the horizontal midpoint, so the ring spans y 36 to 496
        // inside the 506-high canvas and leaves the top strip for the title at y 20.
        const double cx = 240, cy = 266;
        const double outerR = 230;       // 外周
        const double innerR = 142.6;     // 内輪境界
        const double innerLabelR = 101.2;// 内輪帯の外周

        const double boardSize = 480;     // 盤領域の基準幅（x）
        const double ySub = 26;           // 下部注釈帯
        var svgW = boardSize;
        var svgH = boardSize + ySub;

        // These ids decide which wedges get the shade fill and the small label. The array is
        // searched once per wedge.
        int[] rokugaiIds = chart.RokugaiShuku.Select(s => s.Id).ToArray();   // 六害宿の集合

        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(svgW)} {F(svgH)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(svgW)}' height='{F(svgH)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='{F(10)}' y='20' font-size='14' font-weight='bold' fill='{Ink}'>宿曜盤 {Esc(Trunc(chart.Profile.DisplayName, 10))}様</text>");

        const double step = 360.0 / 27.0;
        for (var i = 0; i < 27; i++)
        {
            // Rotates the ring so wedge 0 is always the person's own mansion, wrapping 27 back to
            // 1. For example, with Honmei.Id 25, i=0 gives 24%27+1 = 25 and i=3 gives 27%27+1 = 1.
            // Every id from 1 to 27 is visited exactly once, so RelationMap is read for all 27.
            var sid = (chart.Honmei.Id - 1 + i) % 27 + 1;
            var info = ShukuTables.Get(sid);
            var rel = chart.RelationMap[sid];

            // 扇形：-90°＋i×13.333°、時計回り
            var azFrom = -90.0 + i * step;
            var azTo = azFrom + step;

            var isRokugai = rokugaiIds.Contains(sid);
            var isHonmei = sid == chart.Honmei.Id;

            // 外輪の塗り分け
            var fill = isHonmei ? Accent
                     : isRokugai ? Shade
                     : rel.IsKichi ? Light
                     : "#FFFFFF";
            var wedgePath = SectorPathD(cx, cy, innerR, outerR, azFrom, azTo);
            sb.Append($"<path d='{wedgePath}' fill='{fill}' stroke='{Line}' stroke-width='1'/>");

            // 業・胎の宿は外周寄りに黒帯
            if (rel.Kind is SankuKind.Gyo or SankuKind.Tai)
            {
                // The band runs from radius 219.4 to 225.4. It stays just inside the 230 outer
                // rim, so the rim stroke remains visible over it.
                const double band = 6.0;             // 黒帯の半径幅
                const double bandOuter = 225.4;      // 黒帯の外周
                var bandPath = SectorPathD(cx, cy, bandOuter - band, bandOuter, azFrom, azTo);
                sb.Append($"<path d='{bandPath}' fill='{Accent}' stroke='none'/>");
            }

            // 宿名＋関係テキスト
            var azMid = (azFrom + azTo) / 2;
            // White text is used only on the own-mansion wedge, because that is the only wedge
            // filled with the dark accent.
            var textColor = isHonmei ? "#FFFFFF" : Ink;
            // Ratio 0.78 puts the label centre at radius 179.4, inside the 142.6–230 ring. The
            // name is lifted 5 units and the relation label dropped 10 units around that point.
            var (tx, ty) = PointAtRadiusRatio(cx, cy, outerR, 0.78, azMid);
            sb.Append($"<text x='{F(tx)}' y='{F(ty - 5)}' text-anchor='middle' font-size='13' font-weight='bold' fill='{textColor}'>{Esc(info.ShortName)}</text>");
            var sankuLabel = isHonmei ? "命" : ShukuTables.KindDisplayName(rel.Kind);
            sb.Append($"<text x='{F(tx)}' y='{F(ty + 10)}' text-anchor='middle' font-size='11' fill='{textColor}'>{Esc(sankuLabel)}</text>");

            // 六害ラベル（本命以外）
            if (isRokugai && !isHonmei)
            {
                // Ratio 0.94 puts this mark at radius 216.2, close to the rim and clear of the two
                // centered labels.
                var (lx, ly) = PointAtRadiusRatio(cx, cy, outerR, 0.94, azMid);
                sb.Append($"<text x='{F(lx)}' y='{F(ly)}' text-anchor='middle' font-size='9' fill='{Sub}'>害</text>");
            }

            // 内輪帯（本命からの距離で塗り分け）
            string innerFill = rel.Distance switch
            {
                SankuDistance.Near => Accent,
                SankuDistance.Middle => Sub,
                SankuDistance.Far => Line,
                _ => "#FFFFFF",
            };
            // The inner band is drawn only when a distance class exists. Its radii, 92.5-5.1 =
            // 87.4 and 100+1.2 = 101.2, match the center disc radius and innerLabelR, so the band
            // fills exactly the ring between those two circles.
            if (rel.Distance != SankuDistance.None)
            {
                var innerWedgePath = SectorPathD(cx, cy, 92.5 - 5.1, 100.0 + 1.2, azFrom, azTo);
                sb.Append($"<path d='{innerWedgePath}' fill='{innerFill}' stroke='none'/>");
            }

            // 放射線（宿の区切り）
            var (lx1, ly1) = PointAtRadius(cx, cy, innerR, azFrom);
            var (lx2, ly2) = PointAtRadius(cx, cy, outerR, azFrom);
            sb.Append($"<line x1='{F(lx1)}' y1='{F(ly1)}' x2='{F(lx2)}' y2='{F(ly2)}' stroke='{Line}' stroke-width='0.6'/>");
        }

        // 四方の方位名（外周の外側）
        string[] dirLabels = ["東方青龍", "南方朱雀", "西方白虎", "北方玄武"];
        for (var i = 0; i < 4; i++)
        {
            // For i=0 the label angle is -90+45-90 = -135°, which is upper left. Each following
            // label moves 90° clockwise, at radius 253 just outside the rim.
            var az = -90 + i * 90;
            var (dx, dy) = PointAtRadiusRatio(cx, cy, outerR, 1.10, az + 45 - 90);
            sb.Append($"<text x='{F(dx)}' y='{F(dy)}' text-anchor='middle' font-size='9' fill='{Sub}'>{Esc(dirLabels[i])}</text>");
        }

        // 同心円（外周／内輪境界／内輪帯）
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(outerR)}' fill='none' stroke='{Ink}' stroke-width='1.2'/>");
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(innerR)}' fill='none' stroke='{Line}' stroke-width='1'/>");
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(innerLabelR)}' fill='none' stroke='{Line}' stroke-width='0.6'/>");
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(87.4)}' fill='none' stroke='{Ink}' stroke-width='1.2'/>");

        // 中央（本命宿）
        const double centerR = 87.4;

        // The white disc covers whatever lies inside radius 87.4, and the three centered text
        // lines are then written on top of it.
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(centerR)}' fill='#FFFFFF' stroke='{Ink}' stroke-width='1.2'/>");
        sb.Append($"<text x='{F(cx)}' y='{F(cy - 14)}' text-anchor='middle' font-size='11' fill='{Sub}'>本命宿</text>");
        sb.Append($"<text x='{F(cx)}' y='{F(cy + 12)}' text-anchor='middle' font-size='22' font-weight='bold' fill='{Ink}'>{Esc(chart.Honmei.ShortName)}宿</text>");
        sb.Append($"<text x='{F(cx)}' y='{F(cy + 30)}' text-anchor='middle' font-size='10' fill='{Sub}'>{Esc(Trunc(chart.Honmei.GroupName, 6))}</text>");

        sb.Append("</svg>");
        return sb.ToString();
    }

    // ===== 生涯円環図（三九グループ帯＋当年年宿マーカー＋六害点） =====

    /// <summary>本命宿を真上に置き、27宿を三九関係の6グループ色で塗り分けた環状図
    /// （当年の年宿を太枠で、六害宿を黒点で示し、下部に凡例と注記を置く）</summary>
    public static string BuildSankuLifetimeWheelSvg(SukuyoChart chart, AnnualFortuneRow? currentYear)
    {
        // The center is again 26 below the midpoint, so the ring spans y 36 to 456. The legend
        // area starts below 466.
        const double cx = 220, cy = 246;
        const double outerR = 210;
        const double innerR = 115.5;
        const double boardSize = 440;
        const double ySub = 26;
        const double yLegend = 120;
        var svgW = boardSize;
        var svgH = boardSize + ySub + yLegend;

        var rokugaiIds = chart.RokugaiShuku.Select(s => s.Id).ToHashSet();
        // This is null when no year row is passed or the row carries no year mansion. A null never
        // equals a wedge id, so then no wedge gets the thick frame or the marker.
        var yearShukuId = currentYear?.YearShuku?.Id;

        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(svgW)} {F(svgH)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(svgW)}' height='{F(svgH)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='{F(10)}' y='20' font-size='14' font-weight='bold' fill='{Ink}'>生涯円環図 {Esc(Trunc(chart.Profile.DisplayName, 10))}様</text>");

        const double step = 360.0 / 27.0;
        for (var i = 0; i < 27; i++)
        {
            var sid = (chart.Honmei.Id - 1 + i) % 27 + 1;
            var info = ShukuTables.Get(sid);
            var rel = chart.RelationMap[sid];
            var azFrom = -90.0 + i * step;
            var azTo = azFrom + step;
            var isHonmei = sid == chart.Honmei.Id;
            bool isYearThis = yearShukuId == sid;
            // The wedge color depends only on the relation kind. The own mansion and the six-harm
            // mansions do not override it here; the latter are marked with dots instead.
            var fill = GroupShade(rel.Kind);

            // 外輪の扇（6グループ色）
            var wedge = SectorPathD(cx, cy, innerR, outerR, azFrom, azTo);
            sb.Append($"<path d='{wedge}' fill='{fill}' stroke='{Line}' stroke-width='1'/>");
            // The same path is stroked a second time with no fill, so the thick frame sits over
            // the normal 1-unit outline.
            if (isYearThis)
            {
                // 当年の年宿は太枠
                sb.Append($"<path d='{wedge}' fill='none' stroke='{Ink}' stroke-width='3'/>");
            }

            var azMid = (azFrom + azTo) / 2;
            // This compares the string that GroupShade returned, so these literals must stay equal
            // to GroupShade's three darkest colors. Otherwise labels on those wedges would be
            // drawn dark on dark.
            var isDarkFill = fill is Accent or "#3D4A52" or "#6B7280"; // 濃色の帯は文字を白にする
            var textColor = isDarkFill ? "#FFFFFF" : Ink;
            var (tx, ty) = PointAtRadiusRatio(cx, cy, outerR, 0.775, azMid);
            sb.Append($"<text x='{F(tx)}' y='{F(ty - 5)}' text-anchor='middle' font-size='13' font-weight='bold' fill='{textColor}'>{Esc(info.ShortName)}</text>");
            var sankuLabel = isHonmei ? "命" : ShukuTables.KindDisplayName(rel.Kind);
            sb.Append($"<text x='{F(tx)}' y='{F(ty + 10)}' text-anchor='middle' font-size='11' fill='{textColor}'>{Esc(sankuLabel)}</text>");

            if (isYearThis)
            {
                // Ratio 1.09 puts the marker at radius 228.9, just outside the 210 rim and next to
                // the framed wedge.
                var (mx, my) = PointAtRadiusRatio(cx, cy, outerR, 1.09, azMid);
                sb.Append($"<text x='{F(mx)}' y='{F(my)}' text-anchor='middle' font-size='10' font-weight='bold' fill='{Ink}'>今年</text>");
            }
            // 六害点（本命宿には付けない）
            if (rokugaiIds.Contains(sid) && !isHonmei)
            {
                // The dot sits at radius 199.5, inside the rim and above the two labels.
                var (mkx, mky) = PointAtRadiusRatio(cx, cy, outerR, 0.95, azMid);
                sb.Append($"<circle cx='{F(mkx)}' cy='{F(mky)}' r='3' fill='{Ink}'/>");
            }

            // 扇の区切りの放射線
            var (lx1, ly1) = PointAtRadius(cx, cy, innerR, azFrom);
            var (lx2, ly2) = PointAtRadius(cx, cy, outerR, azFrom);
            sb.Append($"<line x1='{F(lx1)}' y1='{F(ly1)}' x2='{F(lx2)}' y2='{F(ly2)}' stroke='{Line}' stroke-width='0.6'/>");
        }

        // 同心円（外周・内輪境界）
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(outerR)}' fill='none' stroke='{Ink}' stroke-width='1.2'/>");
        sb.Append($"<circle cx='{F(cx)}' cy='{F(cy)}' r='{F(innerR)}' fill='none' stroke='{Ink}' stroke-width='1.2'/>");
        // 中央
        sb.Append($"<text x='{F(cx)}' y='{F(cy - 8)}' text-anchor='middle' font-size='11' fill='{Sub}'>本命宿</text>");
        sb.Append($"<text x='{F(cx)}' y='{F(cy + 16)}' text-anchor='middle' font-size='20' font-weight='bold' fill='{Ink}'>{Esc(chart.Honmei.ShortName)}宿</text>");

        // 凡例（色帯＝三九関係6グループ＋当年マーカー）
        const double legendLeft = 10, legendRight = 10;
        // The first legend line is at 440+26+20 = 486, below the ring's lowest point at 456.
        const double legendY1 = boardSize + ySub + 20;
        sb.Append($"<text x='{F(legendLeft)}' y='{F(legendY1)}' font-size='11' font-weight='bold' fill='{Ink}'>凡例 三九関係6グループ</text>");
        string[] groupLabels = ["命", "栄親", "友衰", "安壊", "危成", "業胎"];
        // This array runs parallel to groupLabels. One representative kind per group is enough
        // because GroupShade colors by the pair name, so each swatch matches the wedges of that
        // group.
        SankuKind[] groupKinds = [SankuKind.Mei, SankuKind.Ei, SankuKind.Yu, SankuKind.An, SankuKind.Ki, SankuKind.Gyo];
        const double swatchSize = 14;
        for (var gi = 0; gi < groupLabels.Length; gi++)
        {
            // Each legend entry gets (440-20)/6 = 70 units, so the swatch for gi=2 starts at x
            // 150.
            var gx = legendLeft + gi * ((boardSize - legendLeft - legendRight) / groupLabels.Length);
            sb.Append($"<rect x='{F(gx)}' y='{F(legendY1 + 10)}' width='{F(swatchSize)}' height='{F(swatchSize)}' fill='{GroupShade(groupKinds[gi])}' stroke='{Line}' stroke-width='0.6'/>");
            sb.Append($"<text x='{F(gx + swatchSize + 4)}' y='{F(legendY1 + 21)}' font-size='10.5' fill='{Ink}'>{Esc(groupLabels[gi])}</text>");
        }
        const double legendY2 = legendY1 + 42;
        const double legendY3 = legendY2 + 20;
        sb.Append($"<circle cx='{F(legendLeft + 5)}' cy='{F(legendY2)}' r='3' fill='{Ink}'/>");
        sb.Append($"<text x='{F(legendLeft + 14)}' y='{F(legendY2 + 3)}' font-size='10' fill='{Sub}'>黒点＝六害宿　太枠＝当年の年宿（27宿year方式のみ）</text>");
        // Three cases are covered: no year row, a year row without a year mansion, and a year row
        // with a mansion whose name is written out.
        var yearLine = "年運データ未計算のため、当年マーカーは表示されていません。";
        if (currentYear is not null)
        {
            yearLine = currentYear.YearShuku is null
                ? "現在選択中の年運方式（九曜流年法）は年宿を用いないため、当年マーカーは表示されません。27宿year方式のときに表示されます。"
                : $"当年（{currentYear.DisplayYear}年）の年宿は{currentYear.YearShuku.ShortName}宿です。";
        }
        sb.Append($"<text x='{F(legendLeft)}' y='{F(legendY3)}' font-size='9.5' fill='{Sub}'>{Esc(yearLine)}</text>");
        sb.Append($"<text x='{F(legendLeft)}' y='{F(legendY3 + 14)}' font-size='9' fill='{Sub}'>本図は既存の三九の秘法・年運計算の組み合わせによる本ソフト独自の可視化であり、特定流派固有の図法ではありません。</text>");

        sb.Append("</svg>");
        return sb.ToString();
    }

    // 三九関係の6グループ別の塗り色
    internal static string GroupShade(SankuKind kind) => ShukuTables.PairNameOf(kind) switch
    {
        "命" => Accent,                 // 紺（本命宿）
        "栄親" => "#3D4A52",            // 濃い墨
        "友衰" => "#6B7280",            // 中の墨
        "安壊" => "#98A2AC",            // 灰
        "危成" => "#C4CBD1",            // 薄灰
        _ => "#EDEDED",                 // 業胎ほか
    };

    // ===== 開運カレンダー =====

    /// <summary>指定月の日運を縦の表で並べたSVG。六害日は灰塗り＋枠、凌犯日は淡い塗りで示す</summary>
    public static string BuildDailyCalendarSvg(IReadOnlyList<DailyFortuneRow> rows, int year, int month)
    {
        const double svgW = 660;
        // Each day takes 24 units below a 78-unit header, with 20 units of bottom margin. For 31
        // rows this gives 842. An empty list still reserves one row, giving 122, for the "no days"
        // message.
        var svgH = 78 + Math.Max(1, rows.Count) * 24 + 20;

        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(svgW)} {F(svgH)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(svgW)}' height='{F(svgH)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='{F(16)}' y='20' font-size='14' font-weight='bold' fill='{Ink}'>開運カレンダー 期間 {year}-{month:00}</text>");
        sb.Append($"<text x='{F(16)}' y='38' font-size='11' fill='{Sub}'>網掛け=凌犯期間（吉凶反転） ・ 灰枠=六害日 ・ ◎-○-△-▲-×=実効の吉凶度合い</text>");

        // These are the left x positions of the five columns. The headers and every row use them,
        // so a column moves as a whole when one value changes.
        const double xDate = 16, xShuku = 106, xRel = 206, xSpecial = 396, xSymbol = 576;
        sb.Append($"<line x1='{F(16)}' y1='{F(70)}' x2='{F(644)}' y2='{F(70)}' stroke='{Ink}' stroke-width='1'/>");
        sb.Append($"<text x='{F(xDate)}' y='{F(64)}' font-size='11' fill='{Sub}'>日付</text>");
        sb.Append($"<text x='{F(xShuku)}' y='{F(64)}' font-size='11' fill='{Sub}'>日宿</text>");
        sb.Append($"<text x='{F(xRel)}' y='{F(64)}' font-size='11' fill='{Sub}'>関係</text>");
        sb.Append($"<text x='{F(xSpecial)}' y='{F(64)}' font-size='11' fill='{Sub}'>特記</text>");
        sb.Append($"<text x='{F(xSymbol)}' y='{F(64)}' font-size='11' fill='{Sub}'>吉凶</text>");

        // With no rows, only the headers and a note are drawn and the method returns early.
        if (rows.Count == 0)
        {
            sb.Append($"<text x='{F(16)}' y='{F(96)}' font-size='12' fill='{Sub}'>該当日はありません</text>");
            sb.Append("</svg>");
            return sb.ToString();
        }

        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            // Row i starts at 78 + 24i. The background rect is offset by 2 and its text baseline
            // sits 18 below the row start.
            var y = 78 + i * 24;
            // Six-harm days take precedence over ryohan days, and both override the zebra stripe
            // on odd rows.
            var rowFill = r.IsRokugaiKyo ? Shade : r.IsRyohan ? Light : i % 2 == 1 ? "#FAFAFA" : "#FFFFFF";
            sb.Append($"<rect x='{F(16)}' y='{F(y + 2)}' width='{F(628)}' height='{F(24)}' fill='{rowFill}'/>");
            // A second rect with only a stroke is added after the fill, giving six-harm days a
            // dark frame on top of their shade.
            if (r.IsRokugaiKyo)
                sb.Append($"<rect x='{F(16)}' y='{F(y + 2)}' width='{F(628)}' height='{F(24)}' fill='none' stroke='{Ink}' stroke-width='1'/>");

            sb.Append($"<text x='{F(xDate)}' y='{F(y + 18)}' font-size='11' fill='{Ink}'>{Esc(WeekdayShort(r.Weekday))}曜 {r.Date.Day}日</text>");
            sb.Append($"<text x='{F(xShuku)}' y='{F(y + 18)}' font-size='11' fill='{Ink}'>{Esc(r.DayShuku.ShortName)}宿</text>");
            sb.Append($"<text x='{F(xRel)}' y='{F(y + 18)}' font-size='11' fill='{Ink}'>{Esc(Trunc(r.Relation.Label, 14))}</text>");
            // A named special day wins the column. Only when there is none does the column fall
            // back to the six-harm or ryohan note, or to empty text.
            var special = r.SpecialDay switch
            {
                SpecialDayKind.Kanro => "甘露",
                SpecialDayKind.Kongobu => "金剛峯",
                SpecialDayKind.Rasetsu => "羅刹",
                _ => r.IsRokugaiKyo ? "六害日" : r.IsRyohan ? "凌犯" : "",
            };
            sb.Append($"<text x='{F(xSpecial)}' y='{F(y + 18)}' font-size='11' fill='{Sub}'>{Esc(special)}</text>");
            sb.Append($"<text x='{F(xSymbol)}' y='{F(y + 18)}' font-size='13' font-weight='bold' fill='{Ink}'>{Esc(r.Symbol)}</text>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    // ===== 月運グラフ（旧暦月ごとの棒グラフ＝12～13ヶ月） =====

    /// <summary>旧暦月ごとのスコアを棒グラフで描くSVG（凌犯月は補助色の棒、吉凶は記号で補う）</summary>
    public static string BuildMonthlyGraphSvg(IReadOnlyList<MonthlyFortuneRow> rows)
    {
        const double svgW = 640;
        const double height = 230;
        const double xLeft = 30, xRight = 620;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(svgW)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(svgW)}' height='{F(height)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='{F(xLeft)}' y='18' font-size='13' font-weight='bold' fill='{Ink}'>月運（旧暦12ヶ月-13ヶ月）</text>");
        sb.Append($"<line x1='{F(xLeft)}' y1='{F(190)}' x2='{F(xRight)}' y2='{F(190)}' stroke='{Line}' stroke-width='1'/>");

        // With no rows, only the title and the baseline at y 190 are returned.
        if (rows.Count == 0)
        {
            sb.Append("</svg>");
            return sb.ToString();
        }

        // The 590-unit plot width is split evenly, with 6 units of gap per bar. For 12 rows each
        // bar is 590/12-6 ≈ 43.2 wide, and bar i starts at 30 + i×49.2.
        var cell = (xRight - xLeft) / rows.Count - 6;
        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var x = xLeft + i * (cell + 6);
            // The score is clamped to 0–100 and scaled to a maximum height of 156. A score of 75
            // gives a 117-high bar whose top is at y 73. Out-of-range scores stop at the baseline
            // or at the top.
            var barH = 156.0 * Math.Clamp(r.Score, 0, 100) / 100.0;
            var y = 190 - barH;
            var fill = r.IsRyohanMonth ? Sub : Accent;   // 凌犯月は補助色
            sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(cell)}' height='{F(barH)}' fill='{fill}'/>");
            // Leap months get a prefix, so two bars with the same month number can still be told
            // apart.
            var label = r.IsLeapMonth ? $"閏{r.LunarMonth}" : $"{r.LunarMonth}";
            sb.Append($"<text x='{F(x + cell / 2)}' y='{F(206)}' text-anchor='middle' font-size='11' fill='{Ink}'>{Esc(label)}</text>");
            sb.Append($"<text x='{F(x + cell / 2)}' y='{F(y - 6)}' text-anchor='middle' font-size='11' fill='{Sub}'>{Esc(r.Symbol)}</text>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    // ===== 年運グラフ（年ごとの線グラフ＝12年） =====

    /// <summary>年ごとのスコアを線グラフで描くSVG</summary>
    public static string BuildAnnualGraphSvg(IReadOnlyList<AnnualFortuneRow> rows)
    {
        const double svgW = 640;
        const double height = 236;
        const double xLeft = 46, xRight = 620;
        const double yBase = 190, yTop = 34;

        // This maps a clamped score linearly from y 190 (score 0) to y 34 (score 100). For
        // example, Y(50) = 190 - 156×0.5 = 112.
        double Y(int score) => yBase - ((yBase - yTop) * Math.Clamp(score, 0, 100) / 100.0);

        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(svgW)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(svgW)}' height='{F(height)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='{F(xLeft)}' y='18' font-size='13' font-weight='bold' fill='{Ink}'>年運（12年）</text>");
        sb.Append($"<line x1='{F(xLeft)}' y1='{F(yBase)}' x2='{F(xRight)}' y2='{F(yBase)}' stroke='{Line}' stroke-width='1'/>");

        // With no rows, only the title and baseline are returned. This also keeps the point loops
        // below from running on an empty list.
        if (rows.Count == 0)
        {
            sb.Append("</svg>");
            return sb.ToString();
        }

        // 補助線（25刻み）
        for (var i = 0; i <= 4; i++)
        {
            // The five dashed lines fall at y 34, 73, 112, 151 and 190, which correspond to scores
            // 100, 75, 50, 25 and 0.
            var gy = yTop + (yBase - yTop) * i / 4.0;
            sb.Append($"<line x1='{F(xLeft)}' y1='{F(gy)}' x2='{F(xRight)}' y2='{F(gy)}' stroke='{Line}' stroke-width='0.5' stroke-dasharray='3,3'/>");
        }

        // Points are spaced so the first and last rows sit at x 46 and 620. For 12 rows the
        // spacing is 574/11 ≈ 52.2. A single row avoids division by zero through Max and is drawn
        // only at x 46.
        var stepX = (xRight - xLeft) / Math.Max(1, rows.Count - 1);
        var pts = new StringBuilder();
        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var x = xLeft + i * stepX;
            var y = Y(r.Score);
            // The first point opens the path with M, and every later point adds a straight segment
            // with L.
            pts.Append(i == 0 ? $"M{F(x)},{F(y)}" : $" L{F(x)},{F(y)}");
        }

        // The polyline is appended before the markers so the circles paint over the line.
        sb.Append($"<path d='{pts}' fill='none' stroke='{Accent}' stroke-width='2.2'/>");

        for (var i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            var x = xLeft + i * stepX;
            var y = Y(r.Score);
            sb.Append($"<circle cx='{F(x)}' cy='{F(y)}' r='4' fill='{Accent}'/>");
            sb.Append($"<text x='{F(x)}' y='{F(yBase + 18)}' text-anchor='middle' font-size='11' fill='{Ink}'>{r.DisplayYear}</text>");

            // 方式により下段のラベルを切り替える
            var subLabel = r.Method switch
            {
                YearFortuneMethod.YearShuku27 => r.YearShuku?.ShortName ?? "",
                _ => r.KuyoStar.HasValue
                    ? ShukuTables.KuyoDisplayName(r.KuyoStar.Value).Substring(0, 1) : "",
            };
            sb.Append($"<text x='{F(x)}' y='{F(yBase + 34)}' text-anchor='middle' font-size='10' fill='{Sub}'>{Esc(Trunc(subLabel, 4))}</text>");
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    // ===== 相性SVG =====

    /// <summary>相性判定の図解と数値スコアの2枚を返す</summary>
    public static IReadOnlyList<string> BuildCompatibilitySvgs(SukuyoCompatibilityResult result) =>
    [
        BuildCompatibilityFigureSvg(result),
        BuildCompatibilityScoreSvg(result),
    ];

    /// <summary>相性判定の図解（2人のプロフィールカード＋行き・戻りの関係ラベル）のみ</summary>
    public static string BuildCompatibilityFigureSvg(SukuyoCompatibilityResult result)
    {
        const double svgW = 640;
        const double height = 170;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(svgW)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(svgW)}' height='{F(height)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='16' y='24' font-size='14' font-weight='bold' fill='{Ink}'>相性　{Esc(Trunc(result.A.Profile.DisplayName, 10))} と {Esc(Trunc(result.B.Profile.DisplayName, 10))}</text>");

        const double personY = 40, personH = 100;
        const double personAX = 16, personBX = 404;
        // Both cards are 220 wide. A covers x 16–236 and B covers x 404–624, which leaves a
        // 168-unit gap for the arrows.
        DrawPersonCard(sb, personAX, personY, 220, personH, result.A.Profile.DisplayName, result.A.Honmei);
        DrawPersonCard(sb, personBX, personY, 220, personH, result.B.Profile.DisplayName, result.B.Honmei);

        const double midY = 90;
        // The upper, heavier accent line stands for the A-to-B relation, and the lighter line
        // below it for B to A. Both span the gap from x 236 to 404, whose midpoint 320 is where
        // the labels are centered.
        sb.Append($"<line x1='{F(personAX + 220)}' y1='{F(midY - 12)}' x2='{F(personBX)}' y2='{F(midY - 12)}' stroke='{Accent}' stroke-width='2'/>");
        sb.Append($"<line x1='{F(personBX)}' y1='{F(midY + 12)}' x2='{F(personAX + 220)}' y2='{F(midY + 12)}' stroke='{Sub}' stroke-width='1.4'/>");
        sb.Append($"<text x='{F(320)}' y='{F(midY - 18)}' text-anchor='middle' font-size='12' font-weight='bold' fill='{Accent}'>行き {Esc(ShortRelation(result.AtoB.Label))}</text>");
        sb.Append($"<text x='{F(320)}' y='{F(midY + 26)}' text-anchor='middle' font-size='11' fill='{Sub}'>戻り {Esc(ShortRelation(result.BtoA.Label))}</text>");

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>相性判定の数値スコア（カテゴリ別バー）のみ</summary>
    public static string BuildCompatibilityScoreSvg(SukuyoCompatibilityResult result)
    {
        var scores = result.ThemeScores;
        // Each theme row takes 34 units between a 46-unit header and 26 units of margin. For 5
        // themes the height is 46+170+26 = 242.
        var height = 46 + scores.Count * 34 + 26;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(640)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(640)}' height='{F(height)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='16' y='24' font-size='12' font-weight='bold' fill='{Ink}'>相性スコア（総合 {result.TotalScore}・本ソフト独自の数値化）</text>");

        var row = 0;
        // The height above is computed from Count, so this loop should visit exactly that many
        // pairs to fill the canvas as sized.
        foreach (var (label, value) in scores)
        {
            var y = 46 + row * 34;
            sb.Append($"<text x='12' y='{F(y + 16)}' font-size='12' fill='{Ink}'>{Esc(Trunc(label, 5))}</text>");
            sb.Append($"<rect x='100' y='{F(y + 4)}' width='300' height='16' fill='{Light}' stroke='{Line}' stroke-width='0.6'/>");
            // Only the bar length is clamped, to 0–300 for values 0–100. The printed number stays
            // unclamped, so a value of 120 shows a full bar labeled 120.
            var barW = 300.0 * Math.Clamp(value, 0, 100) / 100.0;
            sb.Append($"<rect x='100' y='{F(y + 4)}' width='{F(barW)}' height='16' fill='{Accent}'/>");
            sb.Append($"<text x='410' y='{F(y + 16)}' font-size='11' fill='{Ink}'>{value}</text>");
            row++;
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>相性判定の図解＋数値を1枚に描くSVG（印刷・PDF用）</summary>
    public static string BuildCompatibilitySvg(SukuyoCompatibilityResult result)
    {
        var scores = result.ThemeScores;
        // The score block is moved down to start at 186, below the cards that end at y 140. Its
        // heading is placed at y 174.
        var height = 186 + scores.Count * 34 + 26;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {F(640)} {F(height)}' font-family='sans-serif'>");
        sb.Append($"<rect x='0' y='0' width='{F(640)}' height='{F(height)}' fill='#FFFFFF'/>");
        sb.Append($"<text x='16' y='24' font-size='14' font-weight='bold' fill='{Ink}'>{Esc(Trunc(result.A.Profile.DisplayName, 10))} と {Esc(Trunc(result.B.Profile.DisplayName, 10))}</text>");

        const double personY = 40, personH = 100;
        const double personAX = 16, personBX = 404;
        DrawPersonCard(sb, personAX, personY, 220, personH, result.A.Profile.DisplayName, result.A.Honmei);
        DrawPersonCard(sb, personBX, personY, 220, personH, result.B.Profile.DisplayName, result.B.Honmei);

        const double midY = 90;
        sb.Append($"<line x1='{F(personAX + 220)}' y1='{F(midY - 12)}' x2='{F(personBX)}' y2='{F(midY - 12)}' stroke='{Accent}' stroke-width='2'/>");
        sb.Append($"<line x1='{F(personBX)}' y1='{F(midY + 12)}' x2='{F(personAX + 220)}' y2='{F(midY + 12)}' stroke='{Sub}' stroke-width='1.4'/>");
        sb.Append($"<text x='{F(320)}' y='{F(midY - 18)}' text-anchor='middle' font-size='12' font-weight='bold' fill='{Accent}'>行き {Esc(ShortRelation(result.AtoB.Label))}</text>");
        sb.Append($"<text x='{F(320)}' y='{F(midY + 26)}' text-anchor='middle' font-size='11' fill='{Sub}'>戻り {Esc(ShortRelation(result.BtoA.Label))}</text>");

        const double sy = 186;
        sb.Append($"<text x='16' y='{F(sy - 12)}' font-size='12' font-weight='bold' fill='{Ink}'>相性スコア（総合 {result.TotalScore}・本ソフト独自の数値化）</text>");

        var row = 0;
        foreach (var (label, value) in scores)
        {
            var y = sy + row * 34;
            sb.Append($"<text x='12' y='{F(y + 16)}' font-size='12' fill='{Ink}'>{Esc(Trunc(label, 5))}</text>");
            sb.Append($"<rect x='100' y='{F(y + 4)}' width='300' height='16' fill='{Light}' stroke='{Line}' stroke-width='0.6'/>");
            var barW = 300.0 * Math.Clamp(value, 0, 100) / 100.0;
            sb.Append($"<rect x='100' y='{F(y + 4)}' width='{F(barW)}' height='16' fill='{Accent}'/>");
            sb.Append($"<text x='410' y='{F(y + 16)}' font-size='11' fill='{Ink}'>{value}</text>");
            row++;
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// This draws a light card of the given box and centres four text lines on it at offsets 20,
    /// 48, 70 and 90, which fit inside the 100-unit height both callers pass.
    /// </summary>
    private static void DrawPersonCard(StringBuilder sb, double x, double y, double w, double h, string name, ShukuInfo honmei)
    {
        sb.Append($"<rect x='{F(x)}' y='{F(y)}' width='{F(w)}' height='{F(h)}' fill='{Light}' stroke='{Line}' stroke-width='1'/>");
        sb.Append($"<text x='{F(x + w / 2)}' y='{F(y + 20)}' text-anchor='middle' font-size='13' font-weight='bold' fill='{Ink}'>氏名　{Esc(Trunc(name, 10))}</text>");
        sb.Append($"<text x='{F(x + w / 2)}' y='{F(y + 48)}' text-anchor='middle' font-size='16' fill='{Ink}'>本命 {Esc(honmei.ShortName)}宿</text>");
        sb.Append($"<text x='{F(x + w / 2)}' y='{F(y + 70)}' text-anchor='middle' font-size='11' fill='{Sub}'>{Esc(Trunc(honmei.GroupName, 6))}</text>");
        sb.Append($"<text x='{F(x + w / 2)}' y='{F(y + 90)}' text-anchor='middle' font-size='11' fill='{Sub}'>{Esc(Trunc(honmei.Shijin, 6))}</text>");
    }

    // ===== 幾何ヘルパー =====

    /// <summary>始点角 <paramref name="azFromDeg"/>、終点角 <paramref name="azToDeg" />、半径区間 [innerR, outerR] の扇形のpath</summary>
    private static string SectorPathD(double cx, double cy, double innerR, double outerR, double azFromDeg, double azToDeg)
    {
        // The outline starts at the inner radius on the start angle and goes out to the rim. It
        // follows the outer arc clockwise (sweep 1) to the end angle, comes back in, and returns
        // along the inner arc counter-clockwise (sweep 0) before closing.
        var (x1i, y1i) = PointAtRadius(cx, cy, innerR, azFromDeg);
        var (x1o, y1o) = PointAtRadius(cx, cy, outerR, azFromDeg);
        var (x2o, y2o) = PointAtRadius(cx, cy, outerR, azToDeg);
        var (x2i, y2i) = PointAtRadius(cx, cy, innerR, azToDeg);
        // The large-arc flag is needed only for sectors wider than 180°. The ring wedges here span
        // 13.333°, so it is always 0 for them.
        var largeArc = azToDeg - azFromDeg > 180 ? 1 : 0; // 扇が180°超のとき largeArc = 1
        return $"M{F(x1i)},{F(y1i)} L{F(x1o)},{F(y1o)} A{F(outerR)},{F(outerR)} 0 {largeArc} 1 {F(x2o)},{F(y2o)} " +
               $"L{F(x2i)},{F(y2i)} A{F(innerR)},{F(innerR)} 0 {largeArc} 0 {F(x1i)},{F(y1i)} Z";
    }

    /// <summary>中心 (cx,cy)、半径 r の方位 <paramref name="azDeg"/> の点</summary>
    private static (double X, double Y) PointAtRadius(double cx, double cy, double r, double azDeg)
    {
        // Degrees are converted to radians. With SVG's downward y axis, 0° points right, 90°
        // points down and -90° points up. For example, the center (240,266) with r 230 at -90°
        // gives (240, 36).
        var theta = azDeg * Math.PI / 180.0;
        return (cx + r * Math.Cos(theta), cy + r * Math.Sin(theta));
    }

    /// <summary>中心 (cx,cy)、外輪半径 outerR、倍率 ratio、方位 azDeg のラベル置き位置</summary>
    private static (double X, double Y) PointAtRadiusRatio(double cx, double cy, double outerR, double ratio, double azDeg)
        => PointAtRadius(cx, cy, outerR * ratio, azDeg);

    /// <summary>
    /// Numbers are rounded to at most one decimal and always use '.', whatever the machine's
    /// culture. For example, 13.333 becomes "13.3" and 240 stays "240".
    /// </summary>
    private static string F(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>SVG のテキスト内容用の最低限のエスケープ</summary>
    private static string Esc(string s) => (s ?? "")
        .Replace("&", "&amp;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;");

    /// <summary>最大文字数を超えるぶんを省略する</summary>
    private static string Trunc(string s, int max) => s.Length > max ? s[..max] + "…" : s;

    /// <summary>関係ラベルから最初の全角括弧以降の補足を省く</summary>
    private static string ShortRelation(string label)
    {
        // This finds the first full-width opening parenthesis. A label such as "X（Y）" becomes "X".
        // A parenthesis at index 0, or none at all, leaves the label unchanged.
        var open = label.IndexOf('（');
        return open > 0 ? label[..open] : label;
    }

    /// <summary>
    /// Any value not matched above, including Saturday, maps to the last character.
    /// </summary>
    private static string WeekdayShort(DayOfWeek day) => day switch
    {
        DayOfWeek.Sunday => "日",
        DayOfWeek.Monday => "月",
        DayOfWeek.Tuesday => "火",
        DayOfWeek.Wednesday => "水",
        DayOfWeek.Thursday => "木",
        DayOfWeek.Friday => "金",
        _ => "土",
    };

}
