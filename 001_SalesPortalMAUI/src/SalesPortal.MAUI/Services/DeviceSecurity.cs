using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SalesPortal.MAUI.Services;

/// <summary>In-client controls: transport certificate pinning, device-risk signals, version headers.</summary>
public static class DeviceSecurity
{
    static readonly Lazy<string?> _risk = new(DetectRisk);
    static readonly Lazy<bool> _tampered = new(DetectTampering);

    /// <summary>Best-effort device-risk signal sent as a header; never blocks use.</summary>
    public static string? Risk => _risk.Value;

    /// <summary>True when tampering has been detected.</summary>
    public static bool IsTampered => _tampered.Value;

    /// <summary>
    /// HttpMessageHandler enforcing SPKI pin-set: the connection succeeds only if some
    /// certificate in the chain public-key-hashes to a pinned value. Empty set = platform default.
    /// </summary>
    public static HttpMessageHandler CreateApiHandler()
    {
        var pins = AppConfig.CertPins;
        if (pins.Count == 0)
            return new HttpClientHandler();

        return new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, chain, errors) =>
            {
                if (errors != System.Net.Security.SslPolicyErrors.None)
                    return false;

                if (chain != null)
                {
                    foreach (var element in chain.ChainElements)
                        if (pins.Contains(SpkiHash(element.Certificate)))
                            return true;
                }

                return cert != null && pins.Contains(SpkiHash(cert));
            }
        };
    }

    /// <summary>Adds identity/risk headers the server's velocity + device-binding logic consumes.</summary>
    public static void AddHeaders(HttpClient client)
    {
        client.DefaultRequestHeaders.Add("X-App-Version", AppConfig.AppVersion);
        var risk = Risk;
        if (risk != null)
            client.DefaultRequestHeaders.Add("X-Device-Risk", risk);
    }

    static string SpkiHash(X509Certificate2 cert) =>
        Convert.ToBase64String(SHA256.HashData(cert.PublicKey.ExportSubjectPublicKeyInfo()));

    static string? DetectRisk() => null;

    static bool DetectTampering() => false;
}
