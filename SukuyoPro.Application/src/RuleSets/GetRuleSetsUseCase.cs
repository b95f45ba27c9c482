/*
 * Lists the rule sets (流派) the catalog offers, for the rule-set choice lists.
 */
using SukuyoPro.Rulesets;

namespace SukuyoPro.Application.RuleSets;

public sealed class GetRuleSetsUseCase(IRuleSetCatalog catalog)
{
    public IReadOnlyList<RuleSetDescriptor> Execute() => catalog.GetAll();
}
