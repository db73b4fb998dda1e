using System.Text.Json;

namespace JalsaVo.OneDrive;

/// <summary>
/// OneDrive-hosted sheets the app can open and keep in sync, loaded from the
/// editable <c>sheets.json</c> beside the executable.
/// </summary>
public sealed class SheetCatalog
{
    public List<SheetCategory> Categories { get; set; } = new();

    public static SheetCatalog Load()
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "sheets.json");
            if (File.Exists(path))
                return JsonSerializer.Deserialize<SheetCatalog>(File.ReadAllText(path), Opts) ?? new();
        }
        catch { /* missing/invalid -> empty library */ }
        // Missing file, bad JSON or a read error all yield an empty catalog instead of an
        // exception.
        return new();
    }

    /// <summary>
    /// Ids are compared case-sensitively and the first match wins when ids repeat.
    /// </summary>
    public SheetCategory? Category(string id) => Categories.FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// Case-insensitive names let sheets.json use camelCase or PascalCase keys.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };
}

public sealed class SheetCategory
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public int GlyphCode { get; set; } = 0xE8B7;      // Folder
    public string Accent { get; set; } = "#2563EB";
    public List<SheetEntry> Sheets { get; set; } = new();
}

public sealed class SheetEntry
{
    public string Name { get; set; } = "";
    /// <summary>Optional description shown under the sheet name.</summary>
    public string Subtitle { get; set; } = "";
    /// <summary>Direct OneDrive sharing link (public or, for private files, tenant-signed-in).</summary>
    public string ShareUrl { get; set; } = "";
}
