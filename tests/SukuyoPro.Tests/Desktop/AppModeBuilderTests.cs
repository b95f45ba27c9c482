/*
 * The builders only the desktop program's command-line modes call: the mail draft cut from a real
 * reading text, the prep sheet's content for a matched, an ambiguous and an unmatched appointment,
 * the batch planner's targets, and the batch kinds and SNS card words read from the command line
 * (with their defaults for empty or unknown text) and the card file names built from them.
 */
using FortuneKit.Application.Practice;
using FortuneKit.Application.Readings;
using FortuneKit.Domain;
using SukuyoPro.Application.Operations;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Tests.Pdf;

namespace SukuyoPro.Tests.Desktop;

/// <summary>
/// Reading, Request and Engine come from the base class and build real readings and charts.
/// </summary>
public sealed class AppModeBuilderTests : PdfJobTestBase
{
    [Theory]
    [InlineData("恋愛", "love", 1600)]
    [InlineData(null, "general", 600)]
    public void Mail_draft_from_a_reading_stays_within_its_bounds_and_keeps_its_headings(string? theme, string categoryId, int targetChars)
    {
        // The loose theme "恋愛" resolves to the love category and a null theme to general; the
        // reading is generated for the category's theme.
        var category = MailDraftBuilder.ResolveCategoryFromLoose(theme);
        var reading = Reading().Execute(Request() with { Theme = category.ReadingTheme }).ReadingText;

        var mail = MailDraftBuilder.Build(reading, category.Id, targetChars);

        Assert.Equal(categoryId, category.Id);
        // The bounds are ±10% with integer division: 1600 gives 1440 to 1760, and 600 gives 540 to
        // 660.
        Assert.Equal((targetChars * 9 / 10, targetChars * 11 / 10), (mail.LowerBound, mail.UpperBound));
        Assert.InRange(mail.CharCount, mail.LowerBound, mail.UpperBound);
        // CharCount is the length of the text in UTF-16 chars.
        Assert.Equal(mail.Text.Length, mail.CharCount);
        Assert.NotEmpty(mail.UsedHeadings);
        // Each heading used appears as a "■ heading" line ending in a newline, and the text opens
        // with the first heading.
        Assert.All(mail.UsedHeadings, h => Assert.Contains($"■ {h}\n", mail.Text));
        Assert.StartsWith($"■ {mail.UsedHeadings[0]}", mail.Text);
    }

    [Fact]
    public void Prep_sheet_reads_a_matched_appointment_and_explains_ambiguous_and_unmatched_ones()
    {
        // The target date and the last visit share the +9 hour offset.
        var target = new DateOnly(2025, 6, 2);
        var lastVisit = new DateTimeOffset(2025, 3, 1, 10, 0, 0, TimeSpan.FromHours(9));
        var session = new ReadingSessionDto("s1", "c1", "SUKUYO_STANDARD", "仕事", lastVisit);
        var note = new CockpitNoteEntry(lastVisit, "仕事", 1800, "転職の時期を\n相談された。", "n1");
        // Every booking is at 10:00 on the target date, so the three differ only by name.
        AppointmentDto Booking(string name) => new("a-" + name, name, new DateTimeOffset(2025, 6, 2, 10, 0, 0, TimeSpan.FromHours(9)), 5000, "仕事", "予約", "");

        // As App.ExportPrepSheetPdf calls it: a lookup, history and note for the one customer of
        // that name; no lookup for a name two customers share (ambiguous) or none has.
        var inputs = new[]
        {
            PrepSheetContentBuilder.Build(Engine, Booking("検証 花子"), new PrepSheetContentBuilder.CustomerLookup("c1", "検証 花子", new DateOnly(1985, 8, 1), Gender.Female), target, session, note, null, false),
            PrepSheetContentBuilder.Build(Engine, Booking("同名 太郎"), null, target, null, null, null, true),
            PrepSheetContentBuilder.Build(Engine, Booking("未登録 次郎"), null, target, null, null, null, false),
        };

        // The matched case builds its chart from the lookup's birth date.
        var found = inputs[0];
        Assert.Equal("検証 花子", found.CustomerName);
        Assert.Null(found.UnmatchedReason);
        Assert.Equal(new DateOnly(1985, 8, 1), found.Chart!.Profile.BirthDate);
        Assert.NotNull(found.Snapshot!.ThisYear);
        var since = SukuyoChangeTimelineBuilder.Build(Engine, found.Chart, DateOnly.FromDateTime(lastVisit.LocalDateTime), target);
        // Recent changes are the last three dates of the timeline from the last visit to the
        // target, in ascending order.
        Assert.Equal(since.Select(e => e.Date).Order().TakeLast(3), found.RecentChanges.Select(e => e.Date));
        Assert.Contains("仕事", found.LastReadingSummary);
        // The note's line break is replaced by a space in the summary.
        Assert.Contains("転職の時期を 相談された。", found.LastCockpitNoteSummary);

        // Without a lookup there is no chart, no snapshot and no changes; the reason text tells a
        // shared name (複数) from no registration, with the final true given for the shared name.
        Assert.All(inputs.Skip(1), i => Assert.True(i.Chart is null && i.Snapshot is null && i.RecentChanges.Count == 0));
        Assert.Contains("複数", inputs[1].UnmatchedReason);
        Assert.Contains("一致する登録がない", inputs[2].UnmatchedReason);
    }

