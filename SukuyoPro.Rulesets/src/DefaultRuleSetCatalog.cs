/*
 * Builds a fixed list of four schools once, at construction: three read-only ones and one editable
 * user entry, whose profile is replaced by whatever the optional store loads. GetAll returns that
 * list. GetRequired looks an entry up by ID. A later Save through the store shows up only in a
 * newly built catalog.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Rulesets;

/// <summary>
/// 流派カタログ。組み込みの3流派と、ユーザー定義流派を提供する。
/// USER_DEFINED はカタログ組み込みの版を、永続化ストア（保存済み版）で上書きして返す。
/// </summary>
public sealed class DefaultRuleSetCatalog : IRuleSetCatalog
{
    private readonly List<RuleSetDescriptor> _ruleSets;

    public DefaultRuleSetCatalog(IUserRuleSetStore? userStore = null)
    {
        _ruleSets =
        [
            new RuleSetDescriptor("SUKUYO_STANDARD", "標準（27宿・月切り）", "標準", false, "全軸を調査確定の既定値にした標準プロファイル。年運=27宿year方式（アンカー2011年=女宿）、凌犯期間（七曜陵逼）判定・吉凶反転を採用、甘露日・金剛峯日・羅刹日を採用、六害宿・六害日を採用。", new CalculationProfile(YearFortuneMethod.YearShuku27, true, true, true)),
            new RuleSetDescriptor("SUKUYO_KUYO_NENUN", "年運=九曜流年法", "流派", false, "年運の求め方を九曜流年法（数え年を9で割った余りで羅睺・土・水・金・日・火・計都・月・木のいずれかを割り当てる方式）に切り替える版。他軸は標準と同じ。", new CalculationProfile(YearFortuneMethod.KuyoRyunen, true, true, true)),
            new RuleSetDescriptor("SUKUYO_SIMPLE", "三九のみ（シンプル）", "流派", false, "凌犯期間・特殊日（甘露/金剛峯/羅刹）・六害宿の判定を行わず、三九の秘法による本命宿との関係性のみで読むシンプル版。初心者向け・要点を絞った鑑定に対応。", new CalculationProfile(YearFortuneMethod.YearShuku27, false, false, false)),
            new RuleSetDescriptor(JsonUserRuleSetStore.RuleSetId, JsonUserRuleSetStore.DisplayName, "ユーザー定義", true, "各計算条件（年運方式・凌犯期間・特殊日・六害宿の採用可否）を自分で組み合わせる流派。「流派・マスタ」画面で編集して保存できます。既定は標準と同じ組合せ。", new CalculationProfile(YearFortuneMethod.YearShuku27, true, true, true)),
        ];

        // With no store, or when Load returns null, the user entry keeps the built-in standard
        // combination.
        var saved = userStore?.Load();
        if (saved != null)
        {
            // The user-defined ID is always in the list built above, so the index is never -1.
            var i = _ruleSets.FindIndex(r => r.RuleSetId == JsonUserRuleSetStore.RuleSetId);
            _ruleSets[i] = _ruleSets[i] with { Profile = saved };
        }
    }

    public IReadOnlyList<RuleSetDescriptor> GetAll() => _ruleSets;

    public RuleSetDescriptor GetRequired(string ruleSetId)
    {
        // The ID match is ordinal and case-sensitive, and an unknown ID throws with every
        // available ID listed.
        var found = _ruleSets.FirstOrDefault(x => x.RuleSetId == ruleSetId);
        if (found is null)
        {
            throw new InvalidOperationException(
                $"指定された流派IDが見つかりません: '{ruleSetId}'。利用可能なID: {string.Join(", ", _ruleSets.Select(r => r.RuleSetId))}");
        }

        return found;
    }
}
