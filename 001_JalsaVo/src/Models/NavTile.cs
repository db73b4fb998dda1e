/*
 * Describes a launcher tile's text, icon, accent brush and navigation target, and turns hex colour
 * strings such as "#RRGGBB" or "#AARRGGBB" into brushes.
 */
using Microsoft.UI.Xaml.Media;

namespace JalsaVo.Models;

/// <summary>One launcher tile. Exactly one of <see cref="TargetPage"/> / <see cref="CalcId"/> is set.</summary>
public sealed class NavTile
{
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public Brush AccentBrush { get; init; } = new SolidColorBrush(Microsoft.UI.Colors.SteelBlue);
    public int GlyphCode { get; init; }
    /// <summary>
    /// Zero means no icon and gives an empty string rather than a NUL character.
    /// </summary>
    public string Glyph => GlyphCode == 0 ? string.Empty : char.ConvertFromUtf32(GlyphCode);

    public Type? TargetPage { get; init; }
    public string? CalcId { get; init; }
    /// <summary>Argument handed to the page on navigation (e.g. print category id).</summary>
    public object? NavParam { get; init; }

    public static Brush Accent(string hex) => new SolidColorBrush(ColorFromHex(hex));

    private static global::Windows.UI.Color ColorFromHex(string hex)
    {
        hex = hex.TrimStart('#');
        byte a = 255;
        int offset = 0;
        // Eight digits carry a leading alpha byte. Otherwise alpha stays 255 (opaque) and RGB
        // starts at index 0. For example, "#802563EB" gives alpha 128.
        if (hex.Length == 8)
        {
            a = Convert.ToByte(hex.Substring(0, 2), 16);
            offset = 2;
        }

        byte r = Convert.ToByte(hex.Substring(offset, 2), 16);
        byte g = Convert.ToByte(hex.Substring(offset + 2, 2), 16);
        byte b = Convert.ToByte(hex.Substring(offset + 4, 2), 16);
        return global::Windows.UI.Color.FromArgb(a, r, g, b);
    }
}
