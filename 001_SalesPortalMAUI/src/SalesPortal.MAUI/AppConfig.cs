using System.Reflection;

namespace SalesPortal.MAUI;

// Values are stamped at build as AssemblyMetadata items. Read them through
// metadata rather than referencing the MSBuild item names, so the generated
// attribute class never needs to exist at compile time.
public static class AppConfig
{
    // Resolved once, not per access: the attribute scan is reflection work and
    // these are read on every HTTP request.
    private static readonly Dictionary<string, string> Metadata = LoadMetadata();

    /// <summary>
    /// A blank or whitespace-only value counts as absent and falls back.
    /// </summary>
    public static string ApiBaseUrl =>
        Metadata.TryGetValue("ApiBaseUrl", out var url) && !string.IsNullOrWhiteSpace(url)
            ? url
            : "https://api.salesportal.example/api/";

    public static string DisplayName =>
        Metadata.TryGetValue("DisplayName", out var name) && !string.IsNullOrWhiteSpace(name)
            ? name
            : "SalesPortal";

    public static string Flavor =>
        Metadata.TryGetValue("Flavor", out var flavor) && !string.IsNullOrWhiteSpace(flavor)
            ? flavor
            : "default";

    public static string AppVersion
    {
        get
        {
            // Any failure reading platform app info yields "unknown" instead of throwing.
            try { return $"{AppInfo.Current.VersionString} ({AppInfo.Current.BuildString})"; }
            catch { return "unknown"; }
        }
    }

    // SHA-256 of the signing certificate, semicolon or comma separated, so
    // more than one signing key can be accepted.
    public static IReadOnlySet<string> SigningCerts { get; } =
        List("SigningCertSha256", static v => v.Replace(":", "").Replace(" ", "").ToUpperInvariant());

    /// <summary>
    /// Static initialisers run in declaration order, so Metadata must stay above these sets or Get
    /// reads a null dictionary. Pins are only trimmed, and ordinal comparison keeps case
    /// significant.
    /// </summary>
    public static IReadOnlySet<string> CertPins { get; } =
        List("CertPins", static v => v.Trim());
    /// <summary>
    /// Splits on ';' or ',', trims, and drops empties both before and after normalising. Example:
    /// "ab:cd; ,EF" for SigningCerts gives {"ABCD", "EF"}.
    /// </summary>
    private static HashSet<string> List(string key, Func<string, string> normalise) =>
        new(Get(key, "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
               .Select(normalise).Where(v => v.Length > 0),
            StringComparer.Ordinal);

    private static string Get(string key, string fallback) =>
        Metadata.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value : fallback;

    private static Dictionary<string, string> LoadMetadata()
    {
        // Keys match case-insensitively, and a repeated key keeps the last value seen.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (var attr in typeof(AppConfig).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (attr.Key is not null && attr.Value is not null)
                {
                    map[attr.Key] = attr.Value;
                }
            }
        }
        catch
        {
            // Missing metadata falls back to the defaults.
        }
        return map;
    }
}
