// Stand-in for QuestPDF: what layout and drawing share while one document is made.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class Context
{
    private static readonly XPdfFontOptions Unicode = new(PdfFontEncoding.Unicode);
    private readonly Dictionary<(double, bool), XFont> _fonts = [];

    /// <summary>Measures before any page exists; the page's own graphics while it is drawn.</summary>
    public readonly XGraphics Measurer = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
    public XGraphics Gfx;
    public Context() => Gfx = Measurer;
    public PdfPage? Page;
    public TextStyle DefaultStyle = new();
    public int PageNumber, TotalPages;
    /// <summary>Changes whenever text may lay out differently (page number, default style), so
    /// cached sizes are measured again.</summary>
    public int Version;
    /// <summary>The band of the page where content is drawn; items wholly outside it are skipped.</summary>
    public double VisTop, VisBottom = double.MaxValue;

    public bool Visible(double y, double h) => y < VisBottom - 0.01 && y + h > VisTop + 0.01;

    public XFont Font(TextStyle s)
    {
        var key = (s.Size!.Value, s.IsBold!.Value);
        if (!_fonts.TryGetValue(key, out var font))
            _fonts[key] = font = new XFont(SystemFontResolver.Family, key.Item1, key.Item2 ? XFontStyle.Bold : XFontStyle.Regular, Unicode);
        return font;
    }

    public static XColor ToColor(string hex)
    {
        var v = Convert.ToInt32(hex.TrimStart('#'), 16);
        return XColor.FromArgb((v >> 16) & 255, (v >> 8) & 255, v & 255);
    }

    /// <summary>A link annotation over a box given in page points from the top left.</summary>
    public void Link(string url, double x, double y, double w, double h)
    {
        if (Page == null) return;
        var ph = Page.Height.Point;
        Page.AddWebLink(new PdfRectangle(new XPoint(x, ph - y - h), new XPoint(x + w, ph - y)), url);
    }
}
