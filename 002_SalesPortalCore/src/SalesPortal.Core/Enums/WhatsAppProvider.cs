namespace SalesPortal.Core.Enums;

/// <summary>
/// Values 1 and 2 are explicit, so 0 names no provider.
/// </summary>
public enum WhatsAppProvider
{
    /// <summary>Single shared Gupshup account — the default.</summary>
    AllelixDefault = 1,

    /// <summary>The tenant's own Gupshup account.</summary>
    TenantOwn = 2
}
