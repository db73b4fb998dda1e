// Stand-in for QuestPDF: the library-wide settings the reports set before generating.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    /// <summary>Must be set before <see cref="Fluent.Document.GeneratePdf"/> runs.</summary>
    public static LicenseType? License { get; set; }
}
