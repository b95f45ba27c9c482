/*
 * Declares the SNS card options, an exporter that produces one card or a week of cards from the
 * same request, two premium-only theme ids and names, and the text report formats.
 */
namespace SukuyoPro.Application.Operations;

public enum SnsCardTemplateKind
{
    /// <summary>
    /// Numbering starts at 1, so default(SnsCardTemplateKind) is 0 and matches no named template.
    /// </summary>
    TodayShuku = 1,
    MonthlyRyohan,
    ShukuIntro
}

public enum SnsCardSizeKind
{
    Square = 0,
    Portrait
}

public enum SnsCardColorThemeKind
{
    White = 0,
    Navy,
    Kinari
}

/// <summary>SNS カード画像を書き出す境界（1枚／1週間分）。</summary>
public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}

/// <summary>プレミアム限定のデザインテーマ。</summary>
public static class SukuyoPremiumDesignThemeCatalog
{
    public const string SukuyoKonId = "sukuyo-kon";
    public const string SukuyoKonDisplayName = "宿曜紺（プレミアム限定）";

    public const string KinariEnjiId = "kinari-enji";
    public const string KinariEnjiDisplayName = "生成り臙脂（プレミアム限定）";
}

public enum TextReportFormat
{
    Txt = 0,
    Rtf
}
