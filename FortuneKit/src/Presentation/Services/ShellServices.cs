/*
 * What the shell asks of the desktop: a yes/no confirmation, a folder choice (null when the user
 * cancels), and the splitting of a reading text into its 【見出し】 sections for the screens.
 */
using FortuneKit.Pdf;

namespace FortuneKit.Presentation.Services;

public interface IConfirmationDialog
{
    bool Confirm(string title, string message);
}

public interface ISaveLocationPicker
{
    string? PickFolder(string title, string initialFolder);
}

/// <summary>The reading text's sections in order, the same split the PDF reports print.</summary>
public static class ReadingTextSections
{
    public static IReadOnlyList<(string Heading, string Body)> Split(string text) =>
        PdfReportComponents.SplitReadingTextOrdered(text);
}
