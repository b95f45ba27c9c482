/*
 * The app-state file: what was saved is read back by a new store (the shell test covers the
 * profile), and a missing or broken profile or app-state file gives the defaults.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;

namespace SukuyoPro.Tests.Data;

/// <summary>
/// A unique folder under the temp path; Dispose checks that it exists, since the missing-file case
/// never creates it.
/// </summary>
public sealed class JsonStoreTests : IDisposable
{
    /// <summary>
    /// The default is passed in, so Assert.Same can check that fallback returns this very instance.
    /// </summary>
    private static readonly PractitionerProfile Default = new("宿曜鑑定", "", "", "本鑑定は参考情報です。", "#1F2A30");

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "sukuyo-stores-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public void Saved_app_state_is_read_back_by_a_new_store()
    {
        var statePath = Path.Combine(_folder, "SukuyoPro", "app-state.json");
        var state = new JsonAppStateStore(statePath);
        // The "SukuyoPro" folder does not exist before this first write.
        state.SetLastPdfFolder("/tmp/pdf");
        state.MarkFirstRunCompleted();

        var reread = new JsonAppStateStore(statePath);
        Assert.Equal(("/tmp/pdf", true), (reread.LastPdfFolder, reread.FirstRunCompleted));
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ broken")]
    public void A_missing_or_broken_file_gives_the_defaults(string? content)
    {
        var profilePath = Path.Combine(_folder, "profile.json");
        var statePath = Path.Combine(_folder, "state.json");
        if (content is not null)
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(profilePath, content);
            // Neither "brand" nor "\"星読み舎\"" occurs in "{ broken", so the state file gets the same
            // broken text as the profile.
            File.WriteAllText(statePath, content.Replace("brand", "lastPdfFolder").Replace("\"星読み舎\"", "12"));
        }

        Assert.Same(Default, new JsonPractitionerProfileStore(profilePath, Default).Load());
        var state = new JsonAppStateStore(statePath);
        // The defaults: no PDF folder, and first run not completed.
        Assert.Equal(((string?)null, false), (state.LastPdfFolder, state.FirstRunCompleted));
    }
}
