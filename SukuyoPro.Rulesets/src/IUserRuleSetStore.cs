/*
 * Persistence contract for the user-defined school's profile, where Load yields null whenever
 * nothing usable is saved.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Rulesets;

/// <summary>
/// ユーザー定義流派の編集状態の永続化口。
/// 保存先のファイル読み書きは、この口を実装するクラス（JsonUserRuleSetStore）が引き受ける。
/// </summary>
public interface IUserRuleSetStore
{
    /// <summary>保存済みの編集状態。未保存（ファイル無し）・読み込み失敗時は null。</summary>
    CalculationProfile? Load();

    void Save(CalculationProfile profile);
}
