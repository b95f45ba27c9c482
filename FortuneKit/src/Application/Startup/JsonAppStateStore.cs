/*
 * Keeps the app state (last PDF folder, first run done) in one JSON file. The file is read once
 * when the store is made; a missing or broken file gives the defaults (no folder, first run not
 * done). Each change is written straight away: the folder is created, and errors reach the caller.
 */
namespace FortuneKit.Application.Startup;

public sealed class JsonAppStateStore : IAppStateStore
{
    private readonly string _path;
    private AppState _state;

    public JsonAppStateStore(string path)
    {
        _path = path;
        _state = JsonFile.Read<AppState>(path) ?? new AppState(null, false);
    }

    private sealed record AppState(string? LastPdfFolder, bool FirstRunCompleted);

    public string? LastPdfFolder => _state.LastPdfFolder;

    public bool FirstRunCompleted => _state.FirstRunCompleted;

    public void SetLastPdfFolder(string folder) => Save(_state with { LastPdfFolder = folder });

    public void MarkFirstRunCompleted() => Save(_state with { FirstRunCompleted = true });

    private void Save(AppState state)
    {
        _state = state;
        JsonFile.Write(_path, state);
    }
}
