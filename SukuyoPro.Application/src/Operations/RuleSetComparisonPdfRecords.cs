/*
 * Immutable records describe one PDF comparison job: each entry holds one rule set's readings as
 * ready-to-print strings, the request bundles the entries with the client, year and output folder,
 * and the result reports the written file.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using FortuneKit.Application.Operations;
using SukuyoPro.Application.Operations;
using SukuyoPro.Rulesets;

namespace SukuyoPro.Application.Operations;

public sealed record RuleSetComparisonPdfEntry(
    string RuleSetId,
    string DisplayName,
    string Category,
    string Description,
    string HonmeiShuku,
    string YearShuku,
    string YearRelationLabel,
    string YearFortuneMethodName,
    string RyohanUsage,
    string SpecialDayUsage,
    string RokugaiUsage,
    string DifferenceMemo);

/// <summary>
/// Profile, IsTrial and DesignThemeId default to null, false and null, so callers may leave them
/// out.
/// </summary>
public sealed record RuleSetComparisonPdfRequest(
    string CustomerName,
    int Year,
    IReadOnlyList<RuleSetComparisonPdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record RuleSetComparisonPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
