using JalsaVo.Models.Calc;
using JalsaVo.Reporting;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace JalsaVo.Pages.Calc;

/// <summary>
/// On-screen twin of Reporting/MathPdf: lays a calculation line out as math (stacked fractions,
/// raised powers, roots under a bar), split and parsed by MathPdf's own rules. Only strings are
/// static, so <see cref="IsEquation"/> runs where no window can.
/// </summary>
public static class MathRenderer
{
    private static readonly string Radical = char.ConvertFromUtf32(0x221A);
    private static readonly string Times = char.ConvertFromUtf32(0x00D7);
    private static readonly string Minus = char.ConvertFromUtf32(0x2212);

    /// <summary>
    /// True when <see cref="RenderStep"/> would lay the text out as math: a relation whose first
    /// line parses, or a quantity that holds an operator. "1.2 m" or "PVC insulated" stay prose.
    /// </summary>
    public static bool IsEquation(string text)
    {
        var parts = MathPdf.SeparatorRx.Split(text);
        if (parts.Length > 1) return MathPdf.Parse(parts[0]) != null && MathPdf.Parse(parts[2]) != null;
        return MathPdf.Parse(text) is { } node && HasOperator(node);
    }

    private static bool HasOperator(MathNode node) => node switch
    {
        BinaryNode or FuncNode => true,
        NegNode n => HasOperator(n.Operand),
        ParenNode p => HasOperator(p.Inner),
        UnitNode u => HasOperator(u.Value),
        MathPdf.TaggedNode t => HasOperator(t.Inner),
        _ => false,
    };

    /// <summary>One calc line: [lhs] [sep] [rhs], later separators on indented lines beneath.</summary>
    public static FrameworkElement RenderStep(string expression, double fontSize)
    {
        var parts = MathPdf.SeparatorRx.Split(expression);
        var column = new StackPanel { Spacing = 2 };
        if (parts.Length == 1)
        {
            column.Children.Add(Line(null, parts[0], false, fontSize));
            return column;
        }
        column.Children.Add(Line(parts[1], parts[2], false, fontSize, lhs: parts[0]));
        for (var i = 3; i + 1 < parts.Length; i += 2)
            column.Children.Add(Line(parts[i], parts[i + 1], true, fontSize));
        return column;
    }

    private static FrameworkElement Line(string? sep, string rhs, bool indent, double size, string? lhs = null)
    {
        var margin = new Thickness(indent ? 12 : 0, 0, 0, 0);
        var lhsNode = lhs == null ? null : MathPdf.Parse(lhs);
        var rhsNode = MathPdf.Parse(rhs);
        // A part that does not parse puts the whole line down as plain text.
        if (lhs != null && lhsNode == null || rhsNode == null)
        {
            var flat = lhs == null ? (sep == null ? rhs.Trim() : sep + " " + rhs.Trim())
                                   : $"{lhs.Trim()} {sep} {rhs.Trim()}";
            var text = Text(flat, size);
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = margin;
            return text;
        }
        var row = Row();
        row.Margin = margin;
        row.HorizontalAlignment = HorizontalAlignment.Left;
        if (lhsNode != null)
        {
            row.Children.Add(Render(lhsNode, size));
            row.Children.Add(Text(sep!, size, new Thickness(4, 0, 4, 0)));
        }
        else if (sep != null)
            row.Children.Add(Text(sep, size, new Thickness(0, 0, 4, 0)));
        row.Children.Add(Render(rhsNode, size));
        return row;
    }

    private static FrameworkElement Render(MathNode node, double size)
    {
        switch (node)
        {
            case NumberNode n:
                return Text(n.Text, size);
            case IdentNode i:
                return Text(i.Text, size);
            case UnitNode u:
                var unit = Text(u.Unit, size, new Thickness(3, 0, 0, 0));
                unit.Foreground = Resource("TextFillColorSecondaryBrush");
                return Row(Render(u.Value, size), unit);
            case MathPdf.TaggedNode t:
                var tag = Text(t.Tag, size * 0.85, new Thickness(6, 0, 0, 0));
                tag.FontWeight = FontWeights.Bold;
                tag.Foreground = Resource(t.Tag == "OK" ? "SystemFillColorSuccessBrush" : "SystemFillColorCriticalBrush");
                return Row(Render(t.Inner, size), tag);
            case NegNode n:
                return Row(Text(Minus, size), Render(n.Operand, size));
            case ParenNode p:
                return Row(Text("(", size), Render(p.Inner, size), Text(")", size));
            case FuncNode f:
                return RenderFunc(f, size);
            case BinaryNode b:
                return RenderBinary(b, size);
            default:
                return Text("?", size);
        }
    }

    private static FrameworkElement RenderBinary(BinaryNode b, double size)
    {
        switch (b.Op)
        {
            case '/':
                // The stack groups numerator and denominator, so their outer parentheses go.
                var num = Render(Unwrap(b.Left), size);
                var den = Render(Unwrap(b.Right), size);
                num.HorizontalAlignment = den.HorizontalAlignment = HorizontalAlignment.Center;
                var fraction = new StackPanel { Margin = new Thickness(3, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center };
                fraction.Children.Add(num);
                fraction.Children.Add(new Border { Height = 1, Margin = new Thickness(0, 1, 0, 1), Background = Resource("TextFillColorPrimaryBrush") });
                fraction.Children.Add(den);
                return fraction;
            case '^':
                // The exponent is 72% of the size and sits at the top of the row.
                var exponent = Render(b.Right, size * 0.72);
                exponent.VerticalAlignment = VerticalAlignment.Top;
                exponent.Margin = new Thickness(1, 0, 0, 0);
                return Row(Render(b.Left, size), exponent);
            default:
                var op = b.Op switch { '*' => Times, '-' => Minus, '+' => "+", _ => b.Op.ToString() };
                return Row(Render(b.Left, size), Text(op, size, new Thickness(3, 0, 3, 0)), Render(b.Right, size));
        }
    }

    private static FrameworkElement RenderFunc(FuncNode f, double size)
    {
        if (f.Name.Equals("sqrt", StringComparison.OrdinalIgnoreCase))
        {
            // The argument sits under the root's bar, which groups it.
            var under = new Border
            {
                BorderBrush = Resource("TextFillColorPrimaryBrush"),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(2, 1, 2, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = Render(Unwrap(f.Arg), size),
            };
            return Row(Text(Radical, size * 1.15), under);
        }
        var row = Row(Text(f.Name, size), Text("(", size));
        for (var i = 0; i < f.Args.Count; i++)
        {
            if (i > 0) row.Children.Add(Text(", ", size));
            row.Children.Add(Render(f.Args[i], size));
        }
        row.Children.Add(Text(")", size));
        return row;
    }

    private static MathNode Unwrap(MathNode n) => n is ParenNode p ? p.Inner : n;

    private static StackPanel Row(params FrameworkElement[] items)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        foreach (var item in items) row.Children.Add(item);
        return row;
    }

    private static TextBlock Text(string text, double size, Thickness margin = default) => new()
    {
        Text = text,
        FontSize = size,
        Margin = margin,
        VerticalAlignment = VerticalAlignment.Center,
    };

    private static Brush Resource(string key) => (Brush)Application.Current.Resources[key];
}
