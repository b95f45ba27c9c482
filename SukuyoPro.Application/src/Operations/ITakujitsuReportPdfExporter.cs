/*
 * Declares a single-method boundary that exports a takujitsu calculation report as PDF.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>宅日計算書の PDF を書き出す境界。</summary>
public interface ITakujitsuReportPdfExporter
{
    TakujitsuReportPdfResult Export(TakujitsuReportPdfRequest request);
}
