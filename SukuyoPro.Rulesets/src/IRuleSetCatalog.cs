/*
 * Lists calculation schools and fetches one by an ID that must exist.
 */
namespace SukuyoPro.Rulesets;

public interface IRuleSetCatalog
{
    IReadOnlyList<RuleSetDescriptor> GetAll();

    RuleSetDescriptor GetRequired(string ruleSetId);
}
