// Stand-in for QuestPDF: the container calls of the reports; each puts one element in the slot and
// returns the element's own slot where it takes a child.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class ContainerExtensions
{
    private static T Set<T>(this IContainer container, T element) where T : Element
    {
        ((Container)container).Child = element;
        return element;
    }

    public static void Element(this IContainer container, Action<IContainer> content) => content(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> content)
    {
        var d = new ColumnDescriptor();
        content(d);
        container.Set(d.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> content)
    {
        var d = new RowDescriptor();
        content(d);
        container.Set(d.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> content)
    {
        var d = new TableDescriptor();
        content(d);
        container.Set(d.Element);
    }

    public static TextStyle Text(this IContainer container, string? text) =>
        container.Set(new TextElement()).Add(_ => text ?? "");

    public static void Text(this IContainer container, Action<TextDescriptor> content)
    {
        var d = new TextDescriptor();
        content(d);
        container.Set(d.Element);
    }

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
        new(container.Set(new LineElement { Thickness = thickness }));

    public static IContainer Padding(this IContainer c, float v) => c.Set(new PaddingElement { L = v, T = v, R = v, B = v });
    public static IContainer PaddingVertical(this IContainer c, float v) => c.Set(new PaddingElement { T = v, B = v });
    public static IContainer PaddingHorizontal(this IContainer c, float v) => c.Set(new PaddingElement { L = v, R = v });
    public static IContainer PaddingTop(this IContainer c, float v) => c.Set(new PaddingElement { T = v });
    public static IContainer PaddingBottom(this IContainer c, float v) => c.Set(new PaddingElement { B = v });
    public static IContainer PaddingLeft(this IContainer c, float v) => c.Set(new PaddingElement { L = v });
    public static IContainer PaddingRight(this IContainer c, float v) => c.Set(new PaddingElement { R = v });

    public static IContainer Background(this IContainer c, string color) => c.Set(new BackgroundElement { Color = color });

    // Border and BorderColor set the same border when one directly follows the other.
    public static IContainer Border(this IContainer c, float width) => Bordered(c, width: width);
    public static IContainer BorderColor(this IContainer c, string color) => Bordered(c, color: color);

    private static IContainer Bordered(IContainer c, float? width = null, string? color = null)
    {
        var b = c as BorderElement ?? c.Set(new BorderElement());
        if (width != null) b.Width = width.Value;
        if (color != null) b.Color = color;
        return b;
    }

    public static IContainer AlignCenter(this IContainer c) => c.Set(new AlignElement { H = 0.5 });
    public static IContainer AlignRight(this IContainer c) => c.Set(new AlignElement { H = 1 });
    public static IContainer AlignTop(this IContainer c) => c.Set(new AlignElement { V = 0 });
    public static IContainer AlignMiddle(this IContainer c) => c.Set(new AlignElement { V = 0.5 });
}
