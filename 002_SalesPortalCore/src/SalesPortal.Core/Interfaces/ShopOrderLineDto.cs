namespace SalesPortal.Core.Interfaces;

/// <summary>
/// One product line of a shop order.
/// </summary>
public record ShopOrderLineDto(
    int?    ProductId,
    string  ProductName,
    string  VariantLabel,
    string  Sku,
    string  Unit,
    decimal Quantity,
    decimal SellingPrice,
    decimal DiscountPercent,
    decimal GstPercent,
    decimal LineTotal,
    bool    MandatorySkuFlagged,
    int?    FieldOrderItemId = null);
