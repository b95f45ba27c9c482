/*
 * The application-layer jobs that need no PDF: lecturer-kit content per level, the office text
 * report (plain text and RTF), the .ics calendar, the three JSON stores, and the reading use
 * case's user-defined rule set.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using SukuyoPro.Application.Learning;
using SukuyoPro.Application.Operations;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Rulesets;
using SukuyoPro.Text;

namespace SukuyoPro.Tests.Application;

public sealed class ApplicationOperationsTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("sukuyo-app-");

    public void Dispose() => _dir.Delete(true);

    private string PathOf(string name) => Path.Combine(_dir.FullName, "store", name);

    private ExecuteReadingUseCase Reading() => new(
        new SukuyoCalculationEngine(), new DefaultRuleSetCatalog(), new ProfessionalReadingTextGenerator(),
        new JsonUserRuleSetStore(PathOf("user-ruleset.json")));

    private static readonly ReadingRequest Hanako =
        new("検証 花子", new DateOnly(1985, 8, 1), new TimeOnly(10, 30), Gender.Female, "SUKUYO_STANDARD", "総合");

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
        Assert.All(quiz, q => Assert.Equal(q.AnswerText, Assert.Single(q.Choices, c => c.IsCorrect).Text));
    }

    [Fact]
    public void Text_reports_hold_the_reading_sections_and_the_grouped_lines()
    {
        var request = new TextReportExportRequest("検証 花子", "仕事", "標準", "【総論】\n本文です。\n\n【結びに】\n以上です。",
            [new ReadingLineDto("本命宿", "本命宿", "昴宿", "剛柔宿"), new ReadingLineDto("六害宿", "六害宿（6宿）", "亢・参", "")],
            _dir.FullName, TextReportFormat.Txt);

        var text = PlainTextReportBuilder.Build(request);
        Assert.Contains("■ 総論\n本文です。", text.Replace("\r\n", "\n"));
        Assert.Contains("本命宿：昴宿（剛柔宿）", text);
        Assert.Contains("六害宿（6宿）：亢・参\n", text.Replace("\r\n", "\n"));
        Assert.Contains(SukuyoBranding.DefaultProfile.Disclaimer, text);

        var rtf = RtfReportBuilder.Build(request with { Format = TextReportFormat.Rtf });
        Assert.StartsWith(@"{\rtf1", rtf);
        Assert.EndsWith("}", rtf);
        Assert.All(rtf, c => Assert.True(c < 0x80));
        Assert.Contains(@"\b\fs24 \u32207?\u-29994?\par", rtf); // 総論 (論 is U+8AD6, signed)
    }

    [Fact]
    public void Ics_lists_only_the_windows_appointments_as_events()
    {
        AppointmentDto At(string id, int day, string memo = "") =>
            new(id, "山田, 太郎", new DateTimeOffset(2026, 3, day, 10, 0, 0, TimeSpan.FromHours(9)), 5000, "仕事", "予約", memo);
        var built = IcsCalendarBuilder.Build([At("a", 1), At("b", 10, "初回;要確認"), At("c", 11), At("d", 28)], new DateOnly(2026, 3, 1), 10);

        Assert.Equal(2, built.EventCount);
        Assert.Equal(2, built.Content.Split("BEGIN:VEVENT").Length - 1);
        Assert.Contains("UID:b@sukuyo-pro", built.Content);
        Assert.DoesNotContain("UID:c@", built.Content);
        Assert.Contains("DTSTART:20260301T010000Z", built.Content);
        Assert.Contains(@"山田\, 太郎", built.Content);
        Assert.Contains(@"初回\;要確認", built.Content.Replace("\r\n ", ""));
        Assert.All(built.Content.Split("\r\n"), l => Assert.True(System.Text.Encoding.UTF8.GetByteCount(l) <= 75));
    }

    [Fact]
    public void Json_stores_keep_what_was_saved_and_fall_back_to_defaults()
    {
        var layout = new JsonReportLayoutStore(PathOf("report-layout.json"));
        var notes = new JsonCockpitNoteStore(PathOf("cockpit-notes.json"));
        var mail = new JsonMailTemplateStore(PathOf("mail-templates.json"));
        Assert.Null(layout.Load().StandardChapters);
        Assert.Empty(notes.Load("c1"));
        Assert.Same(JsonMailTemplateStore.Defaults, mail.Load());

        layout.Save(new ReportLayoutSettings([new("cover", false), new("honmei", true)], null, "追記", "本文"));
        var first = new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 90, "メモ1", "e1");
        notes.Append("c1", first);
        notes.Append("c1", first with { EntryId = "e2", Text = "メモ2" });
        notes.Update("c1", first with { Text = "書き換え" });
        notes.Delete("c1", "e2");
        mail.Save(new MailTemplateSet("挨拶", "結び", "注意"));

        var loaded = new JsonReportLayoutStore(PathOf("report-layout.json")).Load();
        Assert.Equal([new ReportChapterSetting("cover", false), new ReportChapterSetting("honmei", true)], loaded.StandardChapters);
        Assert.Equal("追記", loaded.CustomChapterTitle);
        Assert.Equal(["書き換え"], new JsonCockpitNoteStore(PathOf("cockpit-notes.json")).Load("c1").Select(n => n.Text));
        Assert.Equal("挨拶", new JsonMailTemplateStore(PathOf("mail-templates.json")).Load().Greeting);

        File.WriteAllText(PathOf("mail-templates.json"), "{ broken");
        File.WriteAllText(PathOf("cockpit-notes.json"), "[1,2");
        Assert.Same(JsonMailTemplateStore.Defaults, mail.Load());
        Assert.Empty(notes.Load("c1"));
    }

    [Fact]
    public void User_defined_rule_set_takes_the_profile_saved_after_start()
    {
        var reading = Reading();
        var saved = new CalculationProfile(YearFortuneMethod.KuyoRyunen, UseRyohan: false, UseSpecialDays: false, UseRokugai: true);
        new JsonUserRuleSetStore(PathOf("user-ruleset.json")).Save(saved);

        var chart = reading.ComputeChart(Hanako with { RuleSetId = JsonUserRuleSetStore.RuleSetId });

        Assert.Equal(saved, chart.Calculation);
        Assert.Equal(JsonUserRuleSetStore.RuleSetId, chart.RuleSetId);
        Assert.Throws<InvalidOperationException>(() => reading.ComputeChart(Hanako with { RuleSetId = "NOPE" }));
    }
}
