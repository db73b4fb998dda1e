// Stand-in for QuestPDF: finds the font files PdfSharpCore draws with: DejaVu Sans under the system
// font folders, or Arial / Segoe UI on Windows.
using PdfSharpCore.Fonts;

namespace QuestPDF.Elements;

internal sealed class SystemFontResolver : IFontResolver
{
    public const string Family = "Sans";

    private static readonly bool Windows = OperatingSystem.IsWindows();
    private static readonly string[] Folders = Windows
        ? [Environment.GetFolderPath(Environment.SpecialFolder.Fonts)]
        : ["/usr/share/fonts", "/usr/local/share/fonts"];
    private static readonly string[] Regular = Windows ? ["arial.ttf", "segoeui.ttf"] : ["DejaVuSans.ttf"];
    private static readonly string[] Bold = Windows ? ["arialbd.ttf", "segoeuib.ttf"] : ["DejaVuSans-Bold.ttf"];

    private static readonly Lazy<bool> Installed = new(() => { GlobalFontSettings.FontResolver = new SystemFontResolver(); return true; });

    /// <summary>Sets this resolver once per process, before the first font is made.</summary>
    public static void Install() => _ = Installed.Value;

    public string DefaultFontName => Family;

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new(isBold ? "bold" : "regular");

    public byte[] GetFont(string faceName)
    {
        var names = faceName == "bold" ? Bold : Regular;
        var file = names.SelectMany(n => Folders.Where(Directory.Exists)
                .SelectMany(d => Directory.EnumerateFiles(d, n, SearchOption.AllDirectories)))
            .FirstOrDefault() ?? throw new FileNotFoundException($"No font file {string.Join(" or ", names)} under {string.Join(", ", Folders)}.");
        return File.ReadAllBytes(file);
    }
}
