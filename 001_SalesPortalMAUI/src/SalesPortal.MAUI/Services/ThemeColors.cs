using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// Reads app colours <i>at the moment they are used</i>, so code-behind picks
/// up whichever palette is currently applied. Falls back to the given hex
/// colour when the key is not found.
/// </summary>
public static class ThemeColors
{
    public static Color Get(string key, string fallback = "#0F172A")
    {
        if (Application.Current?.Resources.TryGetValue(key, out var v) == true
            && v is Color c)
            return c;

        return Color.FromArgb(fallback);
    }
}
