// Stand-in for QuestPDF: a paragraph of styled spans, wrapped at spaces inside its width.
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class TextElement : Element
{
    private static readonly Regex Token = new(@"\n| +|[^ \n]+", RegexOptions.Compiled);

    private sealed record Span(Func<Context, string> Text, TextStyle Style, string? Url);
    private sealed record Piece(string Text, XFont Font, string Color, string? Url, double W, bool Space);

    private sealed class Line(XFont font)
    {
        public readonly List<Piece> Pieces = [];
        private IEnumerable<XFont> Fonts => Pieces.Select(p => p.Font).Append(font);
        public double W => Pieces.Sum(p => p.W);
        public double H => Fonts.Max(f => f.GetHeight());
        public double Ascent => Fonts.Max(f => f.GetHeight() * f.CellAscent / f.CellSpace);
    }

    private readonly List<Span> _spans = [];
    private (double W, int Version, List<Line> Lines) _layout = (-1, -1, []);

    /// <summary>Adds a span whose text is read at layout time (page numbers change per page).</summary>
    public TextStyle Add(Func<Context, string> text, string? url = null)
    {
        var style = new TextStyle();
        _spans.Add(new(text, style, url));
        return style;
    }

    private List<Line> Layout(Context c, double maxW)
    {
        if (_layout.W == maxW && _layout.Version == c.Version) return _layout.Lines;
        var lines = new List<Line>();
        foreach (var span in _spans)
        {
            var style = span.Style.Over(c.DefaultStyle);
            var font = c.Font(style);
            Piece Make(string s) => new(s, font, style.Color!, span.Url, c.Gfx.MeasureString(s, font).Width, s[0] == ' ');
            foreach (Match m in Token.Matches(span.Text(c)))
            {
                if (lines.Count == 0 || m.Value == "\n") lines.Add(new Line(font));
                if (m.Value == "\n") continue;
                var line = lines[^1];
                var piece = Make(m.Value);
                if (piece.Space) { if (line.Pieces.Count > 0) line.Pieces.Add(piece); continue; }
                if (line.W + piece.W > maxW + Eps && line.Pieces.FindLastIndex(p => p.Space) is var sp and >= 0)
                {
                    // The words since the last space go on with this one on a new line.
                    lines.Add(line = new Line(font));
                    line.Pieces.AddRange(lines[^2].Pieces.Skip(sp + 1));
                    lines[^2].Pieces.RemoveRange(sp, lines[^2].Pieces.Count - sp);
                }
                // A word wider than the whole width is cut where it stops fitting.
                while (line.Pieces.Count == 0 && piece.W > maxW + Eps && piece.Text.Length > 1)
                {
                    var n = piece.Text.Length - 1;
                    while (n > 1 && Make(piece.Text[..n]).W > maxW) n--;
                    line.Pieces.Add(Make(piece.Text[..n]));
                    lines.Add(line = new Line(font));
                    piece = Make(piece.Text[n..]);
                }
                line.Pieces.Add(piece);
            }
        }
        foreach (var line in lines)
            while (line.Pieces.Count > 0 && line.Pieces[^1].Space) line.Pieces.RemoveAt(line.Pieces.Count - 1);
        _layout = (maxW, c.Version, lines);
        return lines;
    }

    protected override Size OnMeasure(Context c, double w)
    {
        var lines = Layout(c, w);
        return new(lines.Select(l => l.W).DefaultIfEmpty(0).Max(), lines.Sum(l => l.H));
    }

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        foreach (var line in Layout(c, w))
        {
            if (!c.Visible(y, line.H)) { y += line.H; continue; }
            var (bx, baseline) = (x, y + line.Ascent);
            string? url = null;
            var from = x;
            foreach (var p in line.Pieces)
            {
                if (p.Url != url)
                {
                    if (url != null) c.Link(url, from, y, bx - from, line.H);
                    (url, from) = (p.Url, bx);
                }
                if (!p.Space) c.Gfx.DrawString(p.Text, p.Font, new XSolidBrush(Context.ToColor(p.Color)), bx, baseline);
                bx += p.W;
            }
            if (url != null) c.Link(url, from, y, bx - from, line.H);
            y += line.H;
        }
    }

    /// <summary>A paragraph taller than what is left of a page goes on at a line's edge.</summary>
    public override void Breaks(Context c, double y, double w, List<Break> at)
    {
        foreach (var line in Layout(c, w).SkipLast(1)) at.Add(new(y += line.H, y));
    }
}
