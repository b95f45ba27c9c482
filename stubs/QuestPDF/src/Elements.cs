/*
 * A stand-in for QuestPDF written for this project: the layout tree behind the fluent calls.
 * Every element lays itself out in an available width and height and returns a fragment: the
 * height it takes, how to paint it into a box, and the rest that did not fit (null when all of it
 * fits). Null instead of a fragment means nothing fits here and the element moves to the next
 * page; an element at the top of an empty page ("fresh") always places something. Decorators paint
 * into the box their parent allots, so backgrounds and borders stretch to a table row's height.
 */
using QuestPDF.Infrastructure;

namespace QuestPDF.Layout;

internal delegate void Paint(Canvas canvas, float x, float y, float width, float height);

internal sealed record Frag(float Height, Paint Paint, Element? Rest)
{
    internal static readonly Frag Empty = new(0, static (_, _, _, _, _) => { }, null);
}

internal abstract class Element
{
    internal virtual IEnumerable<Element> Children => [];

    /// <summary>Hands the inherited text style down; texts resolve theirs here.</summary>
    internal virtual void Bind(TextStyle style)
    {
        foreach (var child in Children) child.Bind(style);
    }

    /// <summary>The width the content needs within <paramref name="available"/> (AutoItem, AlignCenter).</summary>
    internal virtual float NaturalWidth(float available) => available;

    internal abstract Frag? Layout(float width, float height, bool fresh);
}

/// <summary>The page number and count a footer text prints; set while a page is painted.</summary>
internal static class PageScope
{
    [ThreadStatic] internal static int Number;
    [ThreadStatic] internal static int Total;
}

/// <summary>An empty slot, and the base of the decorators that wrap one child.</summary>
internal class Box : Element, IContainer
{
    internal Element? Child;

    internal T Set<T>(T element) where T : Element
    {
        Child = element;
        return element;
    }

    internal override IEnumerable<Element> Children => Child is null ? [] : [Child];
    internal override float NaturalWidth(float available) => Child?.NaturalWidth(available) ?? 0;
    internal override Frag? Layout(float width, float height, bool fresh) => Inner(width, height, fresh);

    protected Frag? Inner(float width, float height, bool fresh) => Child is null ? Frag.Empty : Child.Layout(width, height, fresh);

    /// <summary>The same decorator around the child's rest, so it continues on the next page.</summary>
    protected Box? RestOf(Frag inner)
    {
        if (inner.Rest is null) return null;
        var copy = (Box)MemberwiseClone();
        copy.Child = inner.Rest;
        return copy;
    }

    protected Frag? Wrap(Frag? inner, Paint paint) => inner is null ? null : new Frag(inner.Height, paint, RestOf(inner));
}

internal sealed class PaddingBox(float left, float top, float right, float bottom) : Box
{
    internal override float NaturalWidth(float available) => base.NaturalWidth(available - left - right) + left + right;

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var f = Inner(width - left - right, height - top - bottom, fresh);
        return f is null ? null : new Frag(f.Height + top + bottom,
            (c, x, y, w, h) => f.Paint(c, x + left, y + top, w - left - right, h - top - bottom), RestOf(f));
    }
}

internal sealed class BackgroundBox(string color) : Box
{
    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var f = Inner(width, height, fresh);
        return Wrap(f, (c, x, y, w, h) =>
        {
            c.Fill(x, y, w, h, color);
            f!.Paint(c, x, y, w, h);
        });
    }
}

/// <summary>A border around the box, or along its bottom only; BorderColor recolours it.</summary>
internal sealed class BorderBox(float thickness, bool bottomOnly) : Box
{
    internal string Color = "#000000";

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var f = Inner(width, height, fresh);
        return Wrap(f, (c, x, y, w, h) =>
        {
            f!.Paint(c, x, y, w, h);
            if (bottomOnly) c.Line(x, y + h - thickness / 2, x + w, y + h - thickness / 2, thickness, Color);
            else c.Stroke(x + thickness / 2, y + thickness / 2, w - thickness, h - thickness, thickness, Color);
        });
    }
}

/// <summary>Centres the child horizontally at its natural width.</summary>
internal sealed class AlignCenterBox : Box
{
    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var natural = Math.Min(width, NaturalWidth(width));
        var f = Inner(natural, height, fresh);
        return Wrap(f, (c, x, y, w, h) => f!.Paint(c, x + (w - natural) / 2, y, natural, h));
    }
}

/// <summary>Centres the child vertically in the box it is given.</summary>
internal sealed class AlignMiddleBox : Box
{
    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var f = Inner(width, height, fresh);
        return Wrap(f, (c, x, y, w, h) => f!.Paint(c, x, y + (h - f.Height) / 2, w, f.Height));
    }
}

