/*
 * Registers the report font family once per process from the bundled font files in the given
 * folder. Where they are missing, nothing is registered and the PDF engine draws the family with
 * the first installed Japanese font it finds.
 */
using QuestPDF.Drawing;

namespace FortuneKit.Pdf;

public static class PdfFonts
{
    private static readonly object Gate = new();
    private static readonly HashSet<string> Registered = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Registers <paramref name="fileNames"/> from <paramref name="fontDirectory"/> under <paramref name="familyName"/>; later calls for the same family do nothing.</summary>
    public static void EnsureRegistered(string familyName, string fontDirectory, string[] fileNames)
    {
        lock (Gate)
        {
            if (Registered.Contains(familyName)) return;
            var files = fileNames.Select(f => Path.Combine(fontDirectory, f)).Where(File.Exists).ToList();
            foreach (var file in files)
            {
                using var stream = File.OpenRead(file);
                FontManager.RegisterFontWithCustomName(familyName, stream);
            }

            Registered.Add(familyName);
        }
    }
}
