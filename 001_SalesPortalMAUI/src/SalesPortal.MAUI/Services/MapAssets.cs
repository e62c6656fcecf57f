namespace SalesPortal.MAUI.Services;

/// <summary>
/// Loads the bundled Leaflet assets (Raw/leaflet) once per app session.
/// </summary>
public static class MapAssets
{
    const string CssAsset = "leaflet/leaflet.css";
    const string JsAsset = "leaflet/leaflet.js";

    static readonly SemaphoreSlim Gate = new(1, 1);
    static (string Css, string Js)? _cached;

    /// <summary>
    /// Returns the asset text, or empty strings if either asset is
    /// unavailable. Cached after first load.
    /// </summary>
    public static async Task<(string Css, string Js)> LoadAsync()
    {
        if (_cached is { } c)
            return c;

        await Gate.WaitAsync();
        try
        {
            if (_cached is { } again)
                return again;

            var css = await ReadAsync(CssAsset);
            var js = await ReadAsync(JsAsset);
            if (css.Length == 0 || js.Length == 0)
                return ("", "");

            _cached = (css, js);
            return _cached.Value;
        }
        finally
        {
            Gate.Release();
        }
    }

    static async Task<string> ReadAsync(string asset)
    {
        try
        {
            await using var stream = await FileSystem.OpenAppPackageFileAsync(asset);
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }
        catch
        {
            return "";
        }
    }
}