internal sealed class WidthBox(float fixedWidth) : Box
{
    internal override float NaturalWidth(float available) => Math.Min(fixedWidth, available);

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var own = Math.Min(fixedWidth, width);
        var f = Inner(own, height, fresh);
        return Wrap(f, (c, x, y, _, h) => f!.Paint(c, x, y, own, h));
    }
}

/// <summary>A fixed height that is never split; content taller than it is cut off.</summary>
internal sealed class HeightBox(float fixedHeight) : Box
{
    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var own = fixedHeight;
        if (own > height + 0.01f)
        {
            if (!fresh) return null;
            own = height;
        }

        var f = Inner(width, own, true) ?? Frag.Empty;
        return new Frag(own, (c, x, y, w, _) => f.Paint(c, x, y, w, own), null);
    }
}

/// <summary>Keeps the child on one page: it moves whole to the next page unless the page is empty.</summary>
internal sealed class ShowEntireBox : Box
{
    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var f = Inner(width, height, fresh);
        if (!fresh && (f is null || f.Rest is not null)) return null;
        return Wrap(f, (c, x, y, w, h) => f!.Paint(c, x, y, w, h));
    }
}

internal sealed class StyleBox(Func<TextStyle, TextStyle> change) : Box
{
    internal override void Bind(TextStyle style) => Child?.Bind(change(style));
}

/// <summary>Turns the child about the centre of its box (clockwise for positive degrees).</summary>
internal sealed class RotateBox(float degrees) : Box
{
    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var f = Inner(width, height, fresh);
        return Wrap(f, (c, x, y, w, h) =>
        {
            c.Save();
            c.Rotate(degrees, x + w / 2, y + h / 2);
            f!.Paint(c, x, y, w, h);
            c.Restore();
        });
    }
}

internal sealed class ColumnEl : Element
{
    internal readonly List<Element> Items = [];

    internal override IEnumerable<Element> Children => Items;
    internal override float NaturalWidth(float available) => Items.Count == 0 ? 0 : Items.Max(i => i.NaturalWidth(available));

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var placed = new List<(float Y, Frag F)>();
        var used = 0f;
        ColumnEl? rest = null;
        for (var i = 0; i < Items.Count; i++)
        {
            var first = fresh && placed.Count == 0;
            var f = Items[i].Layout(width, height - used, first);
            if (f is not null && !first && f.Height > height - used + 0.01f) f = null;
            if (f is null)
            {
                if (placed.Count == 0) return null;
                rest = new ColumnEl();
                rest.Items.AddRange(Items.Skip(i));
                break;
            }

            placed.Add((used, f));
            used += f.Height;
            if (f.Rest is not null)
            {
                rest = new ColumnEl();
                rest.Items.Add(f.Rest);
                rest.Items.AddRange(Items.Skip(i + 1));
                break;
            }
        }

        return new Frag(used, (c, x, y, w, _) =>
        {
            foreach (var (top, f) in placed) f.Paint(c, x, y + top, w, f.Height);
        }, rest);
    }
}

/// <summary>Items side by side: 'c' constant width, 'a' natural width, 'r' a share of what is left.</summary>
internal sealed class RowEl : Element
{
    internal readonly List<(char Kind, float Size, Box Box)> Items = [];

    internal override IEnumerable<Element> Children => Items.Select(i => i.Box);

    internal override float NaturalWidth(float available) =>
        Items.Any(i => i.Kind == 'r') ? available : Widths(available).Sum();

    private float[] Widths(float width)
    {
        var widths = new float[Items.Count];
        float used = 0, relative = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind == 'c') used += widths[i] = Items[i].Size;
            if (Items[i].Kind == 'r') relative += Items[i].Size;
        }

        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind == 'a') used += widths[i] = Items[i].Box.NaturalWidth(Math.Max(0, width - used));
        }

        for (var i = 0; i < Items.Count; i++)
        {
            if (Items[i].Kind == 'r') widths[i] = Math.Max(0, width - used) * Items[i].Size / relative;
        }

        return widths;
    }

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var widths = Widths(width);
        var frags = new Frag[Items.Count];
        var rowHeight = 0f;
        for (var i = 0; i < Items.Count; i++)
        {
            var f = Items[i].Box.Layout(widths[i], height, fresh);
            if (f is null || (!fresh && f.Height > height + 0.01f))
            {
                if (!fresh) return null;
                f ??= Frag.Empty;
            }

            frags[i] = f;
            rowHeight = Math.Max(rowHeight, f.Height);
        }

        RowEl? rest = null;
        if (frags.Any(f => f.Rest is not null))
        {
            rest = new RowEl();
            for (var i = 0; i < frags.Length; i++) rest.Items.Add(('c', widths[i], new Box { Child = frags[i].Rest }));
        }

        return new Frag(rowHeight, (c, x, y, _, h) =>
        {
            for (var i = 0; i < frags.Length; i++)
            {
                frags[i].Paint(c, x, y, widths[i], h);
                x += widths[i];
            }
        }, rest);
    }
}

