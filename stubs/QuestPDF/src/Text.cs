/*
 * A stand-in for QuestPDF written for this project: a text block. Lines break at spaces and
 * between any two Japanese characters, never before closing punctuation (、。」 …) or after an
 * opening bracket; "\n" always starts a new line. A block that does not fit splits between lines.
 * The line pitch is the font size times LineHeight (1.2 when unset).
 */
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal sealed class TextEl : Element
{
    private const string NoLineStart = "、。，．・：；？！ー―…‥）〕］｝〉》」』】ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮ%),.:;!?]}";
    private const string NoLineEnd = "（〔［｛〈《「『【([{";

    /// <summary>Literal text, or 1 = current page number, 2 = page count.</summary>
    internal readonly List<(int Kind, string Text)> Parts = [];
    internal TextStyle Own = TextStyle.Empty;
    private TextStyle _style = TextStyle.Empty;

    internal override void Bind(TextStyle style) => _style = Own.Over(style);

    private string Content() => string.Concat(Parts.Select(p => p.Kind switch
    {
        1 => PageScope.Number.ToString(),
        2 => PageScope.Total.ToString(),
        _ => p.Text,
    }));

    private (Face Face, float Size, float Pitch) Font()
    {
        var size = _style.Size ?? 12;
        return (FontStore.Resolve(_style.Family, _style.Weight ?? 400), size, size * (_style.Height ?? 1.2f));
    }

    internal override float NaturalWidth(float available)
    {
        var (face, size, _) = Font();
        var lines = Wrap(Content(), face, size, available);
        return lines.Count == 0 ? 0 : lines.Max(l => l.Width);
    }

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var text = Content();
        var (face, size, pitch) = Font();
        var lines = Wrap(text, face, size, width);
        if (lines.Count == 0) return Frag.Empty;
        var fit = Math.Min(lines.Count, (int)Math.Floor((height + 0.01f) / pitch));
        if (fit <= 0)
        {
            if (!fresh) return null;
            fit = 1;
        }

        TextEl? rest = null;
        if (fit < lines.Count)
        {
            rest = new TextEl { Own = Own, _style = _style };
            rest.Parts.Add((0, text[lines[fit].Start..]));
        }

        var color = _style.Color ?? "#000000";
        var baseline = (pitch - (face.Ascent + face.Descent) * size) / 2 + face.Ascent * size;
        return new Frag(fit * pitch, (c, x, y, _, _) =>
        {
            for (var i = 0; i < fit; i++)
            {
                var (start, end, _) = lines[i];
                if (end > start) c.Text(text[start..end], x, y + i * pitch + baseline, face, size, color);
            }
        }, rest);
    }

    /// <summary>Breaks the text into lines of at most <paramref name="maxWidth"/>: start, end (trailing spaces cut) and width.</summary>
    private static List<(int Start, int End, float Width)> Wrap(string s, Face face, float size, float maxWidth)
    {
        var lines = new List<(int, int, float)>();
        if (s.Length == 0) return lines;
        for (var paraStart = 0; paraStart <= s.Length;)
        {
            var paraEnd = s.IndexOf('\n', paraStart);
            if (paraEnd < 0) paraEnd = s.Length;
            var start = paraStart;
            if (start == paraEnd) lines.Add((start, start, 0));
            while (start < paraEnd)
            {
                var x = 0f;
                var end = paraEnd;
                for (var j = start; j < paraEnd; j += Step(s, j))
                {
                    var advance = Advance(s, j, face) * size;
                    if (x + advance > maxWidth + 0.01f && j > start)
                    {
                        end = BreakBefore(s, start, j);
                        break;
                    }

                    x += advance;
                }

                var trimmed = end;
                while (trimmed > start && char.IsWhiteSpace(s[trimmed - 1])) trimmed--;
                lines.Add((start, trimmed, Measure(s, start, trimmed, face) * size));
                start = end;
                while (start < paraEnd && s[start] == ' ') start++;
            }

            paraStart = paraEnd + 1;
        }

        return lines;
    }

    /// <summary>The last position at or before <paramref name="overflow"/> where a line may end; the overflow itself when there is none.</summary>
    private static int BreakBefore(string s, int start, int overflow)
    {
        for (var k = overflow; k > start; k--)
        {
            if (CanBreak(s[k - 1], s[k])) return k;
        }

        return overflow;
    }

    private static bool CanBreak(char before, char after)
    {
        if (after == ' ' || before == ' ') return true;
        if (NoLineStart.Contains(after) || NoLineEnd.Contains(before) || char.IsLowSurrogate(after)) return false;
        return before >= '\u2000' || after >= '\u2000';
    }

    private static int Step(string s, int i) => char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? 2 : 1;

    private static float Advance(string s, int i, Face face) =>
        s[i] == '\r' ? 0 : face.Advance(Step(s, i) == 2 ? char.ConvertToUtf32(s[i], s[i + 1]) : s[i]);

    private static float Measure(string s, int start, int end, Face face)
    {
        var width = 0f;
        for (var i = start; i < end; i += Step(s, i)) width += Advance(s, i, face);
        return width;
    }
}
