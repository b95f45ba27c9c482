/*
 * Keeps the practitioner profile in one JSON file. Load gives the default profile when the file
 * is missing or cannot be read, while Save creates the folder and lets errors reach the caller.
 */

namespace FortuneKit.Application.Operations;

public interface IPractitionerProfileStore
{
    PractitionerProfile Load();

    void Save(PractitionerProfile profile);
}

/// <summary>鑑定士プロフィールのJSONファイル永続化。読めないファイルは既定プロフィールへ戻す。</summary>
public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    private readonly string _path;
    private readonly PractitionerProfile _defaultProfile;

    public JsonPractitionerProfileStore(string path, PractitionerProfile defaultProfile)
    {
        _path = path;
        _defaultProfile = defaultProfile;
    }

    public PractitionerProfile Load() => JsonFile.Read<PractitionerProfile>(_path) ?? _defaultProfile;

    public void Save(PractitionerProfile profile) => JsonFile.Write(_path, profile);
}