/// <summary>
/// Cells fill the columns left to right; a row is as tall as its tallest cell. The header row is
/// laid out again at the top of every page the table continues on.
/// </summary>
internal sealed class TableEl : Element
{
    internal readonly List<(bool Relative, float Size)> Columns = [];
    internal readonly List<Box> Header = [];
    internal readonly List<Box> Cells = [];

    internal override IEnumerable<Element> Children => Header.Concat(Cells);

    private float[] Widths(float width)
    {
        var fixedSum = Columns.Where(c => !c.Relative).Sum(c => c.Size);
        var relative = Columns.Where(c => c.Relative).Sum(c => c.Size);
        return Columns.Select(c => c.Relative ? Math.Max(0, width - fixedSum) * c.Size / relative : c.Size).ToArray();
    }

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var n = Columns.Count;
        if (n == 0) return Frag.Empty;
        var widths = Widths(width);
        var rows = new List<(float Y, float H, Frag?[] F)>();
        var used = 0f;
        if (Header.Count > 0)
        {
            var header = LayoutRow(Header, 0, widths, height, fresh);
            if (header is null) return null;
            rows.Add((0, header.Value.H, header.Value.F));
            used = header.Value.H;
        }

        var headerRows = rows.Count;
        TableEl? rest = null;
        for (var start = 0; start < Cells.Count; start += n)
        {
            var first = fresh && rows.Count == headerRows;
            var row = LayoutRow(Cells, start, widths, height - used, first);
            var complete = row is not null && row.Value.H <= height - used + 0.01f && row.Value.F.All(f => f?.Rest is null);
            if (!complete && !first)
            {
                if (rows.Count == headerRows) return null;
                rest = Remaining(start, null);
                break;
            }

            rows.Add((used, row!.Value.H, row.Value.F));
            used += row.Value.H;
            if (!complete)
            {
                rest = Remaining(start + n, row.Value.F);
                break;
            }
        }

        return new Frag(used, (c, x, y, _, _) =>
        {
            foreach (var (top, h, frags) in rows)
            {
                var left = x;
                for (var j = 0; j < n; j++)
                {
                    frags[j]?.Paint(c, left, y + top, widths[j], h);
                    left += widths[j];
                }
            }
        }, rest);
    }

    private static (float H, Frag?[] F)? LayoutRow(List<Box> cells, int start, float[] widths, float height, bool fresh)
    {
        var frags = new Frag?[widths.Length];
        var rowHeight = 0f;
        for (var j = 0; j < widths.Length && start + j < cells.Count; j++)
        {
            var f = cells[start + j].Layout(widths[j], height, fresh);
            if (f is null && !fresh) return null;
            frags[j] = f;
            rowHeight = Math.Max(rowHeight, f?.Height ?? 0);
        }

        return (rowHeight, frags);
    }

    private TableEl Remaining(int from, Frag?[]? splitRow)
    {
        var table = new TableEl();
        table.Columns.AddRange(Columns);
        table.Header.AddRange(Header);
        if (splitRow is not null) table.Cells.AddRange(splitRow.Select(f => new Box { Child = f?.Rest }));
        table.Cells.AddRange(Cells.Skip(from));
        return table;
    }
}

internal sealed class LineEl(float thickness) : Element
{
    internal string Color = "#000000";

    internal override Frag? Layout(float width, float height, bool fresh) =>
        thickness > height + 0.01f && !fresh ? null
        : new Frag(thickness, (c, x, y, w, _) => c.Line(x, y + thickness / 2, x + w, y + thickness / 2, thickness, Color), null);
}

/// <summary>An SVG scaled to the available width with its viewBox aspect kept.</summary>
internal sealed class SvgEl(string svg) : Element
{
    private SvgImage? _image;

    internal override Frag? Layout(float width, float height, bool fresh)
    {
        var image = _image ??= SvgImage.Load(svg);
        if (image.Picture is null || image.Bounds.Width <= 0 || image.Bounds.Height <= 0) return Frag.Empty;
        var ratio = image.Bounds.Height / image.Bounds.Width;
        float w = width, h = width * ratio;
        if (h > height + 0.01f)
        {
            if (!fresh) return null;
            h = Math.Max(height, 1);
            w = h / ratio;
        }

        return new Frag(h, (c, x, y, boxWidth, _) => c.Picture(image, x + (boxWidth - w) / 2, y, w, h), null);
    }
}
