// Stand-in for QuestPDF (not served): the elements the fluent calls build, measured, split into pages and drawn
// with PdfSharpCore (which writes the PDF and embeds the fonts).
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>What layout and drawing share: a measuring surface, the fonts in use and the page numbers.</summary>
internal sealed class Canvas
{
    internal readonly XGraphics Measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
    internal XGraphics G = null!;
    internal int Page, Pages;
    private readonly Dictionary<(string, float, bool), XFont> fonts = new();

    internal XFont Font(TextStyle s)
    {
        var key = (s.Family ?? "", s.Size ?? 12, s.SemiBold == true);
        if (!fonts.TryGetValue(key, out var font))
        {
            SystemFonts.Require(key.Item1);
            // SemiBold becomes PdfSharpCore's Bold here, because the key holds only an on/off
            // flag. QuestPDF draws semi-bold text with weight 600.
            fonts[key] = font = new XFont(key.Item1, key.Item2, key.Item3 ? XFontStyle.Bold : XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }
        return font;
    }

    internal static XColor Color(string hex)
    {
        // Only the low 24 bits are read, so an eight-digit "#AARRGGBB" colour loses its alpha byte
        // and is drawn opaque. QuestPDF honours that alpha.
        var v = Convert.ToInt32(hex.TrimStart('#'), 16);
        return XColor.FromArgb(v >> 16 & 255, v >> 8 & 255, v & 255);
    }

    /// <summary>Widths of constant and relative parts (rows, table columns) sharing <paramref name="width"/>.</summary>
    internal static float[] Widths(IReadOnlyList<(float? Constant, float Relative)> parts, float width, float spacing)
    {
        var free = width - spacing * Math.Max(0, parts.Count - 1) - parts.Sum(p => p.Constant ?? 0);
        var relative = parts.Sum(p => p.Constant == null ? p.Relative : 0);
        return parts.Select(p => p.Constant ?? (relative > 0 ? Math.Max(0, free) * p.Relative / relative : 0)).ToArray();
    }
}

internal abstract class Element
{
    internal abstract float Height(Canvas c, TextStyle s, float width);
    internal abstract void Draw(Canvas c, TextStyle s, XRect r);

    /// <summary>The part that fits in <paramref name="space"/> and the rest for the next page; an element that cannot break moves whole.</summary>
    internal virtual (Element? Head, Element? Tail) Split(Canvas c, TextStyle s, float width, float space) =>
        Height(c, s, width) <= space ? (this, null) : (null, this);
}

/// <summary>One link of a fluent chain (padding, border, background, fixed height, alignment or text style) and what follows it.</summary>
internal sealed class Container : Element, IContainer
{
    internal float PadL, PadT, PadR, PadB, BorderL, BorderT, BorderR, BorderB;
    internal string BorderColor = "#000000";
    internal string? Background;
    internal float? FixedHeight;
    internal bool AlignRight;
    internal Func<TextStyle, TextStyle>? Style;
    internal Element? Child;

    internal Container Link(Action<Container> set)
    {
        var next = new Container();
        set(next);
        Child = next;
        return next;
    }

    private TextStyle Inner(TextStyle s)
    {
        s = Style?.Invoke(s) ?? s;
        return AlignRight ? s.With(x => x.AlignRight = true) : s;
    }

    internal override float Height(Canvas c, TextStyle s, float width) =>
        FixedHeight ?? PadT + PadB + (Child?.Height(c, Inner(s), width - PadL - PadR) ?? 0);

    internal override void Draw(Canvas c, TextStyle s, XRect r)
    {
        if (Background != null) c.G.DrawRectangle(new XSolidBrush(Canvas.Color(Background)), r);
        XPen Pen(float w) => new(Canvas.Color(BorderColor), w);
        if (BorderT > 0) c.G.DrawLine(Pen(BorderT), r.Left, r.Top, r.Right, r.Top);
        if (BorderB > 0) c.G.DrawLine(Pen(BorderB), r.Left, r.Bottom, r.Right, r.Bottom);
        if (BorderL > 0) c.G.DrawLine(Pen(BorderL), r.Left, r.Top, r.Left, r.Bottom);
        if (BorderR > 0) c.G.DrawLine(Pen(BorderR), r.Right, r.Top, r.Right, r.Bottom);
        Child?.Draw(c, Inner(s), new XRect(r.X + PadL, r.Y + PadT, Math.Max(0, r.Width - PadL - PadR), Math.Max(0, r.Height - PadT - PadB)));
    }

