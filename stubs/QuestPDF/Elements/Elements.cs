// Stand-in for QuestPDF: the layout elements behind the fluent calls. Each one measures its size for
// a given width, draws itself in a box, and names the heights where its content may go on at the
// next page (only columns and tables, at the edge of an item or row, through paddings).
using PdfSharpCore.Drawing;

namespace QuestPDF.Elements;

internal readonly record struct Size(double W, double H);

/// <summary>A place to go on at the next page: the last page ends at End (plus Tail of padding),
/// the next starts at Start (after Lead of padding).</summary>
internal record struct Break(double End, double Start, double Tail = 0, double Lead = 0);

internal abstract class Element
{
    protected const double Eps = 0.01;
    private double _w = -1;
    private int _version = -1;
    private Size _size;

    public Size Measure(Context c, double w)
    {
        if (w != _w || c.Version != _version) (_size, _w, _version) = (OnMeasure(c, w), w, c.Version);
        return _size;
    }

    protected abstract Size OnMeasure(Context c, double w);
    public abstract void Draw(Context c, double x, double y, double w, double h);
    public virtual void Breaks(Context c, double y, double w, List<Break> at) { }
}

/// <summary>A slot holding at most one child; empty, it takes no room.</summary>
internal class Container : Element, Infrastructure.IContainer
{
    public Element? Child;

    protected override Size OnMeasure(Context c, double w) => Child?.Measure(c, w) ?? default;
    public override void Draw(Context c, double x, double y, double w, double h) => Child?.Draw(c, x, y, w, h);
    public override void Breaks(Context c, double y, double w, List<Break> at) => Child?.Breaks(c, y, w, at);
}

internal sealed class PaddingElement : Container
{
    public double L, T, R, B;

    protected override Size OnMeasure(Context c, double w)
    {
        var s = base.OnMeasure(c, Math.Max(0, w - L - R));
        return new(s.W + L + R, s.H + T + B);
    }

    public override void Draw(Context c, double x, double y, double w, double h) =>
        base.Draw(c, x + L, y + T, Math.Max(0, w - L - R), Math.Max(0, h - T - B));

    public override void Breaks(Context c, double y, double w, List<Break> at)
    {
        var first = at.Count;
        base.Breaks(c, y + T, Math.Max(0, w - L - R), at);
        for (var i = first; i < at.Count; i++) at[i] = at[i] with { Tail = at[i].Tail + B, Lead = at[i].Lead + T };
    }
}

/// <summary>Places its child at its own size inside the box: H and V are 0 (left/top) to 1
/// (right/bottom); NaN leaves that direction to fill the box.</summary>
internal sealed class AlignElement : Container
{
    public double H = double.NaN, V = double.NaN;

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        if (Child == null) return;
        var s = Child.Measure(c, w);
        var cw = double.IsNaN(H) ? w : Math.Min(s.W, w);
        var ch = double.IsNaN(V) ? h : Math.Min(s.H, h);
        Child.Draw(c, x + (double.IsNaN(H) ? 0 : (w - cw) * H), y + (double.IsNaN(V) ? 0 : (h - ch) * V), cw, ch);
    }

    public override void Breaks(Context c, double y, double w, List<Break> at) { }
}

internal sealed class BackgroundElement : Container
{
    public string Color = "#ffffff";

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        c.Gfx.DrawRectangle(new XSolidBrush(Context.ToColor(Color)), x, y, w, h);
        base.Draw(c, x, y, w, h);
    }

    public override void Breaks(Context c, double y, double w, List<Break> at) { }
}

internal sealed class BorderElement : Container
{
    public double Width = 1;
    public string Color = "#000000";

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        base.Draw(c, x, y, w, h);
        if (Width > 0) c.Gfx.DrawRectangle(new XPen(Context.ToColor(Color), Width), x, y, w, h);
    }

    public override void Breaks(Context c, double y, double w, List<Break> at) { }
}

/// <summary>A horizontal line across the width it is given.</summary>
internal sealed class LineElement : Element
{
    public double Thickness;
    public string Color = "#000000";

    protected override Size OnMeasure(Context c, double w) => new(0, Thickness);

    public override void Draw(Context c, double x, double y, double w, double h) =>
        c.Gfx.DrawLine(new XPen(Context.ToColor(Color), Thickness), x, y + Thickness / 2, x + w, y + Thickness / 2);
}

