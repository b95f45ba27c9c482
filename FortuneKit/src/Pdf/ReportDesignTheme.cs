/*
 * Report design themes: the seven palette colours every page draws with, the page colour and
 * whether inner pages get the premium treatment (alternating row shading). The standard catalogue
 * resolves an id case-insensitively and falls back to its first theme.
 */
namespace FortuneKit.Pdf;

/// <summary>Report colours as "#RRGGBB": headings, rules, accent, lines, light fill, body text, sub text.</summary>
public sealed record PdfPalette(string Navy, string Gold, string Enji, string Line, string Washi, string Ink, string SubInk);

/// <summary>A design a report can be printed in.</summary>
public sealed record ReportDesignTheme(
    string Id,
    string DisplayName,
    PdfPalette Palette,
    string Description,
    string PageColor,
    bool PremiumInnerPages);

public static class ReportDesignThemes
{
    /// <summary>The shared themes; the first is the standard one.</summary>
    public static IReadOnlyList<ReportDesignTheme> All { get; } =
    [
        new("standard", "標準（紺と金）", new PdfPalette(
            "#1F3A5F", "#B08D57", "#8E2F3C", "#D9D2C5", "#F6F1E7", "#1A1410", "#5B5148"), "紺の見出しと金の罫線による標準の鑑定書", "#FFFFFF", false),
        new("sumi", "墨（モノクロ印刷向け）", new PdfPalette(
            "#222222", "#777777", "#444444", "#CCCCCC", "#F2F2F2", "#111111", "#555555"), "白黒印刷でも読みやすい墨一色", "#FFFFFF", false),
        new("sakura", "桜（やわらか）", new PdfPalette(
            "#6B3A4A", "#C58A8F", "#A23B55", "#EAD3D6", "#FBF1F2", "#2B1D20", "#6E5A5E"), "桜色を差したやわらかな配色", "#FFFFFF", false),
    ];

    /// <summary>The theme with this id (ignoring case), or the standard theme for null or an unknown id.</summary>
    public static ReportDesignTheme Resolve(string? id) =>
        All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase)) ?? All[0];
}
