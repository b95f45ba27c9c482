/*
 * Describes one school; the catalog swaps only Profile via a with-copy.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Rulesets;

public sealed record RuleSetDescriptor(
    string RuleSetId,
    string DisplayName,
    string Category,
    bool Editable,
    string Description,
    CalculationProfile Profile);
