/*
 * The reading report's export contract: the report kinds, the request with the reading text, the
 * summary lines and chart SVGs the PDF prints, the result, the exporter and page previewer ports,
 * and the use case the shell calls to export.
 */
namespace FortuneKit.Application.Operations;

public enum ReportExportKind
{
    Standard,
    Summary,
    Koyomi,
    Compatibility,
    Lifetime
}

/// <summary>
/// ChartSvgs follow the report kind's order (mandala, annual and monthly graphs, calendars, wheel;
/// compatibility: the pair chart and theme scores). NominativeRegisteredUserLine and Subtitle are
/// optional cover texts no report prints yet.
/// </summary>
public sealed record ReportExportRequest(
    string CustomerName,
    string? Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    ReportExportKind Kind,
    PractitionerProfile? Profile = null,
    IReadOnlyList<string>? ChartSvgs = null,
    bool IsTrial = false,
    string? NominativeRegisteredUserLine = null,
    string? Subtitle = null,
    string? BirthOldCalendar = null,
    string? DesignThemeId = null);

public sealed record ReportExportResultDto(string OutputPath, long BytesWritten, DateTimeOffset CreatedAt, string Message);

public interface IReadingReportExporter
{
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

/// <summary>Renders the same pages the exporter writes, one PNG each.</summary>
public interface IReadingReportPreviewer
{
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

public sealed class ExportPdfReportUseCase(IReadingReportExporter exporter)
{
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request) => exporter.ExportAsync(request);
}