    internal override (Element?, Element?) Split(Canvas c, TextStyle s, float width, float space)
    {
        if (FixedHeight != null || Child == null) return base.Split(c, s, width, space);
        var (head, tail) = Child.Split(c, Inner(s), width - PadL - PadR, space - PadT - PadB);
        if (head == null || tail == null) return head == null ? (null, this) : (this, null);
        var h = (Container)MemberwiseClone();
        var t = (Container)MemberwiseClone();
        h.Child = head;
        t.Child = tail;
        return (h, t);
    }
}

internal sealed class ColumnElement : Element
{
    internal float Spacing;
    internal List<Element> Items = new();

    internal override float Height(Canvas c, TextStyle s, float width) =>
        Items.Sum(i => i.Height(c, s, width)) + Spacing * Math.Max(0, Items.Count - 1);

    internal override void Draw(Canvas c, TextStyle s, XRect r)
    {
        var y = r.Y;
        foreach (var item in Items)
        {
            var h = item.Height(c, s, (float)r.Width);
            item.Draw(c, s, new XRect(r.X, y, r.Width, h));
            y += h + Spacing;
        }
    }

    internal override (Element?, Element?) Split(Canvas c, TextStyle s, float width, float space)
    {
        var head = new ColumnElement { Spacing = Spacing };
        float used = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var gap = head.Items.Count > 0 ? Spacing : 0;
            var h = Items[i].Height(c, s, width);
            if (used + gap + h <= space)
            {
                head.Items.Add(Items[i]);
                used += gap + h;
                continue;
            }
            var (part, rest) = Items[i].Split(c, s, width, space - used - gap);
            if (part != null) head.Items.Add(part);
            if (head.Items.Count == 0) return (null, this);
            var tail = new ColumnElement { Spacing = Spacing, Items = Items.Skip(i + 1).ToList() };
            if (rest != null) tail.Items.Insert(0, rest);
            return (head, tail.Items.Count > 0 ? tail : null);
        }
        return (this, null);
    }
}

internal sealed class RowElement : Element
{
    internal float Spacing;
    internal readonly List<(float? Constant, float Relative)> Parts = new();
    internal readonly List<Container> Items = new();

    internal override float Height(Canvas c, TextStyle s, float width)
    {
        var widths = Canvas.Widths(Parts, width, Spacing);
        return Items.Select((item, i) => item.Height(c, s, widths[i])).DefaultIfEmpty(0).Max();
    }

    internal override void Draw(Canvas c, TextStyle s, XRect r)
    {
        var widths = Canvas.Widths(Parts, (float)r.Width, Spacing);
        var x = r.X;
        for (var i = 0; i < Items.Count; i++)
        {
            Items[i].Draw(c, s, new XRect(x, r.Y, widths[i], r.Height));
            x += widths[i] + Spacing;
        }
    }
}

/// <summary>Cells fill the columns row by row; the header rows are repeated on every page the table runs onto.</summary>
internal sealed class TableElement : Element
{
    internal List<(float? Constant, float Relative)> Columns = new();
    internal List<Container> Header = new();
    internal List<Container> Cells = new();

    private IEnumerable<Container[]> Rows(List<Container> cells) => cells.Chunk(Math.Max(1, Columns.Count));

    private float RowHeight(Canvas c, TextStyle s, float[] widths, Container[] row) =>
        row.Select((cell, i) => cell.Height(c, s, widths[i])).DefaultIfEmpty(0).Max();

    internal override float Height(Canvas c, TextStyle s, float width)
    {
        var widths = Canvas.Widths(Columns, width, 0);
        return Rows(Header).Concat(Rows(Cells)).Sum(row => RowHeight(c, s, widths, row));
    }

