/*
 * Declares a single-method boundary for writing a calendar .ics file.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>予定表（.ics）を書き出す境界。</summary>
public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}