    [Fact]
    public void Batch_planner_skips_customers_without_a_valid_birth_date()
    {
        (string, string, DateOnly, TimeOnly?, Gender)[] customers =
        [
            ("c1", "検証 花子", new DateOnly(1985, 8, 1), new TimeOnly(10, 30), Gender.Female),
            ("c2", "日付なし", default, null, Gender.Unknown),
            ("c3", "未来 日付", DateOnly.FromDateTime(DateTime.Today).AddDays(1), null, Gender.Male),
            ("c4", "暦の外", LunarCalendar.MinDate.AddDays(-1), null, Gender.Male),
            ("c5", "検証 次郎", LunarCalendar.MinDate, null, Gender.Male),
        ];

        // Without a selection all five are considered: the default date, tomorrow and the day
        // before MinDate are skipped, and MinDate itself is kept. With ["c5", "c2"] only those two
        // are considered, and c2 is skipped.
        var plan = PremiumBatchPlanner.SelectTargets(customers);
        var chosen = PremiumBatchPlanner.SelectTargets(customers, ["c5", "c2"]);

        // Targets and skipped names follow the input order.
        Assert.Equal(["c1", "c5"], plan.Targets.Select(t => t.CustomerId));
        Assert.Equal(["日付なし", "未来 日付", "暦の外"], plan.SkippedNames);
        Assert.Equal(["c5"], chosen.Targets.Select(t => t.CustomerId));
        Assert.Equal(["日付なし"], chosen.SkippedNames);
        // Every target is one the batch can compute a chart for.
        Assert.All(plan.Targets, t => Engine.Calculate(new BirthProfile(t.DisplayName, t.BirthDate, t.BirthTime, t.Gender), SukuyoFollowUpDetector.DefaultProfile));
    }

    [Theory]
    [InlineData(null, "Techo,Diff,Monthly")]
    [InlineData("monthly, TECHO;pdf、monthly", "Monthly,Techo")]
    public void Batch_kinds_are_read_from_the_command_line_with_every_kind_as_the_default(string? text, string expected)
    {
        // Null gives every kind as Techo, Diff, Monthly; otherwise comma, semicolon and "、"
        // separate words, case is ignored, the unknown "pdf" is dropped, and the repeated monthly
        // counts once, in order of first appearance.
        Assert.Equal(expected, string.Join(",", PremiumBatchKinds.Parse(text)));
    }

    [Theory]
    [InlineData("sunset", null, "pink", SnsCardTemplateKind.TodayShuku, SnsCardSizeKind.Square, SnsCardColorThemeKind.White, "sns-todayshuku-20260105-square-white.png")]
    [InlineData("Monthly-Ryohan", "PORTRAIT", "navy", SnsCardTemplateKind.MonthlyRyohan, SnsCardSizeKind.Portrait, SnsCardColorThemeKind.Navy, "sns-monthlyryohan-20260105-portrait-navy.png")]
    [InlineData("shuku_intro", "portrait", "kinari", SnsCardTemplateKind.ShukuIntro, SnsCardSizeKind.Portrait, SnsCardColorThemeKind.Kinari, "sns-shukuintro-20260105-portrait-kinari.png")]
    public void Sns_card_words_resolve_with_defaults_and_name_the_file(string? template, string? size, string? color,
        SnsCardTemplateKind expectedTemplate, SnsCardSizeKind expectedSize, SnsCardColorThemeKind expectedColor, string expectedFile)
    {
        // Unknown or missing words fall back: "sunset" to TodayShuku, a null size to Square,
        // "pink" to White; case and hyphens or underscores in template names are ignored.
        var t = SnsCardArgs.ResolveTemplate(template);
        var s = SnsCardArgs.ResolveSize(size);
        var c = SnsCardArgs.ResolveColor(color);

        Assert.Equal((expectedTemplate, expectedSize, expectedColor), (t, s, c));
        Assert.Equal(expectedFile, SnsCardFileNaming.BuildFileName(t, new DateOnly(2026, 1, 5), s, c, isWeek: false));
        // The week variant inserts "week-" right after the date in the file name.
        Assert.Equal(expectedFile.Replace("0105-", "0105-week-"), SnsCardFileNaming.BuildFileName(t, new DateOnly(2026, 1, 5), s, c, isWeek: true));
    }
}
