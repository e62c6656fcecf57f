namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The sales-rep ORDER portal. Order-book reads lean on
/// Stock/FieldOrder/Delivery; update+cancel write an append-only audit and
/// emit WhatsApp nudges, and cancel/credit posts through the shop ledger so
/// the running balance never goes stale.
/// </summary>
public interface IShopOrderService
{
    /// <summary>Summary + order history for a shop, newest first.</summary>
    Task<ShopOrderHistoryDto> GetShopOrdersAsync(int tenantId, int shopId, CancellationToken ct);

    /// <summary>A single order with its lines. Null when it isn't found.</summary>
    Task<ShopOrderDetailDto?> GetOrderAsync(int tenantId, int orderId, CancellationToken ct);

    /// <summary>The tenant-wide order book with filters and pagination.</summary>
    Task<OrderBookDto> GetOrderBookAsync(int tenantId, OrderBookQuery query, CancellationToken ct);

    /// <summary>
    /// Edits a pending, shop-linked order when its driver hasn't picked it up:
    /// replaces the case quantities, recomputes the amount, keeps the
    /// confirmed task on its new amount, and records an audit row.
    /// </summary>
    Task<UpdateShopOrderResult> UpdateOrderAsync(int tenantId, int orderId, int userId,
        bool canEditAnyOrder, UpdateShopOrderRequest request, CancellationToken ct);

    /// <summary>The edit/cancel history, newest first.</summary>
    Task<IReadOnlyList<ShopOrderAuditDto>> GetOrderAuditAsync(int tenantId, int orderId, CancellationToken ct);

    /// <summary>
    /// Cancels a pending, shop-linked order when its driver hasn't picked it up:
    /// stock is reversed, the driver's task is cancelled, and the amount is
    /// credited back to the shop ledger as a dated negative entry.
    /// </summary>
    Task<CancelShopOrderResult> CancelOrderAsync(int tenantId, int orderId, int userId,
        bool canCancelAnyOrder, CancelShopOrderRequest request, CancellationToken ct);
}
