// Stand-in for QuestPDF (not served): the slot a fluent call fills, and the text style that flows down the tree.
namespace QuestPDF.Infrastructure;

/// <summary>A place in the document that takes one element (decorations chain inward from it).</summary>
public interface IContainer { }

public interface IDocumentContainer { }

/// <summary>Text style; unset values come from the enclosing style (page, then containers, then span).</summary>
public class TextStyle
{
    internal string? Family;
    internal float? Size;
    internal string? Color;
    internal bool? SemiBold;
    /// <summary>Set by AlignRight on the way down; read by text when it is drawn.</summary>
    internal bool AlignRight;

    internal static TextStyle Default => new() { Size = 12, Color = "#000000", SemiBold = false };

    internal TextStyle With(Action<TextStyle> change)
    {
        var copy = (TextStyle)MemberwiseClone();
        change(copy);
        return copy;
    }

    /// <summary>This style's set values over <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => parent.With(s =>
    {
        s.Family = Family ?? parent.Family;
        s.Size = Size ?? parent.Size;
        s.Color = Color ?? parent.Color;
        s.SemiBold = SemiBold ?? parent.SemiBold;
    });
}
