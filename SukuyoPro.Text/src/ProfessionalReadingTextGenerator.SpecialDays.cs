/*
 * The special-day premium section of the single-person reading: for 甘露日, 金剛峯日 and 羅刹日, the
 * special-day library's passage for the day domain the theme maps to, as the week section does.
 */
using System.Text;
using SukuyoPro.Core.Domain;
using SukuyoPro.Text.Library;

namespace SukuyoPro.Text;

public sealed partial class ProfessionalReadingTextGenerator
{
    private static void AppendSpecialDayPremiumDeepDive(StringBuilder sb, SukuyoChart chart, string themeLabel)
    {
        if (!PremiumReadingLibrary.Enabled) return;
        // Special days mean nothing under a school setting that does not use them.
        if (!chart.Calculation.UseSpecialDays) return;

        string domain = DayDomainForTheme(themeLabel);
        var bodies = new[] { SpecialDayKind.Kanro, SpecialDayKind.Kongobu, SpecialDayKind.Rasetsu }
            .Select(kind => SpecialDayLibrary.Find(kind, domain))
            .Where(e => e is not null)
            .Select(e => e!.Body)
            .ToList();
        if (bodies.Count == 0) return;

        sb.AppendLine("【特殊日の深読み（プロプレミアム解説文庫）】");
        foreach (string body in bodies) sb.AppendLine(body);
        AppendBlank(sb);
    }
}
