/*
 * Writes the user's calculation profile to one file as indented JSON and reads it back. Load turns
 * a missing file, bad content or any exception into null so callers fall back to defaults, while
 * Save lets errors reach the caller.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Rulesets;

/// <summary>
/// ユーザー定義流派のJSONファイル永続化（%LOCALAPPDATA%\SukuyoPro\user-ruleset.json）。
/// 読み込み失敗・壊れたファイルは既定（null）へ静かにフォールバックする。
/// </summary>
public sealed class JsonUserRuleSetStore : IUserRuleSetStore
{
    /// <summary>ユーザー定義流派の固定ID（DefaultRuleSetCatalog と一致）。</summary>
    public const string RuleSetId = "USER_DEFINED";

    /// <summary>ユーザー定義流派の既定表示名。</summary>
    public const string DisplayName = "ユーザー定義";

    private readonly string _path;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads, and enums are stored by name,
    /// so renaming an enum member makes old files fail to load.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public JsonUserRuleSetStore(string? path = null)
    {
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SukuyoPro",
            "user-ruleset.json");
    }

    /// <summary>未保存（ファイル無し）・読み込み失敗時は null（既定＝標準と同じ組合せにフォールバック）。</summary>
    public CalculationProfile? Load()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<CalculationProfile>(File.ReadAllText(_path), Options);
        }
        catch
        {
            return null;
        }
    }

    public void Save(CalculationProfile profile)
    {
        // The folder is created first because WriteAllText fails when it is missing; an existing
        // file is overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(profile, Options));
    }
}
