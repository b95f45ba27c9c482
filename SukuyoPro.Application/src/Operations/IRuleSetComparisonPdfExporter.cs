/*
 * Declares a single-method boundary that exports the rule-set comparison report as PDF.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>流派比較レポートの PDF を書き出す境界。</summary>
public interface IRuleSetComparisonPdfExporter
{
    RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request);
}
