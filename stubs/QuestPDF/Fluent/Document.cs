// Stand-in for QuestPDF: a document of page sets, laid out first (so the page count is known) and
// then drawn page by page with PdfSharpCore.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document
{
    private readonly DocumentDescriptor _descriptor = new();

    private Document() { }

    public static Document Create(Action<DocumentDescriptor> content)
    {
        var document = new Document();
        content(document._descriptor);
        return document;
    }

    public void GeneratePdf(string path)
    {
        if (Settings.License == null) throw new InvalidOperationException("Set QuestPDF.Settings.License before generating a document.");
        SystemFontResolver.Install();
        var c = new Context();
        var plans = _descriptor.Pages.Select(p => (Page: p, Slices: p.Plan(c))).ToList();
        c.TotalPages = plans.Sum(p => p.Slices.Count);
        using var pdf = new PdfDocument();
        foreach (var (page, slices) in plans)
            foreach (var slice in slices)
            {
                c.PageNumber++;
                page.Draw(c, pdf, slice);
            }
        pdf.Save(path);
    }
}

public sealed class DocumentDescriptor
{
    internal readonly List<PageDescriptor> Pages = [];

    public void Page(Action<PageDescriptor> content)
    {
        var page = new PageDescriptor();
        content(page);
        Pages.Add(page);
    }
}

/// <summary>One page layout; its content runs onto as many pages as it needs, each with the header
/// at the top and the footer at the bottom.</summary>
public sealed class PageDescriptor
{
    private PageSize _size = PageSizes.A4;
    private double _margin;
    private TextStyle _style = new();
    private readonly Container _header = new(), _content = new(), _footer = new();

    public void Size(PageSize size) => _size = size;
    public void Margin(float value) => _margin = value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => _style = style(new TextStyle());
    public IContainer Header() => _header;
    public IContainer Content() => _content;
    public IContainer Footer() => _footer;

    /// <summary>One page's part of the content: from Start (drawn Lead below the content's top) to End.</summary>
    internal readonly record struct Slice(double Start, double Lead, double End);

    private double Width => _size.Width - 2 * _margin;

    private (double Header, double Footer, double Content) Heights(Context c)
    {
        var header = _header.Measure(c, Width).H;
        var footer = _footer.Measure(c, Width).H;
        return (header, footer, Math.Max(1, _size.Height - 2 * _margin - header - footer));
    }

    private void Use(Context c) { c.DefaultStyle = _style; c.Version++; }

    /// <summary>Cuts the content into pages, each ending at the lowest break that still fits; with no
    /// such break the page is cut at its bottom.</summary>
    internal List<Slice> Plan(Context c)
    {
        Use(c);
        var room = Heights(c).Content;
        var total = _content.Measure(c, Width).H;
        var breaks = new List<Break>();
        _content.Breaks(c, 0, Width, breaks);
        var slices = new List<Slice>();
        double start = 0, lead = 0;
        while (lead + total - start > room + 0.01)
        {
            Break? fit = null;
            foreach (var b in breaks)
                if (b.Start > start + 0.01 && lead + b.End + b.Tail - start <= room + 0.01 && (fit == null || b.Start > fit.Value.Start)) fit = b;
            var cut = start + Math.Max(room - lead, 1);
            var next = fit ?? new Break(cut, cut);
            slices.Add(new(start, lead, next.End));
            (start, lead) = (next.Start, next.Lead);
        }
        slices.Add(new(start, lead, total));
        return slices;
    }

    internal void Draw(Context c, PdfDocument pdf, Slice slice)
    {
        Use(c);
        var page = pdf.AddPage();
        page.Width = XUnit.FromPoint(_size.Width);
        page.Height = XUnit.FromPoint(_size.Height);
        using var gfx = XGraphics.FromPdfPage(page);
        (c.Gfx, c.Page, c.VisTop, c.VisBottom) = (gfx, page, 0, double.MaxValue);
        var (header, footer, room) = Heights(c);
        _header.Draw(c, _margin, _margin, Width, header);
        _footer.Draw(c, _margin, _size.Height - _margin - footer, Width, footer);

        var top = _margin + header;
        var offset = top + slice.Lead - slice.Start;
        (c.VisTop, c.VisBottom) = (slice.Start + offset, slice.End + offset);
        var state = gfx.Save();
        gfx.IntersectClip(new XRect(0, top, _size.Width, room));
        _content.Draw(c, _margin, offset, Width, _content.Measure(c, Width).H);
        gfx.Restore(state);
        (c.Gfx, c.Page) = (c.Measurer, null);
    }
}
