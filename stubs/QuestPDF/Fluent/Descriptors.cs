// Stand-in for QuestPDF: the descriptors the fluent calls hand to the reports' lambdas.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Element = new();

    public void Spacing(float value) => Element.Spacing = value;
    public IContainer Item() => Element.Add(new Container());
}

public sealed class RowDescriptor
{
    internal readonly RowElement Element = new();

    public IContainer ConstantItem(float width) => Element.Add(RowElement.Constant, width);
    public IContainer AutoItem() => Element.Add(RowElement.Auto, 0);
    public IContainer RelativeItem() => Element.Add(RowElement.Relative, 1);
}

public sealed class TableDescriptor
{
    internal readonly TableElement Element = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> columns) => columns(new(Element));
    public IContainer Cell() => Element.Add(new Container());
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;
    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void RelativeColumn(float width) => _table.Columns.Add(width);
}

public sealed class TextDescriptor
{
    internal readonly TextElement Element = new();

    public TextStyle Span(string text) => Element.Add(_ => text);
    public TextStyle CurrentPageNumber() => Element.Add(c => c.PageNumber.ToString());
    public TextStyle TotalPages() => Element.Add(c => c.TotalPages.ToString());
    public TextStyle Hyperlink(string text, string url) => Element.Add(_ => text, url);
}

public sealed class LineDescriptor
{
    private readonly LineElement _line;
    internal LineDescriptor(LineElement line) => _line = line;

    public LineDescriptor LineColor(string color) { _line.Color = color; return this; }
}
