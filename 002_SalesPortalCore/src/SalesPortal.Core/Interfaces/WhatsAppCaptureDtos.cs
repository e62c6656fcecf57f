/*
 * Positional records carrying location, photo and cart-order data keyed by SalesmanWaId, plus flat
 * shop-list and photo rows; they define no behavior beyond record value equality.
 */
namespace SalesPortal.Core.Interfaces;

public record VisitLocationData(
    string SalesmanWaId,
    double? Latitude,
    double? Longitude,
    string? Name,
    string? Address,
    DateTime? At,
    string? Wamid
);

public record VisitPhotoData(
    string SalesmanWaId,
    string Url,
    string? MimeType,
    DateTime? At,
    string? Wamid
);

/// <summary>
/// Order lines travel as one raw JSON string in ItemsJson, not as typed items.
/// </summary>
public record CartOrderData(
    string SalesmanWaId,
    string? CatalogId,
    string Currency,
    decimal Total,
    string ItemsJson,
    DateTime? At,
    string? Wamid
);

public record ShopListItemDto(
    int Id,
    string ShopName,
    string OwnerName,
    string Phone,
    string Category,
    string City,
    bool IsVerified,
    bool MarketingOptedIn,
    string SalesmanName,
    DateTime CreatedAt
);

/// <summary>
/// Unlike VisitPhotoData, MimeType here is non-nullable.
/// </summary>
public record VisitPhotoDto(
    int Id,
    string Url,
    string MimeType,
    DateTime ReceivedAt
);
