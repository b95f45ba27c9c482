/*
 * Registers the report font family once per process: the bundled font files when they are in the
 * given folder, otherwise the first installed Japanese font found, so reports still print their
 * Japanese text where the bundled files are missing.
 */
using QuestPDF.Drawing;

namespace FortuneKit.Pdf;

public static class PdfFonts
{
    private static readonly object Gate = new();
    private static readonly HashSet<string> Registered = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Installed Japanese fonts, tried in order when no bundled file exists.</summary>
    private static readonly string[] InstalledFonts =
    [
        "/usr/share/fonts/opentype/ipafont-mincho/ipam.ttf",
        "/usr/share/fonts/truetype/fonts-japanese-mincho.ttf",
        "/usr/share/fonts/opentype/ipafont-gothic/ipag.ttf",
        OperatingSystem.IsWindows() ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "yumin.ttf") : "",
    ];

    /// <summary>Registers <paramref name="fileNames"/> from <paramref name="fontDirectory"/> under <paramref name="familyName"/>; later calls for the same family do nothing.</summary>
    public static void EnsureRegistered(string familyName, string fontDirectory, string[] fileNames)
    {
        lock (Gate)
        {
            if (Registered.Contains(familyName)) return;
            var files = fileNames.Select(f => Path.Combine(fontDirectory, f)).Where(File.Exists).ToList();
            if (files.Count == 0) files = InstalledFonts.Where(File.Exists).Take(1).ToList();
            foreach (var file in files)
            {
                using var stream = File.OpenRead(file);
                FontManager.RegisterFontWithCustomName(familyName, stream);
            }

            Registered.Add(familyName);
        }
    }
}
