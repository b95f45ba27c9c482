/*
 * A stand-in for QuestPDF written for this project: registering a font file under a family name
 * that text styles then refer to.
 */
using QuestPDF.Layout;

namespace QuestPDF.Drawing;

public static class FontManager
{
    /// <summary>Registers a TrueType font under <paramref name="fontName"/>; its weight comes from the file.</summary>
    public static void RegisterFontWithCustomName(string fontName, Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        FontStore.Register(fontName, buffer.ToArray());
    }
}