/// <summary>Items stacked top to bottom, Spacing apart; only the items inside the page's visible
/// band are drawn.</summary>
internal sealed class ColumnElement : Element
{
    public readonly List<Container> Items = [];
    public double Spacing;

    public Container Add(Container item) { Items.Add(item); return item; }

    protected override Size OnMeasure(Context c, double w)
    {
        double mw = 0, h = 0;
        foreach (var s in Items.Select(i => i.Measure(c, w))) { mw = Math.Max(mw, s.W); h += s.H; }
        return new(Math.Min(mw, w), h + Spacing * Math.Max(0, Items.Count - 1));
    }

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        foreach (var item in Items)
        {
            var ih = item.Measure(c, w).H;
            if (c.Visible(y, ih)) item.Draw(c, x, y, w, ih);
            y += ih + Spacing;
        }
    }

    public override void Breaks(Context c, double y, double w, List<Break> at)
    {
        for (var i = 0; i < Items.Count; i++)
        {
            var ih = Items[i].Measure(c, w).H;
            if (i > 0) at.Add(new(y - Spacing, y));
            Items[i].Breaks(c, y, w, at);
            y += ih + Spacing;
        }
    }
}

/// <summary>Items side by side: a constant item takes its width, an auto item its content's width,
/// and relative items share the rest by weight.</summary>
internal sealed class RowElement : Element
{
    public const int Constant = 0, Auto = 1, Relative = 2;
    private readonly List<(int Kind, double Value, Container Slot)> _items = [];

    public Container Add(int kind, double value)
    {
        var slot = new Container();
        _items.Add((kind, value, slot));
        return slot;
    }

    private double[] Widths(Context c, double w)
    {
        var ws = new double[_items.Count];
        var used = _items.Where(i => i.Kind == Constant).Sum(i => i.Value);
        for (var i = 0; i < ws.Length; i++)
        {
            var (kind, value, slot) = _items[i];
            if (kind == Constant) ws[i] = value;
            else if (kind == Auto) used += ws[i] = slot.Measure(c, Math.Max(0, w - used)).W;
        }
        var weights = _items.Where(i => i.Kind == Relative).Sum(i => i.Value);
        for (var i = 0; i < ws.Length; i++)
            if (_items[i].Kind == Relative) ws[i] = Math.Max(0, w - used) * _items[i].Value / weights;
        return ws;
    }

    protected override Size OnMeasure(Context c, double w)
    {
        var ws = Widths(c, w);
        var h = _items.Select((i, n) => i.Slot.Measure(c, ws[n]).H).DefaultIfEmpty(0).Max();
        return new(_items.Any(i => i.Kind == Relative) ? w : ws.Sum(), h);
    }

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        var ws = Widths(c, w);
        for (var i = 0; i < ws.Length; i++) { _items[i].Slot.Draw(c, x, y, ws[i], h); x += ws[i]; }
    }
}

/// <summary>Cells fill the rows left to right; columns share the width by their relative sizes, and
/// a row is as tall as its tallest cell.</summary>
internal sealed class TableElement : Element
{
    public readonly List<double> Columns = [];
    private readonly List<Container> _cells = [];

    public Container Add(Container cell) { _cells.Add(cell); return cell; }

    private (double[] Widths, List<double> Heights) Grid(Context c, double w)
    {
        var ws = Columns.Select(v => w * v / Columns.Sum()).ToArray();
        var hs = new List<double>();
        for (var i = 0; i < _cells.Count; i++)
        {
            var h = _cells[i].Measure(c, ws[i % ws.Length]).H;
            if (i % ws.Length == 0) hs.Add(h); else hs[^1] = Math.Max(hs[^1], h);
        }
        return (ws, hs);
    }

    protected override Size OnMeasure(Context c, double w) => new(w, Grid(c, w).Heights.Sum());

    public override void Draw(Context c, double x, double y, double w, double h)
    {
        var (ws, hs) = Grid(c, w);
        for (var r = 0; r < hs.Count; y += hs[r++])
        {
            if (!c.Visible(y, hs[r])) continue;
            var cx = x;
            for (var k = 0; k < ws.Length && r * ws.Length + k < _cells.Count; cx += ws[k++])
                _cells[r * ws.Length + k].Draw(c, cx, y, ws[k], hs[r]);
        }
    }

    public override void Breaks(Context c, double y, double w, List<Break> at)
    {
        var hs = Grid(c, w).Heights;
        for (var r = 0; r < hs.Count; y += hs[r++])
            if (r > 0) at.Add(new(y, y));
    }
}
