/*
 * Lays out calculation text as typeset math in a QuestPDF container. Step splits a line at its
 * separators, and Line parses each side through Parse, which peels off an OK/FAIL tag and then a
 * trailing unit before handing the rest to MathParser. Render then walks the resulting node tree
 * recursively, and RenderBinary, Fraction and RenderFunc build the stacked layouts for division,
 * exponents and roots. If any side fails to parse, the whole line is printed as flat text instead.
 * The only shared state is the static regexes and constants.
 */
using JalsaVo.Models.Calc;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System.Text.RegularExpressions;

namespace JalsaVo.Reporting;

/// <summary>
/// Renders calculation lines with real superscript/fraction layout instead of
/// flat ASCII, so the PDF mirrors the on-screen pretty-printed equations.
/// </summary>
internal static class MathPdf
{
    private const float BaseSize = 9.5f;
    private const string Ink = "#111827";
    private const string Muted = "#6b7280";

    private static readonly string Radical = char.ConvertFromUtf32(0x221A);
    private static readonly string Times = char.ConvertFromUtf32(0x00D7);
    private static readonly string Minus = char.ConvertFromUtf32(0x2212);

    /// <summary>
    /// A separator must have whitespace on both sides, and because it is a capture group, Split
    /// keeps it in the output. So "a = b &gt;= c" becomes ["a", "=", "b", "&gt;=", "c"], with text
    /// at even indexes and separators at odd ones.
    /// </summary>
    internal static readonly Regex SeparatorRx = new(@"\s(=|>=|<=|->|;)\s", RegexOptions.Compiled);
    /// <summary>
    /// The greedy expr group makes the unit the last whitespace-separated token, and that token
    /// must start with a letter or %. For example, "12.5 kN/m" gives expr "12.5" and unit "kN/m".
    /// </summary>
    private static readonly Regex TrailingUnitRx = new(
        @"^(?<expr>.*\S)\s+(?<unit>[A-Za-z%][A-Za-z0-9%/().]*)$", RegexOptions.Compiled);
    /// <summary>
    /// Anchored at the end and case-insensitive, so "(ok)" matches too; the tag is uppercased
    /// before it is stored.
    /// </summary>
    private static readonly Regex StatusTagRx = new(
        @"\s*\((?<tag>OK|FAIL)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Pairs a parsed quantity with its status word so Render can draw the word as a coloured badge
    /// after it.
    /// </summary>
    internal sealed class TaggedNode : MathNode
    {
        public required MathNode Inner { get; init; }
        public required string Tag { get; init; }
    }

    /// <summary>One calc line: [lhs] [sep] [rhs], quantities rendered as math.</summary>
    public static void Step(IContainer container, string expression)
    {
        // With no separator the array has a single element; otherwise its length is odd and the
        // first element is the left-hand side.
        var parts = SeparatorRx.Split(expression);
        container.Column(col =>
        {
            if (parts.Length == 1) { Line(col.Item(), null, parts[0], false); return; }
            Line(col.Item(), parts[1], parts[2], false, lhs: parts[0]);
            // Each later (separator, text) pair continues the chain on an indented line. With five
            // parts, i = 3 renders parts[3] as the separator and parts[4] as the right side.
            for (var i = 3; i + 1 < parts.Length; i += 2)
                Line(col.Item(), parts[i], parts[i + 1], indent: true);
        });
    }

    private static void Line(IContainer container, string? sep, string rhs, bool indent, string? lhs = null)
    {
        var c = indent ? container.PaddingLeft(12) : container;
        var lhsNode = lhs == null ? null : Parse(lhs);
        var rhsNode = Parse(rhs);
        // Because && binds tighter than ||, this falls back when a given lhs fails to parse or
        // when rhs fails to parse. The plain text keeps the original wording either way.
        if (lhs != null && lhsNode == null || rhsNode == null)
        {
            var flat = lhs == null ? (sep == null ? rhs.Trim() : sep + " " + rhs.Trim())
                                   : $"{lhs.Trim()} {sep} {rhs.Trim()}";
            c.Text(flat).FontSize(BaseSize).FontColor(Ink);
            return;
        }
        c.Row(row =>
        {
            if (lhsNode != null)
            {
                row.AutoItem().AlignMiddle().Element(c => Render(c, lhsNode));
                row.AutoItem().AlignMiddle().PaddingHorizontal(4).Text(sep).FontSize(BaseSize).FontColor(Ink);
            }
            else if (sep != null)
                row.AutoItem().AlignMiddle().PaddingRight(4).Text(sep).FontSize(BaseSize).FontColor(Ink);
            row.AutoItem().AlignMiddle().Element(c => Render(c, rhsNode));
            // The relative item takes up the leftover width, so the auto-sized pieces stay packed
            // together at the left.
            row.RelativeItem();
        });
    }

    /// <summary>Parses a trailing quantity (value and unit) into a unit node, tagged OK/FAIL when present.</summary>
    internal static MathNode? Parse(string chunk)
    {
        chunk = chunk.Trim();
        // Empty or whitespace-only input yields null, which makes Line print flat text.
        if (chunk.Length == 0) return null;
        var tag = StatusTagRx.Match(chunk);
        if (tag.Success)
        {
            // The tag is stripped and the rest is parsed again; if that rest is unparseable, the
            // whole chunk counts as unparseable.
            var inner = Parse(StatusTagRx.Replace(chunk, ""));
            return inner == null ? null : new TaggedNode { Inner = inner, Tag = tag.Groups["tag"].Value.ToUpperInvariant() };
        }
        var m = TrailingUnitRx.Match(chunk);
        if (m.Success)
        {
            var value = MathParser.Parse(m.Groups["expr"].Value);
            // The unit split is used only when the part before the unit parses on its own;
            // otherwise the whole chunk goes to MathParser unchanged.
            if (value != null)
                return new UnitNode { Value = value, Unit = m.Groups["unit"].Value };
        }
        return MathParser.Parse(chunk);
    }

    /// <summary>
    /// The font size is passed down through every recursive call, so shrinking it for an exponent
    /// also shrinks everything nested inside it.
    /// </summary>
    private static void Render(IContainer c, MathNode node, float size = BaseSize)
    {
        switch (node)
        {
            case NumberNode n:
                c.AlignMiddle().Text(n.Text).FontSize(size).FontColor(Ink);
                break;
            case IdentNode i:
                c.AlignMiddle().Text(i.Text).FontSize(size).FontColor(Ink);
                break;
            case UnitNode u:
                c.Row(r =>
                {
                    r.AutoItem().AlignMiddle().Element(c => Render(c, u.Value, size));
                    r.AutoItem().AlignMiddle().PaddingLeft(3).Text(u.Unit).FontSize(size).FontColor(Muted);
                });
                break;
            case TaggedNode t:
                c.Row(r =>
                {
                    r.AutoItem().AlignMiddle().Element(c => Render(c, t.Inner, size));
                    r.AutoItem().AlignMiddle().PaddingLeft(6)
                        .Text(t.Tag).Bold().FontSize(size * 0.85f)
                        .FontColor(t.Tag == "OK" ? "#2e8b57" : "#cd5c5c");
                });
                break;
            case NegNode n:
                c.Row(r =>
                {
                    r.AutoItem().AlignMiddle().Text(Minus).FontSize(size).FontColor(Ink);
                    r.AutoItem().AlignMiddle().Element(c => Render(c, n.Operand, size));
                });
                break;
            case ParenNode p:
                c.Row(r =>
                {
                    r.AutoItem().AlignMiddle().Text("(").FontSize(size).FontColor(Ink);
                    r.AutoItem().AlignMiddle().Element(c => Render(c, p.Inner, size));
                    r.AutoItem().AlignMiddle().Text(")").FontSize(size).FontColor(Ink);
                });
                break;
            case FuncNode f:
                RenderFunc(c, f, size);
                break;
            case BinaryNode b:
                RenderBinary(c, b, size);
                break;
            default:
                // A node type without a case here is drawn as a single "?".
                c.Text("?").FontSize(size);
                break;
        }
    }

    private static void RenderBinary(IContainer c, BinaryNode b, float size)
    {
        switch (b.Op)
        {
            case '/':
                // Any outer parentheses are removed from the numerator and the denominator,
                // because the fraction bar already groups them.
                Fraction(c, Unwrap(b.Left), Unwrap(b.Right), size);
                break;
            case '^':
                c.Row(r =>
                {
                    r.AutoItem().AlignMiddle().Element(c => Render(c, b.Left, size));
                    // The exponent is top-aligned at 72% of the current size. Starting from the
                    // base of 9.5, that gives 6.84, and an exponent nested inside it gets about
                    // 4.92.
                    r.AutoItem().AlignTop().PaddingLeft(1).Element(c => Render(c, b.Right, size * 0.72f));
                });
                break;
            default:
                // '*' and '-' become the times and minus glyphs; any other operator character is
                // printed as it is.
                var op = b.Op switch { '*' => Times, '-' => Minus, '+' => "+", _ => b.Op.ToString() };
                c.Row(r =>
                {
                    r.AutoItem().AlignMiddle().Element(c => Render(c, b.Left, size));
                    r.AutoItem().AlignMiddle().PaddingHorizontal(3).Text(op).FontSize(size).FontColor(Ink);
                    r.AutoItem().AlignMiddle().Element(c => Render(c, b.Right, size));
                });
                break;
        }
    }

    private static void Fraction(IContainer c, MathNode num, MathNode den, float size)
    {
        // The numerator, the rule and the denominator are each centred in one column, so the bar
        // spans the wider of the two.
        c.PaddingHorizontal(3).Column(col =>
        {
            col.Item().AlignCenter().Element(x => Render(x, num, size));
            col.Item().PaddingVertical(1).LineHorizontal(0.6f).LineColor(Ink);
            col.Item().AlignCenter().Element(x => Render(x, den, size));
        });
    }

    private static void RenderFunc(IContainer c, FuncNode f, float size)
    {
        // Only sqrt reads the single Arg; every other function reads the Args list.
        if (f.Name.Equals("sqrt", StringComparison.OrdinalIgnoreCase))
        {
            c.Row(r =>
            {
                // The radical is drawn 15% larger, and the line above the argument forms its
                // overbar.
                r.AutoItem().AlignMiddle().Text(Radical).FontSize(size * 1.15f).FontColor(Ink);
                r.AutoItem().AlignMiddle().Column(col =>
                {
                    col.Item().LineHorizontal(0.6f).LineColor(Ink);
                    col.Item().PaddingTop(1).PaddingHorizontal(2).Element(x => Render(x, Unwrap(f.Arg), size));
                });
            });
        }
        else
        {
            c.Row(r =>
            {
                r.AutoItem().AlignMiddle().Text(f.Name).FontSize(size).FontColor(Ink);
                r.AutoItem().AlignMiddle().Text("(").FontSize(size).FontColor(Ink);
                for (var i = 0; i < f.Args.Count; i++)
                {
                    if (i > 0) r.AutoItem().AlignMiddle().Text(", ").FontSize(size).FontColor(Ink);
                    // Copying into a local gives each lambda its own argument, since the for
                    // variable i is shared across all iterations.
                    var arg = f.Args[i];
                    r.AutoItem().AlignMiddle().Element(x => Render(x, arg, size));
                }
                r.AutoItem().AlignMiddle().Text(")").FontSize(size).FontColor(Ink);
            });
        }
    }

    /// <summary>Fractions and roots carry their own grouping, so parentheses are dropped.</summary>
    private static MathNode Unwrap(MathNode n) => n is ParenNode p ? p.Inner : n;
}
