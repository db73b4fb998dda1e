// Stand-in for QuestPDF: page sizes in points.
namespace QuestPDF.Helpers;

public readonly record struct PageSize(float Width, float Height);

public static class PageSizes
{
    public static readonly PageSize A4 = new(595.28f, 841.89f);
}
