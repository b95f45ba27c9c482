/*
 * Shared by the PDF job tests: a temp folder (the exporters write into a subfolder they must
 * create), charts computed through the reading use case as the program computes them, and reading
 * a written PDF back with PdfPig: its page count against the one the exporter reported, and its
 * text with all white space removed (line wrapping and full-width spaces do not matter).
 */
using FortuneKit.Domain;
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;
using SukuyoPro.Rulesets;
using SukuyoPro.Text;
using UglyToad.PdfPig;

namespace SukuyoPro.Tests.Pdf;

public abstract class PdfJobTestBase : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("sukuyo-pdfjob-").FullName;

    protected readonly SukuyoCalculationEngine Engine = new();

    /// <summary>The output folder handed to the exporters; it does not exist until they create it.</summary>
    protected string Out => Path.Combine(_dir, "out");

    public void Dispose() => Directory.Delete(_dir, true);

    protected ExecuteReadingUseCase Reading() => new(
        Engine, new DefaultRuleSetCatalog(), new ProfessionalReadingTextGenerator(),
        new JsonUserRuleSetStore(Path.Combine(_dir, "store", "user-ruleset.json")));

    protected static ReadingRequest Request(string name = "検証 花子", int year = 1985, int month = 8, int day = 1, string ruleSetId = "SUKUYO_STANDARD") =>
        new(name, new DateOnly(year, month, day), null, Gender.Female, ruleSetId, "総合");

    protected SukuyoChart Chart(string name = "検証 花子", int year = 1985, int month = 8, int day = 1) =>
        Reading().ComputeChart(Request(name, year, month, day));

    /// <summary>Checks the file is a PDF in the output folder with the reported page count; returns its text without white space.</summary>
    protected string ReadBack(string path, int reportedPageCount)
    {
        Assert.Equal(Out, Path.GetDirectoryName(path));
        Assert.EndsWith(".pdf", path);
        using var pdf = PdfDocument.Open(path);
        Assert.Equal(pdf.NumberOfPages, reportedPageCount);
        return Squash(string.Concat(pdf.GetPages().Select(p => p.Text)));
    }

    protected static string Squash(string text) => new(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
}
