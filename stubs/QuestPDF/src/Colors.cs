/*
 * A stand-in for QuestPDF written for this project: the named colour the reports use. Colours are
 * "#RRGGBB" (or "#AARRGGBB") strings throughout.
 */
namespace QuestPDF.Helpers;

public static class Colors
{
    public const string White = "#FFFFFF";
}
