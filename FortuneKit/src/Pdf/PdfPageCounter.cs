/*
 * Counts the pages of a written PDF by reading the file back, so a page whose content overflowed
 * onto further pages is counted as it was printed.
 */
using PdfSharp.Pdf.IO;

namespace FortuneKit.Pdf;

public static class PdfPageCounter
{
    public static int Count(string pdfPath)
    {
        using var document = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Import);
        return document.PageCount;
    }
}
