// Stand-in for QuestPDF: the container handle, text style and licence kind the reports use.
namespace QuestPDF.Infrastructure;

public enum LicenseType { Community }

/// <summary>A slot that takes one element; the extensions in QuestPDF.Fluent fill it.</summary>
public interface IContainer { }

/// <summary>Text settings; unset values come from the page's default style.</summary>
public sealed class TextStyle
{
    internal double? Size;
    internal string? Color;
    internal bool? IsBold;

    public TextStyle FontSize(float size) { Size = size; return this; }
    public TextStyle FontColor(string color) { Color = color; return this; }
    public TextStyle Bold() { IsBold = true; return this; }
    /// <summary>Drawn bold: the fonts at hand have no semi-bold face.</summary>
    public TextStyle SemiBold() { IsBold = true; return this; }

    internal TextStyle Over(TextStyle d) => new() { Size = Size ?? d.Size ?? 12, Color = Color ?? d.Color ?? "#000000", IsBold = IsBold ?? d.IsBold ?? false };
}
