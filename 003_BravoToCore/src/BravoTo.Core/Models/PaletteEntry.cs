/*
 * One palette entry made of an id, title, category, glyph key and hint, each a string that starts
 * empty.
 */
namespace BravoTo.Core.Models;
public sealed class PaletteEntry
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string GlyphKey { get; set; } = string.Empty;
    public string Hint { get; set; } = string.Empty;
}
