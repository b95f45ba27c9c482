/*
 * Keeps the practitioner profile in one JSON file. Load gives the default profile when the file
 * is missing, cannot be read or lacks a field, while Save creates the folder and lets errors reach
 * the caller.
 */
using System.Text.Json;

namespace FortuneKit.Application.Operations;

public interface IPractitionerProfileStore
{
    PractitionerProfile Load();

    void Save(PractitionerProfile profile);
}

/// <summary>鑑定士プロフィールのJSONファイル永続化。読めないファイルは既定プロフィールへ戻す。</summary>
public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    /// <summary>Web defaults (camelCase, case-insensitive reads); a missing or null field makes the file count as broken.</summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        RespectRequiredConstructorParameters = true,
        RespectNullableAnnotations = true,
    };

    private readonly string _path;
    private readonly PractitionerProfile _defaultProfile;

    public JsonPractitionerProfileStore(string path, PractitionerProfile defaultProfile)
    {
        _path = path;
        _defaultProfile = defaultProfile;
    }

    public PractitionerProfile Load() => JsonFile.Read<PractitionerProfile>(_path, Options) ?? _defaultProfile;

    public void Save(PractitionerProfile profile) => JsonFile.Write(_path, profile, Options);
}
