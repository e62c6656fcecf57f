using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Filter for listing payment collections. Every criterion is optional;
/// <see cref="Take"/> caps the number of rows returned.
/// </summary>
public record CollectionsQuery(
    DateTime?    From              = null,
    DateTime?    To                = null,
    int?         CollectedByUserId = null,
    int?         ShopId            = null,
    PaymentMode? Mode              = null,
    string?      Search            = null,
    int          Take              = 500);
