// Stand-in for QuestPDF (not served): the fluent document API (document, page, containers, column, row, table, text)
// that the GSP self-inspection report calls; it builds the elements in Layout.cs.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> pages = new();

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    internal void Add(PageDescriptor page) => pages.Add(page);

    /// <summary>Lays the content out page by page (header and footer on each), then draws every page and writes the PDF.</summary>
    public void GeneratePdf(Stream stream)
    {
        SystemFonts.Install();
        var c = new Canvas();
        var plan = new List<(PageDescriptor Page, Element Body)>();
        foreach (var page in pages)
        {
            var style = page.Style(TextStyle.Default);
            var width = page.PageSize.Width - 2 * page.MarginSize;
            var space = page.PageSize.Height - 2 * page.MarginSize - page.HeaderSlot.Height(c, style, width) - page.FooterSlot.Height(c, style, width);
            Element? rest = page.ContentSlot;
            while (rest != null)
            {
                var (head, tail) = rest.Split(c, style, width, space);
                // When not even a part fits, the head is null, so the whole remainder goes on one
                // page and paging stops. That content then runs past the bottom margin, whereas
                // QuestPDF throws a layout exception for content that cannot fit.
                plan.Add((page, head ?? rest));
                rest = head == null ? null : tail;
            }
        }
        c.Pages = plan.Count;
        using var pdf = new PdfDocument();
        foreach (var (page, body) in plan)
        {
            c.Page++;
            var pdfPage = pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
            pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
            using var g = XGraphics.FromPdfPage(pdfPage);
            c.G = g;
            g.DrawRectangle(new XSolidBrush(Canvas.Color(page.Color)), 0, 0, page.PageSize.Width, page.PageSize.Height);
            var style = page.Style(TextStyle.Default);
            float m = page.MarginSize, width = page.PageSize.Width - 2 * m;
            var header = page.HeaderSlot.Height(c, style, width);
            var footer = page.FooterSlot.Height(c, style, width);
            page.HeaderSlot.Draw(c, style, new XRect(m, m, width, header));
            body.Draw(c, style, new XRect(m, m + header, width, body.Height(c, style, width)));
            page.FooterSlot.Draw(c, style, new XRect(m, page.PageSize.Height - m - footer, width, footer));
        }
        pdf.Save(stream, false);
    }
}

public static class PageExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)document).Add(page);
    }
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal float MarginSize;
    internal string Color = Colors.White;
    internal Func<TextStyle, TextStyle> Style = s => s;
    internal readonly Container HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

    public void Size(PageSize size) => PageSize = size;
    public void Margin(float value) => MarginSize = value;
    public void PageColor(string color) => Color = color;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style;
    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
}

public static class ElementExtensions
{
    private static IContainer Next(IContainer container, Action<Container> set) => ((Container)container).Link(set);

