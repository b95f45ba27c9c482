/*
 * Checks the built-in catalog: its four rule-set ids in listing order, the kuyo rule set's year
 * method, and the exception for an unknown id.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Rulesets;

namespace SukuyoPro.Tests.Core;

public class RuleSetCatalogTests
{
    [Fact]
    public void Catalog_lists_the_built_in_rule_sets_and_refuses_an_unknown_id()
    {
        var catalog = new DefaultRuleSetCatalog();

        Assert.Equal(["SUKUYO_STANDARD", "SUKUYO_KUYO_NENUN", "SUKUYO_SIMPLE", "USER_DEFINED"], catalog.GetAll().Select(r => r.RuleSetId));
        Assert.Equal(YearFortuneMethod.KuyoRyunen, catalog.GetRequired("SUKUYO_KUYO_NENUN").Profile.YearFortune);
        Assert.Throws<InvalidOperationException>(() => catalog.GetRequired("NOPE"));
    }
}
