namespace SalesPortal.Core.Interfaces;

/// <summary>
/// One <c>OrderItem</c> line shipped from the device inside a push batch.
/// Carries the device-side identity (<see cref="Sku"/>,
/// <see cref="ProductName"/>) alongside the optional
/// <see cref="ProductId"/>.
/// </summary>
public record SyncOrderItemDto(
    int? ProductId,
    string Sku,
    string ProductName,
    decimal Quantity,
    decimal Mrp,
    decimal SellingPrice,
    decimal DiscountPercent,
    decimal GstPercent,
    bool MandatorySkuFlagged,
    int? ProductVariantId = null,
    string? VariantLabel = null,
    string? Unit = null);
