/*
 * Declares a single-method boundary for exporting the consultation prep sheet PDF.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>相談準備シート PDF を書き出す境界。</summary>
public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}