    internal override void Draw(Canvas c, TextStyle s, XRect r)
    {
        var widths = Canvas.Widths(Columns, (float)r.Width, 0);
        var y = r.Y;
        foreach (var row in Rows(Header).Concat(Rows(Cells)))
        {
            var h = RowHeight(c, s, widths, row);
            var x = r.X;
            for (var i = 0; i < row.Length; i++)
            {
                row[i].Draw(c, s, new XRect(x, y, widths[i], h));
                x += widths[i];
            }
            y += h;
        }
    }

    internal override (Element?, Element?) Split(Canvas c, TextStyle s, float width, float space)
    {
        var widths = Canvas.Widths(Columns, width, 0);
        var used = Rows(Header).Sum(row => RowHeight(c, s, widths, row));
        var fit = 0;
        foreach (var row in Rows(Cells))
        {
            used += RowHeight(c, s, widths, row);
            if (used > space) break;
            fit += row.Length;
        }
        if (fit == Cells.Count) return (this, null);
        if (fit == 0) return (null, this);
        return (new TableElement { Columns = Columns, Header = Header, Cells = Cells.Take(fit).ToList() },
                new TableElement { Columns = Columns, Header = Header, Cells = Cells.Skip(fit).ToList() });
    }
}

/// <summary>Spans laid out in lines: Chinese text breaks between any two characters, other text between words.</summary>
internal sealed class TextElement : Element
{
    internal readonly List<Fluent.TextSpanDescriptor> Spans = new();
    private static readonly Regex Tokens = new(@"\n|[ \t\r]+|[\u2E80-\u9FFF\uF900-\uFAFF\uFF00-\uFFEF]|[^\s\u2E80-\u9FFF\uF900-\uFAFF\uFF00-\uFFEF]+");

    private sealed class Line
    {
        internal readonly List<(string Text, XFont Font, string Color, double X)> Pieces = new();
        internal double Width, Ascent, Height;
    }

    private List<Line> Lines(Canvas c, TextStyle s, double width)
    {
        var lines = new List<Line> { new() };
        foreach (var span in Spans)
        {
            var style = span.Style.Over(s);
            var font = c.Font(style);
            var text = span.Value ?? span.Number!(c).ToString();
            foreach (Match m in Tokens.Matches(text))
            {
                var token = m.Value;
                var line = lines[^1];
                if (token == "\n")
                {
                    Fit(line, font);
                    lines.Add(new Line());
                    continue;
                }
                var w = c.Measure.MeasureString(token, font).Width;
                if (line.Width + w > width && line.Pieces.Count > 0)
                {
                    if (char.IsWhiteSpace(token[0])) continue;
                    lines.Add(line = new Line());
                }
                line.Pieces.Add((token, font, style.Color ?? "#000000", line.Width));
                line.Width += w;
                Fit(line, font);
            }
        }
        if (lines[^1].Height == 0) Fit(lines[^1], c.Font(s));
        return lines;
    }

    private static void Fit(Line line, XFont font)
    {
        line.Ascent = Math.Max(line.Ascent, font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm);
        line.Height = Math.Max(line.Height, font.GetHeight());
    }

    /// <summary>
    /// Text does not override Split, so a block taller than the space left on a page moves to the
    /// next page whole, and a block taller than a full page overflows it. QuestPDF instead breaks
    /// text between lines across pages.
    /// </summary>
    internal override float Height(Canvas c, TextStyle s, float width) => (float)Lines(c, s, width).Sum(l => l.Height);

    internal override void Draw(Canvas c, TextStyle s, XRect r)
    {
        var y = r.Y;
        foreach (var line in Lines(c, s, r.Width))
        {
            var x = r.X + (s.AlignRight ? r.Width - line.Width : 0);
            foreach (var p in line.Pieces)
                c.G.DrawString(p.Text, p.Font, new XSolidBrush(Canvas.Color(p.Color)), x + p.X, y + line.Ascent, XStringFormats.BaseLineLeft);
            y += line.Height;
        }
    }
}
