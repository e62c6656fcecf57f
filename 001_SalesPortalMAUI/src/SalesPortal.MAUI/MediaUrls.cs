namespace SalesPortal.MAUI;

/// <summary>
/// Turns the portal's API-relative media references (e.g. "SP_Img/abc.webp")
/// into absolute URLs by combining them with the server base address.
/// </summary>
public static class MediaUrls
{
    /// <summary>The server root (scheme, host and port of the API base address).</summary>
    public static string BaseUrl
    {
        get
        {
            if (Uri.TryCreate(AppConfig.ApiBaseUrl, UriKind.Absolute, out var u))
                return u.GetLeftPart(UriPartial.Authority);
            return AppConfig.ApiBaseUrl.TrimEnd('/');
        }
    }

    /// <summary>Resolve a relative image path; returns null for empty input and already-absolute input unchanged.</summary>
    public static string? Absolute(string? relative)
    {
        if (string.IsNullOrWhiteSpace(relative)) return null;
        if (relative.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            relative.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return relative;
        // Leading slashes are trimmed so the join has exactly one slash.
        return BaseUrl + "/" + relative.TrimStart('/');
    }
}
