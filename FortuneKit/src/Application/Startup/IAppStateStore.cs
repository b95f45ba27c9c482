/*
 * The app's small remembered state between runs: the folder PDFs were last saved to, and whether
 * the first-run diagnostics have been completed (the start route reads it).
 */
namespace FortuneKit.Application.Startup;

public interface IAppStateStore
{
    string? LastPdfFolder { get; }

    bool FirstRunCompleted { get; }

    void SetLastPdfFolder(string folder);

    void MarkFirstRunCompleted();
}
