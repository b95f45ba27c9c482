/*
 * The start and end the later exporters (今日の宿曜, family matrix, follow-up center, mail reading)
 * share: the output folder created, the report font registered (the bundled Shippori files when
 * present), the page context with the profile, trial labels and design theme, and the finished
 * document written under a safe file name with its size and the page count read back from the file.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using SukuyoPro.Application.Operations;

namespace SukuyoPro.Pdf;

internal static class ReportFile
{
    private const string FontName = "SukuyoMincho";

    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    /// <summary>A missing profile falls back to the default branding; the trial labels are used only when isTrial.</summary>
    public static PdfReportContext Prepare(string outputDirectory, PractitionerProfile? profile, bool isTrial, string? designThemeId)
    {
        Directory.CreateDirectory(outputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        return new PdfReportContext(
            profile ?? SukuyoBranding.DefaultProfile,
            isTrial,
            FontName,
            SukuyoPremiumDesignThemes.Resolve(designThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");
    }

    public static (string Path, long Bytes, int PageCount) Write(Document document, string outputDirectory, string fileName)
    {
        var outputPath = Path.Combine(outputDirectory, PdfReportComponents.MakeSafeFileName(fileName));
        document.GeneratePdf(outputPath);
        return (outputPath, new FileInfo(outputPath).Length, PdfPageCounter.Count(outputPath));
    }
}