    public static IContainer Padding(this IContainer c, float value) => Next(c, x => x.PadL = x.PadT = x.PadR = x.PadB = value);
    public static IContainer PaddingTop(this IContainer c, float value) => Next(c, x => x.PadT = value);
    public static IContainer PaddingBottom(this IContainer c, float value) => Next(c, x => x.PadB = value);
    public static IContainer Border(this IContainer c, float value) => Next(c, x => x.BorderL = x.BorderT = x.BorderR = x.BorderB = value);
    public static IContainer BorderTop(this IContainer c, float value) => Next(c, x => x.BorderT = value);
    public static IContainer BorderBottom(this IContainer c, float value) => Next(c, x => x.BorderB = value);
    public static IContainer Background(this IContainer c, string color) => Next(c, x => x.Background = color);
    /// <summary>
    /// In this stub, content taller than this height is drawn past it without clipping and is never
    /// split across pages. QuestPDF treats the value as both minimum and maximum height and fails
    /// layout when the content exceeds it.
    /// </summary>
    public static IContainer Height(this IContainer c, float value) => Next(c, x => x.FixedHeight = value);
    /// <summary>
    /// In this stub, only the text lines beneath are pushed right, and the container keeps its full
    /// width, so backgrounds and borders below still span it. QuestPDF instead shrinks the child to
    /// its content width and places it at the right edge.
    /// </summary>
    public static IContainer AlignRight(this IContainer c) => Next(c, x => x.AlignRight = true);
    public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> style) => Next(c, x => x.Style = style);

    /// <summary>Colour of the border set by the call just before.</summary>
    public static IContainer BorderColor(this IContainer c, string color)
    {
        ((Container)c).BorderColor = color;
        return c;
    }

    public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);
    public static IContainer Element(this IContainer c, Func<IContainer, IContainer> handler) => handler(c);

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        ((Container)c).Child = column.Column;
    }

    public static void Row(this IContainer c, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        ((Container)c).Child = row.Row;
    }

    public static void Table(this IContainer c, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        ((Container)c).Child = table.Table;
    }

    public static TextSpanDescriptor Text(this IContainer c, string text)
    {
        var descriptor = new TextDescriptor();
        ((Container)c).Child = descriptor.Text;
        return descriptor.Span(text);
    }

    public static void Text(this IContainer c, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        ((Container)c).Child = descriptor.Text;
    }
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Column = new();

    public void Spacing(float value) => Column.Spacing = value;

    public IContainer Item()
    {
        var item = new Container();
        Column.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    internal readonly RowElement Row = new();

    public void Spacing(float value) => Row.Spacing = value;
    public IContainer RelativeItem(float size = 1) => Add(null, size);
    public IContainer ConstantItem(float size) => Add(size, 0);

    private Container Add(float? constant, float relative)
    {
        var item = new Container();
        Row.Parts.Add((constant, relative));
        Row.Items.Add(item);
        return item;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.Header));
    public IContainer Cell() => new TableCellDescriptor(Table.Cells).Cell();
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement table;
    internal TableColumnsDefinitionDescriptor(TableElement table) => this.table = table;

    public void ConstantColumn(float width) => table.Columns.Add((width, 0));
    public void RelativeColumn(float size = 1) => table.Columns.Add((null, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<Container> cells;
    internal TableCellDescriptor(List<Container> cells) => this.cells = cells;

    public IContainer Cell()
    {
        var cell = new Container();
        cells.Add(cell);
        return cell;
    }
}

public sealed class TextDescriptor
{
    internal readonly TextElement Text = new();

    public TextSpanDescriptor Span(string? text) => Add(new TextSpanDescriptor { Value = text ?? "" });
    public TextPageNumberDescriptor CurrentPageNumber() => Add(new TextPageNumberDescriptor { Number = c => c.Page });
    public TextPageNumberDescriptor TotalPages() => Add(new TextPageNumberDescriptor { Number = c => c.Pages });

    private T Add<T>(T span) where T : TextSpanDescriptor
    {
        Text.Spans.Add(span);
        return span;
    }
}

public class TextSpanDescriptor
{
    internal string? Value;
    internal Func<Canvas, int>? Number;
    internal readonly TextStyle Style = new();
}

public class TextPageNumberDescriptor : TextSpanDescriptor { }

public static class TextSpanDescriptorExtensions
{
    public static T FontSize<T>(this T span, float size) where T : TextSpanDescriptor { span.Style.Size = size; return span; }
    public static T FontColor<T>(this T span, string color) where T : TextSpanDescriptor { span.Style.Color = color; return span; }
    public static T SemiBold<T>(this T span) where T : TextSpanDescriptor { span.Style.SemiBold = true; return span; }
}

public static class TextStyleExtensions
{
    public static TextStyle FontFamily(this TextStyle style, string family) => style.With(s => s.Family = family);
    public static TextStyle FontSize(this TextStyle style, float size) => style.With(s => s.Size = size);
    public static TextStyle FontColor(this TextStyle style, string color) => style.With(s => s.Color = color);
    public static TextStyle SemiBold(this TextStyle style) => style.With(s => s.SemiBold = true);
}
