/*
 * Declares a one-call export of a two-person diff report to PDF.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>二人の差分レポート PDF を書き出す境界。</summary>
public interface IDiffReportPdfExporter
{
    DiffReportPdfResult Export(DiffReportPdfRequest request);
}
