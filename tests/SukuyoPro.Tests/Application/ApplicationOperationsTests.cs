/*
 * The application-layer rules the shell tests do not reach: lecturer-kit content per level, and
 * the three JSON stores read back by new stores after a restart.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using SukuyoPro.Application.Learning;
using SukuyoPro.Application.Operations;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Services;
using SukuyoPro.Rulesets;
using SukuyoPro.Text;

namespace SukuyoPro.Tests.Application;

/// <summary>
/// xUnit creates a new instance for every test, so each test gets its own temporary directory, and
/// Dispose deletes it recursively with every store file written under it.
/// </summary>
public sealed class ApplicationOperationsTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("sukuyo-app-");

    public void Dispose() => _dir.Delete(true);

    /// <summary>
    /// The "store" subfolder does not exist when a test starts, so the first Load calls in the JSON
    /// store test read from a missing path.
    /// </summary>
    private string PathOf(string name) => Path.Combine(_dir.FullName, "store", name);

    /// <summary>
    /// A new use case is built on each call, with its user rule-set store also kept inside the
    /// temporary folder.
    /// </summary>
    private ExecuteReadingUseCase Reading() => new(
        new SukuyoCalculationEngine(), new DefaultRuleSetCatalog(), new ProfessionalReadingTextGenerator(),
        new JsonUserRuleSetStore(PathOf("user-ruleset.json")));

    /// <summary>
    /// Shared request; tests derive variants with `with`, for example a different birth date, and
    /// leave this instance unchanged.
    /// </summary>
    private static readonly ReadingRequest Hanako =
        new("検証 花子", new DateOnly(1985, 8, 1), new TimeOnly(10, 30), Gender.Female, "SUKUYO_STANDARD", "総合");

    /// <summary>
    /// Beginner masks 1 of the 5 steps and asks 4 questions; Intermediate masks 3 and asks 7.
    /// </summary>
    [Theory]
    [InlineData(LecturerKitLevel.Beginner, 1, 4)]
    [InlineData(LecturerKitLevel.Intermediate, 3, 7)]
    public void Lecturer_kit_masks_steps_and_sizes_the_quiz_by_level(LecturerKitLevel level, int masked, int questions)
    {
        var chart = Reading().ComputeChart(Hanako);

        var steps = LecturerKitContentBuilder.BuildSteps(chart, level);
        var quiz = LecturerKitContentBuilder.BuildQuiz(chart, level);

        Assert.Equal(5, steps.Count);
        Assert.Equal(masked, steps.Count(s => s.IsMasked));
        Assert.Equal(chart.BirthLunar.Label, steps[0].Result);
        Assert.Equal(questions, quiz.Count);
        // Assert.Single fails on zero or on two correct choices, so each question must have
        // exactly one correct choice, and its text must be the answer text.
        Assert.All(quiz, q => Assert.Equal(q.AnswerText, Assert.Single(q.Choices, c => c.IsCorrect).Text));
    }

    [Fact]
    public void Lecturer_kit_rokugai_question_offers_one_rokugai_position()
    {
        var chart = Reading().ComputeChart(Hanako with { BirthDate = new DateOnly(1980, 3, 1) });

        // Index 4 of the Intermediate quiz is the question under test; the 1980-03-01 birth date
        // fixes which rokugai positions apply.
        var question = LecturerKitContentBuilder.BuildQuiz(chart, LecturerKitLevel.Intermediate)[4];

        // Every choice text must parse as an integer, or int.Parse throws; exactly one of them may
        // lie in RokugaiK, and that one must be the answer.
        Assert.Equal(question.AnswerText, Assert.Single(question.Choices, c => ShukuTables.RokugaiK.Contains(int.Parse(c.Text))).Text);
    }

    [Fact]
    public void Json_stores_keep_what_was_saved_and_fall_back_to_defaults()
    {
        var layout = new JsonReportLayoutStore(PathOf("report-layout.json"));
        var notes = new JsonCockpitNoteStore(PathOf("cockpit-notes.json"));
        var mail = new JsonMailTemplateStore(PathOf("mail-templates.json"));
        // Before anything is saved: no chapter list, no notes for "c1", and the shared Defaults
        // instance itself rather than a copy.
        Assert.Null(layout.Load().StandardChapters);
        Assert.Empty(notes.Load("c1"));
        Assert.Same(JsonMailTemplateStore.Defaults, mail.Load());

        layout.Save(new ReportLayoutSettings([new("cover", false), new("honmei", true)], null, "追記", "本文"));
        var first = new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 90, "メモ1", "e1");
        notes.Append("c1", first);
        notes.Append("c1", first with { EntryId = "e2", Text = "メモ2" });
        // Update finds the entry by EntryId "e1" and replaces its text; after e2 is deleted, only
        // "書き換え" is left.
        notes.Update("c1", first with { Text = "書き換え" });
        notes.Delete("c1", "e2");
        mail.Save(new MailTemplateSet("挨拶", "結び", "注意"));

        // New store instances over the same paths show that the data was written to disk, not just
        // held in memory.
        var loaded = new JsonReportLayoutStore(PathOf("report-layout.json")).Load();
        Assert.Equal([new ReportChapterSetting("cover", false), new ReportChapterSetting("honmei", true)], loaded.StandardChapters);
        Assert.Equal("追記", loaded.CustomChapterTitle);
        Assert.Equal(["書き換え"], new JsonCockpitNoteStore(PathOf("cockpit-notes.json")).Load("c1").Select(n => n.Text));
        Assert.Equal("挨拶", new JsonMailTemplateStore(PathOf("mail-templates.json")).Load().Greeting);

        // Breaking the files under the existing instances shows that Load reads the file again and
        // falls back to defaults instead of throwing.
        File.WriteAllText(PathOf("mail-templates.json"), "{ broken");
        File.WriteAllText(PathOf("cockpit-notes.json"), "[1,2");
        Assert.Same(JsonMailTemplateStore.Defaults, mail.Load());
        Assert.Empty(notes.Load("c1"));
    }
}
