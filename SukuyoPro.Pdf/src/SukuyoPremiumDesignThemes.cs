/*
 * Holds two premium report themes in a list that the lookup checks before handing off to the
 * standard catalog.
 */
using FortuneKit.Pdf;

namespace SukuyoPro.Pdf;

/// <summary>Premium-only PDF design themes, resolved before the standard theme catalog.</summary>
public static class SukuyoPremiumDesignThemes
{
    private const bool IsPremiumBuild = true;

    public static ReportDesignTheme SukuyoKon { get; } =
        new("sukuyo-kon", "宿曜紺（プレミアム限定）", new PdfPalette(
            "#1F2A30", "#8C6A3A", "#33424A", "#CBD2D6", "#E8ECEE", "#12181B", "#3C4A50"), "", "#F2F4F5", true);

    public static ReportDesignTheme KinariEnji { get; } =
        new("kinari-enji", "生成り臙脂（プレミアム限定）", new PdfPalette(
            "#7A2331", "#AD7C3C", "#8C2C3A", "#E3D2C0", "#FBF6EC", "#2A1712", "#5C4A3E"), "", "#FCF7EE", true);

    /// <summary>
    /// Static initializers run in textual order, so this list must stay below both theme
    /// properties, or it would capture nulls.
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } = [SukuyoKon, KinariEnji];

    /// <summary>
    /// The first premium id that matches, ignoring case, wins; a null or unknown id falls through
    /// to ReportDesignThemes.Resolve unchanged.
    /// </summary>
    public static ReportDesignTheme Resolve(string? id) =>
        PremiumOnly.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase))
        ?? ReportDesignThemes.Resolve(id);
}
