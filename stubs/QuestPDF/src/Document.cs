/*
 * A stand-in for QuestPDF written for this project: the document and its pages. Create only keeps
 * the composing handler; each GeneratePdf / GenerateImages call runs it, binds the text styles,
 * lays every page's content out on A4 pages (a page whose content overflows continues on as many
 * pages as it needs, with the same settings and footer), numbers the pages, and then replays the
 * drawing onto a PDFsharp document or onto one SkiaSharp PNG per page.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;
using SkiaSharp;

namespace QuestPDF.Fluent;

public sealed class Document
{
    private const float PageWidth = 595.28f;
    private const float PageHeight = 841.89f;

    private readonly Action<IDocumentContainer> _handler;

    private Document(Action<IDocumentContainer> handler) => _handler = handler;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    public void GeneratePdf(string filePath)
    {
        var pages = Compose();
        using var pdf = new PdfDocument();
        var images = new Dictionary<byte[], XImage>(ReferenceEqualityComparer.Instance);
        foreach (var paint in pages)
        {
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            page.Height = XUnit.FromPoint(PageHeight);
            using var g = XGraphics.FromPdfPage(page);
            paint(new PdfCanvas(g, images));
        }

        pdf.Save(filePath);
    }

    /// <summary>One PNG per page at <see cref="ImageGenerationSettings.RasterDpi"/>.</summary>
    public IEnumerable<byte[]> GenerateImages(ImageGenerationSettings settings)
    {
        var scale = settings.RasterDpi / 72f;
        var result = new List<byte[]>();
        foreach (var paint in Compose())
        {
            using var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(PageWidth * scale), (int)Math.Ceiling(PageHeight * scale)));
            surface.Canvas.Clear(SKColors.White);
            surface.Canvas.Scale(scale);
            paint(new SkiaCanvas(surface.Canvas));
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            result.Add(data.ToArray());
        }

        return result;
    }

    /// <summary>Runs the handler and returns one painter per physical page.</summary>
    private List<Action<Canvas>> Compose()
    {
        var container = new DocumentContainer();
        _handler(container);
        var laidOut = container.Pages.SelectMany(p => p.LayOut(PageWidth, PageHeight).Select(f => (Page: p, Content: f))).ToList();
        return laidOut.Select((p, i) => (Action<Canvas>)(c => p.Page.Paint(c, p.Content, i + 1, laidOut.Count, PageWidth, PageHeight))).ToList();
    }
}

internal sealed class DocumentContainer : IDocumentContainer
{
    internal readonly List<PageDescriptor> Pages = [];
}

public static class PageExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)document).Pages.Add(page);
    }
}

/// <summary>One page template: margins, colour, default text style, and the content, footer and foreground slots.</summary>
public sealed class PageDescriptor
{
    private readonly Box _content = new(), _footer = new(), _foreground = new();
    private float _margin;
    private string? _color;
    private Func<TextStyle, TextStyle> _style = s => s;

    internal PageDescriptor()
    {
    }

    public void Margin(float value) => _margin = value;
    public void PageColor(string color) => _color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => _style = handler;

    /// <summary>The flowing content; it continues on further pages while it does not fit.</summary>
    public IContainer Content() => _content;

    /// <summary>Repeated at the bottom of every page.</summary>
    public IContainer Footer() => _footer;

    /// <summary>Drawn over the content of every page, across the whole area inside the margins.</summary>
    public IContainer Foreground() => _foreground;

    private float FooterHeight(float width, float height)
    {
        (PageScope.Number, PageScope.Total) = (1, 1);
        return _footer.Child is null ? 0 : _footer.Layout(width, height, true)?.Height ?? 0;
    }

    internal List<Frag> LayOut(float pageWidth, float pageHeight)
    {
        var style = _style(TextStyle.Empty);
        foreach (var slot in new[] { _content, _footer, _foreground }) slot.Bind(style);
        var width = pageWidth - 2 * _margin;
        var height = pageHeight - 2 * _margin - FooterHeight(width, pageHeight);
        var pages = new List<Frag>();
        Element? next = _content;
        while (next is not null && pages.Count < 1000)
        {
            var f = next.Layout(width, height, true) ?? Frag.Empty;
            pages.Add(f);
            next = f.Rest == next ? null : f.Rest;
        }

        return pages;
    }

    internal void Paint(Canvas c, Frag content, int number, int total, float pageWidth, float pageHeight)
    {
        if (_color is not null) c.Fill(0, 0, pageWidth, pageHeight, _color);
        var width = pageWidth - 2 * _margin;
        var footerHeight = FooterHeight(width, pageHeight);
        content.Paint(c, _margin, _margin, width, content.Height);
        (PageScope.Number, PageScope.Total) = (number, total);
        _footer.Layout(width, footerHeight, true)?.Paint(c, _margin, pageHeight - _margin - footerHeight, width, footerHeight);
        var inner = pageHeight - 2 * _margin;
        _foreground.Layout(width, inner, true)?.Paint(c, _margin, _margin, width, inner);
    }
}
