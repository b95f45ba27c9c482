/*
 * What every page of one report is printed with: the practitioner's profile, the font family, the
 * design theme, and the trial marks (a watermark text and a title prefix, used only in trial mode).
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

public sealed class PdfReportContext(
    PractitionerProfile profile,
    bool isTrial,
    string fontName,
    ReportDesignTheme theme,
    string trialWatermarkText,
    string trialTitlePrefix)
{
    public PractitionerProfile Profile { get; } = profile;
    public bool IsTrial { get; } = isTrial;
    public string FontName { get; } = fontName;
    public ReportDesignTheme Theme { get; } = theme;
    public string TrialWatermarkText { get; } = trialWatermarkText;
    public string TrialTitlePrefix { get; } = trialTitlePrefix;
    public PdfPalette Palette => Theme.Palette;
    public bool PremiumInnerPages => Theme.PremiumInnerPages;

    /// <summary>A title as printed: with the trial prefix in trial mode.</summary>
    internal string Title(string title) => IsTrial ? TrialTitlePrefix + title : title;
}
