/*
 * The trial's birth-date window: an unlicensed (trial) user may only enter birth dates inside it.
 * The window is the 1980s. It lies well inside the calculation engine's range (1900-01-01 to
 * 2100-12-31), so every accepted date computes a chart, and it holds 1985-08-01, the sample date
 * the app's own samples, renders and self-test use, which is also the default date. Ten years are
 * enough to try the program on real-looking clients while keeping it a trial.
 */
using System.Globalization;

namespace FortuneKit.Licensing;

public static class TrialInputPolicy
{
    public static readonly DateOnly WindowStart = new(1980, 1, 1);

    public static readonly DateOnly WindowEnd = new(1989, 12, 31);

    /// <summary>体験版で範囲外の日付が入っていたときに置き換える日付（窓の内側）。</summary>
    public static readonly DateOnly DefaultDate = new(1985, 8, 1);

    public static readonly string OutOfRangeMessage =
        $"体験版で鑑定できる生年月日は {Format(WindowStart)}〜{Format(WindowEnd)} の範囲です。製品版ではすべての生年月日を鑑定できます。";

    public static readonly string RangeNotice =
        $"体験版で入力できる生年月日は {Format(WindowStart)}〜{Format(WindowEnd)} の範囲です。";

    /// <summary>窓の両端を含む。未入力（default）は範囲外。</summary>
    public static bool IsAllowed(DateOnly date) => date >= WindowStart && date <= WindowEnd;

    private static string Format(DateOnly date) => date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
}
