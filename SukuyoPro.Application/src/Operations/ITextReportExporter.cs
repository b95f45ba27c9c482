/*
 * Declares a single-method boundary that writes a text report as .txt or .rtf.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>テキストレポートを .txt / .rtf で書き出す境界。</summary>
public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}
