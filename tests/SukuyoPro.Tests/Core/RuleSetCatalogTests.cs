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

    [Fact]
    public void User_rule_set_is_saved_and_loaded_into_the_next_catalog()
    {
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            var path = Path.Combine(dir.FullName, "sub", "user-ruleset.json");
            var store = new JsonUserRuleSetStore(path);
            Assert.Null(store.Load());

            var saved = new CalculationProfile(YearFortuneMethod.KuyoRyunen, UseRyohan: false, UseSpecialDays: true, UseRokugai: false);
            store.Save(saved);

            Assert.Equal(saved, new DefaultRuleSetCatalog(new JsonUserRuleSetStore(path)).GetRequired("USER_DEFINED").Profile);
            File.WriteAllText(path, "{ broken");
            Assert.Null(store.Load());
        }
        finally
        {
            dir.Delete(true);
        }
    }
}
