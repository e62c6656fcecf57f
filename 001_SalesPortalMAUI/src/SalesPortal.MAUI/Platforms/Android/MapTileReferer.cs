namespace SalesPortal.MAUI;

/// <summary>
/// Only the Windows WebView drops the portal Referer on map tiles (Platforms/Windows/MapTileReferer.cs);
/// elsewhere the tiles load as they are, so there is nothing to register.
/// </summary>
public static class MapTileReferer
{
    public static void Register() { }
}
