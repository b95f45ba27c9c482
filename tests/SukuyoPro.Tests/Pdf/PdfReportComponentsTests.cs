/*
 * Checks the FortuneKit.Pdf rules the report jobs rest on: the trial marks appear only in trial
 * mode, the page counter reads the written file, reading texts split into ordered sections, and
 * file names are made safe. PDFs go to a temp folder and are read back with PdfPig.
 */
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using UglyToad.PdfPig;

namespace SukuyoPro.Tests.Pdf;

public sealed class PdfReportComponentsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("sukuyo-pdf-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static PdfReportContext Context(bool isTrial)
    {
        // The bundled files are absent here, so this registers an installed Japanese font.
        PdfFonts.EnsureRegistered("SukuyoMincho", Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), ["ShipporiMincho-Medium.ttf"]);
        var profile = new PractitionerProfile("宿曜鑑定室", "星野 灯", "", "将来を保証するものではありません。", "#1F3A5F");
        return new PdfReportContext(profile, isTrial, "SukuyoMincho", ReportDesignThemes.Resolve(null), "体験版　SAMPLE", "【体験版・SAMPLE】 ");
    }

    private string Write(PdfReportContext ctx, string readingText)
    {
        var path = Path.Combine(_dir, $"{Guid.NewGuid():N}.pdf");
        Document.Create(container =>
        {
            PdfReportComponents.AddReadingNarrativePages(container, ctx, readingText, "鑑定本文", "性質と運気", null);
            PdfReportComponents.AddClosingPage(container, ctx, readingText, "総論");
        }).GeneratePdf(path);
        return path;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Trial_watermark_and_title_prefix_appear_only_in_trial_mode(bool isTrial)
    {
        var path = Write(Context(isTrial), "【総論】\n本命宿は昴宿です。");

        using var pdf = PdfDocument.Open(path);
        var pages = pdf.GetPages().Select(p => p.Text).ToList();
        Assert.Equal(2, pages.Count);
        Assert.All(pages, text => Assert.Equal(isTrial, text.Contains("SAMPLE")));
        Assert.All(pages, text => Assert.Equal(isTrial, text.Contains("【体験版・SAMPLE】")));
        Assert.All(pages, text => Assert.Contains("本命宿は昴宿です", text));
    }

    [Fact]
    public void Page_counter_counts_the_pages_an_overflowing_page_flows_onto()
    {
        var text = new StringBuilder("【総論】\n");
        for (var i = 0; i < 40; i++) text.AppendLine($"第{i + 1}段落：三九の秘法では、本命宿から見た二十七宿すべてとの関係を読み解きます。栄親の関係は互いに引き立て合い、安壊の関係は強い縁と緊張をはらみます。");
        var path = Write(Context(false), text.ToString());

        using var pdf = PdfDocument.Open(path);
        Assert.True(pdf.NumberOfPages > 3);
        Assert.Equal(pdf.NumberOfPages, PdfPageCounter.Count(path));
    }

    [Fact]
    public void SplitReadingTextOrdered_keeps_section_order_and_bodies()
    {
        var sections = PdfReportComponents.SplitReadingTextOrdered(
            "前書き\n【総論（恋愛）】\n一行目\n本文の【強調】です\n\n【結びに】\r\n最後の一文");

        Assert.Equal(
            [("", "前書き"), ("総論（恋愛）", "一行目\n本文の【強調】です"), ("結びに", "最後の一文")],
            sections);
    }

    [Theory]
    [InlineData("山田/花子:2025?.pdf", "山田_花子_2025_.pdf")]
    [InlineData("a<b>c|d*e\"f\\g\th.pdf", "a_b_c_d_e_f_g_h.pdf")]
    [InlineData("山田_20250101_093000_相性鑑定書.pdf", "山田_20250101_093000_相性鑑定書.pdf")]
    public void MakeSafeFileName_replaces_characters_invalid_in_file_names(string name, string expected) =>
        Assert.Equal(expected, PdfReportComponents.MakeSafeFileName(name));
}
