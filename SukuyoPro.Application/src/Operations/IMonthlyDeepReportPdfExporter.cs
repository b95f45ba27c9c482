/*
 * Declares a single-method boundary for exporting the day-by-day deep-reading PDF.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>深読みPDF（日割り深読み）を書き出す境界。</summary>
public interface IMonthlyDeepReportPdfExporter
{
    MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request);
}
