// Stand-in for the SalesPortal REST API: field orders, their edits, cancellation and history, the order book, returns with their approval, and the shops' ledger (contract E19 orders, E28-E32, E34, E50-E53).
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;

namespace SalesPortal.Server;

/// <summary>
/// An order a salesman took for a shop. Core's <see cref="FieldOrder"/> has no members yet, so they sit here. Its
/// amounts are always summed from its lines; a cancelled order stays on the book, marked, with its reason.
/// </summary>
public sealed class ShopOrder : FieldOrder
{
    public int TenantId { get; set; }
    public int ShopId { get; set; }
    public int PlacedByUserId { get; set; }
    public string OrderNumber { get; set; } = "";
    public FieldOrderStatus Status { get; set; } = FieldOrderStatus.Placed;
    /// <summary>When the phone took it, not when it reached the server.</summary>
    public DateTime PlacedAt { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? Notes { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string? CancellationReason { get; set; }
    public List<ShopOrderItem> Items { get; set; } = [];

    public decimal SubTotal => Items.Sum(i => i.Gross);
    public decimal DiscountAmount => Items.Sum(i => i.Discount);
    public decimal GstAmount => Items.Sum(i => i.Gst);
    public decimal TotalAmount => Items.Sum(i => i.LineTotal);
    /// <summary>Neither delivered nor cancelled: still to go out.</summary>
    public bool IsOpen => Status is not (FieldOrderStatus.Delivered or FieldOrderStatus.Cancelled);
}

/// <summary>One line of an order: a product or one of its packs, at the rate agreed with the shop.</summary>
public sealed class ShopOrderItem : BaseEntity
{
    public int? ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string Sku { get; set; } = "";
    public string ProductName { get; set; } = "";
    public string? VariantLabel { get; set; }
    public string? Unit { get; set; }
    public decimal Quantity { get; set; }
    public decimal Mrp { get; set; }
    public decimal SellingPrice { get; set; }
    public decimal DiscountPercent { get; set; }
    /// <summary>Zero when the order carries no GST.</summary>
    public decimal GstPercent { get; set; }
    public bool MandatorySkuFlagged { get; set; }

    public decimal Gross => Math.Round(Quantity * SellingPrice, 2);
    public decimal Discount => Math.Round(Gross * DiscountPercent / 100m, 2);
    public decimal Gst => Math.Round((Gross - Discount) * GstPercent / 100m, 2);
    public decimal LineTotal => Gross - Discount + Gst;
}

/// <summary>One change to an order after it was taken (an edit or the cancellation), newest read first.</summary>
public sealed class ShopOrderAudit : BaseEntity
{
    public int OrderId { get; set; }
    public string Action { get; set; } = "";
    public FieldOrderStatus StatusAtEdit { get; set; }
    public decimal OldTotalAmount { get; set; }
    public decimal NewTotalAmount { get; set; }
    public string? ChangeSummary { get; set; }
    public string? Reason { get; set; }
    public decimal? LedgerAdjustmentAmount { get; set; }
}

public sealed partial class Store
{
    public List<ShopOrder> Orders { get; } = [];
    public List<ShopOrderAudit> OrderAudits { get; } = [];
    /// <summary>Returns raised against orders (Core's <see cref="ReturnNote"/>); stock and credit wait for approval.</summary>
    public List<ReturnNote> ReturnNotes { get; } = [];
    /// <summary>
    /// Every entry on the shops' accounts, never changed once posted (Core's <see cref="ShopLedgerEntry"/>): a positive
    /// amount is owed (an invoice, a charge), a negative one is not (a payment, a credit), so a balance is the sum.
    /// Post through <see cref="PostLedger"/>.
    /// </summary>
    public List<ShopLedgerEntry> Ledger { get; } = [];

    /// <summary>Posts one entry to a shop's account and gives it its id. Call it holding <see cref="Gate"/>.</summary>
    public ShopLedgerEntry PostLedger(ShopLedgerEntry entry)
    {
        entry.Id = NextId<ShopLedgerEntry>();
        Ledger.Add(entry);
        return entry;
    }

    /// <summary>The delivery booked for an order (Deliveries.cs), or null while none is.</summary>
    public OrderDeliveryDto? DeliveryOf(ShopOrder order) => BookingOf(order);
}

public static class OrdersApi
{
    public static void MapOrders(this IEndpointRouteBuilder api)
    {
        // An order's dates come as capturedAt and deliveryDate (Core's names) or as orderedAt and expectedDeliveryDate.
        api.ServiceProvider.GetRequiredService<IOptions<Microsoft.AspNetCore.Http.Json.JsonOptions>>().Value
            .SerializerOptions.Converters.Add(new OrderSpellings());
        var signedIn = api.SignedIn();
        signedIn.MapGet("field/shops/{shopId:int}/orders", ShopOrders);
        signedIn.MapGet("field/shops/orders/{id:int}", Detail);
        signedIn.MapPut("field/orders/{id:int}", Edit);
        signedIn.MapPost("field/orders/{id:int}/cancel", Cancel);
        signedIn.MapGet("field/orders/{id:int}/audit", Audit);
        signedIn.MapGet("field/orders", Book);
        signedIn.MapGet("field/returns", Returns);
        signedIn.MapPost("field/returns", RaiseReturn);
        signedIn.MapPost("field/returns/{id:int}/approve", Approve);
        signedIn.MapPost("field/returns/{id:int}/reject", Reject);
    }

    private sealed record OrderWire(Guid ClientRefId, int? ShopId, Guid? ShopClientRefId, DateTime? CapturedAt, DateTime? OrderedAt,
        double? Latitude, double? Longitude, DateTime? DeliveryDate, DateTime? ExpectedDeliveryDate, string? Notes, bool IsGstApplicable,
        List<SyncOrderItemDto>? Items);

    private sealed class OrderSpellings : JsonConverter<SyncOrderDto>
    {
        public override SyncOrderDto Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var o = JsonSerializer.Deserialize<OrderWire>(ref reader, options)!;
            return new(o.ClientRefId, o.ShopId, o.ShopClientRefId, o.CapturedAt ?? o.OrderedAt ?? DateTime.UtcNow, o.Latitude, o.Longitude,
                o.DeliveryDate ?? o.ExpectedDeliveryDate, o.Notes, o.IsGstApplicable, o.Items ?? []);
        }

        public override void Write(Utf8JsonWriter writer, SyncOrderDto value, JsonSerializerOptions options) =>
            throw new NotSupportedException("The server only reads orders.");
    }

    /// <summary>Administrators and managers see and change every order and approve returns; the field, its own orders.</summary>


    private static ShopOrder? OrderOf(Store store, Caller me, int id) =>
        store.Orders.FirstOrDefault(o => o.Id == id && o.TenantId == (me.TenantId ?? 0));

    private static FieldShop ShopOf(Store store, ShopOrder order) => store.Shops.Single(s => s.Id == order.ShopId);

    private static string Describe(FieldOrderStatus status) => status switch
    {
        FieldOrderStatus.Dispatched => "out for delivery",
        _ => status.ToString().ToLowerInvariant(),
    };

    // ---- Taking an order (E19)

    private static SyncItemResult Refused(Guid clientRefId, string message) => new(clientRefId, SyncOutcome.Rejected, null, message);

    /// <summary>
    /// The lines as the shop agreed them, each checked against the catalogue; a pack keeps its product. The rate is
    /// the one the salesman agreed, so it is taken as sent. Gives the refusal instead when a line cannot be taken.
    /// </summary>
    private static (List<ShopOrderItem> Items, string? Refusal) Lines(Store store, int tenant, bool gst,
        IEnumerable<(int? ProductId, int? VariantId, string? Sku, string? Name, string? Label, string? Unit, decimal Quantity,
            decimal Mrp, decimal Price, decimal Discount, decimal GstPercent, bool Flagged)> lines)
    {
        var items = new List<ShopOrderItem>();
        foreach (var l in lines)
        {
            var product = store.Products.FirstOrDefault(p => p.Id == l.ProductId && p.TenantId == tenant && !p.IsDeleted);
            if (l.ProductId is not null && product is null)
                return ([], $"{l.Name} is not in the catalogue.");
            if (l.VariantId is not null && !store.ProductVariants.Any(v => v.Id == l.VariantId && v.ProductId == l.ProductId))
                return ([], $"That pack of {l.Name} is not in the catalogue.");
            if (l.Quantity <= 0 || l.Price <= 0)
                return ([], $"{l.Name} needs a quantity and a rate above zero.");
            // A negative discount is an upcharge.
            if (l.Discount > 100 || l.GstPercent is < 0 or > 100)
                return ([], "A discount is at most 100%, and GST a percentage from 0 to 100.");
            items.Add(new ShopOrderItem
            {
                Id = store.NextId<ShopOrderItem>(), ProductId = l.ProductId, ProductVariantId = l.VariantId, Sku = l.Sku ?? product?.Sku ?? "",
                ProductName = string.IsNullOrWhiteSpace(l.Name) ? product?.Name ?? "" : l.Name.Trim(), VariantLabel = l.Label, Unit = l.Unit,
                Quantity = l.Quantity, Mrp = l.Mrp, SellingPrice = l.Price, DiscountPercent = l.Discount, GstPercent = gst ? l.GstPercent : 0m,
                MandatorySkuFlagged = l.Flagged,
            });
        }
        return items.Count == 0 ? ([], "The order has no lines.") : (items, null);
    }

    /// <summary>The goods leave the shelf as the order is taken, and come back if it is cancelled (an edit does both).</summary>
    private static void PostSale(Store store, ShopOrder order)
    {
        store.StockMovements.RemoveAll(m => m.FieldOrderId == order.Id && m.Kind == StockMovementKind.Sale);
        if (order.Status == FieldOrderStatus.Cancelled)
            return;
        foreach (var item in order.Items.Where(i => i.ProductId is not null))
            store.PostStock(new StockMovement
            {
                TenantId = order.TenantId, ProductId = item.ProductId!.Value, ProductVariantId = item.ProductVariantId,
                Kind = StockMovementKind.Sale, Quantity = item.Quantity, MovementDate = order.PlacedAt.ToIst().Date,
                FieldOrderId = order.Id, RecordedByUserId = order.PlacedByUserId,
            });
    }

    private static void Post(Store store, ShopOrder order, LedgerEntryType type, decimal amount, LedgerReferenceType reference, int id, string notes) =>
        store.PostLedger(new ShopLedgerEntry
        {
            TenantId = order.TenantId, ShopId = order.ShopId, EntryType = type, Amount = amount,
            // An invoice is dated when the order was taken, so a sale synced late ages from its real day.
            EntryDate = type == LedgerEntryType.Invoice ? order.PlacedAt : DateTime.UtcNow,
            ReferenceType = reference, ReferenceId = id, Notes = notes,
        });

    /// <summary>
    /// E19, one order: for an approved, open shop (or one registered in the same push), its lines checked against the
    /// catalogue. It takes the stock off the shelf and puts its invoice on the shop's account. Hold <see cref="Store.Gate"/>.
    /// </summary>
    public static SyncItemResult Take(Store store, Caller me, SyncOrderDto o)
    {
        var tenant = me.TenantId ?? 0;
        var shopId = o.ShopId ?? (o.ShopClientRefId is { } shopRef ? store.Pushed.GetValueOrDefault(("shop", shopRef)) : null);
        if (store.Shops.FirstOrDefault(s => s.Id == shopId && s.TenantId == tenant && !s.IsDeleted) is not { } shop)
            return Refused(o.ClientRefId, "That shop was not found.");
        if (shop.ApprovalStatus != ShopApprovalStatus.Approved || shop.ClosedAt is not null)
            return Refused(o.ClientRefId, $"{shop.ShopName} is not open for orders: it is closed or waiting for approval.");
        var (items, refusal) = Lines(store, tenant, o.IsGstApplicable, (o.Items ?? []).Select(i => (i.ProductId, i.ProductVariantId,
            (string?)i.Sku, (string?)i.ProductName, i.VariantLabel, i.Unit, i.Quantity, i.Mrp, i.SellingPrice, i.DiscountPercent,
            i.GstPercent, i.MandatorySkuFlagged)));
        if (refusal is not null)
            return Refused(o.ClientRefId, refusal);
        var prefix = $"SO-{Ist.Today:yyyy}-";
        var order = new ShopOrder
        {
            Id = store.NextId<ShopOrder>(), TenantId = tenant, ShopId = shop.Id, PlacedByUserId = me.User.Id, CreatedBy = me.User.Id,
            OrderNumber = $"{prefix}{store.Orders.Count(x => x.TenantId == tenant && x.OrderNumber.StartsWith(prefix)) + 1:D4}",
            PlacedAt = o.CapturedAt.ToUniversalTime(), DeliveryDate = o.DeliveryDate?.Date, Notes = string.IsNullOrWhiteSpace(o.Notes) ? null : o.Notes.Trim(),
            Latitude = o.Latitude, Longitude = o.Longitude, Items = items,
        };
        store.Orders.Add(order);
        PostSale(store, order);
        Post(store, order, LedgerEntryType.Invoice, order.TotalAmount, LedgerReferenceType.FieldOrder, order.Id, $"Order {order.OrderNumber}");
        return new SyncItemResult(o.ClientRefId, SyncOutcome.Created, order.Id, null);
    }

    // ---- Reading orders (E28, E29, E32, E34)

    private static ShopOrderListItemDto Item(Store store, ShopOrder o)
    {
        var delivery = store.DeliveryOf(o);
        return new(o.Id, o.OrderNumber, store.BillNumberOf(delivery?.DeliveryId), o.Status, o.PlacedAt, o.DeliveryDate, store.NameOf(o.PlacedByUserId) ?? "", o.SubTotal,
            o.DiscountAmount, o.GstAmount, o.TotalAmount, o.Items.Count, o.Notes, delivery?.ScheduledDate, delivery?.Status,
            delivery?.DeliveryPersonName, o.PlacedByUserId);
    }

    /// <summary>E28. A shop's orders, open ones first and then the delivered and cancelled, newest first, with its standing.</summary>
    private static IResult ShopOrders(int shopId, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            if (store.Shops.FirstOrDefault(s => s.Id == shopId && s.TenantId == (me.TenantId ?? 0) && !s.IsDeleted) is not { } shop)
                return ApiError.Result(404, "That shop was not found.");
            var orders = store.Orders.Where(o => o.ShopId == shop.Id).OrderByDescending(o => o.PlacedAt).ToList();
            return Results.Ok(new ShopOrderHistoryDto(shop.Id, shop.ShopName,
                [.. orders.Where(o => o.IsOpen).Select(o => Item(store, o))], [.. orders.Where(o => !o.IsOpen).Select(o => Item(store, o))],
                orders.Where(o => o.IsOpen).Sum(o => o.TotalAmount), orders.Where(o => o.Status != FieldOrderStatus.Cancelled).Sum(o => o.TotalAmount),
                shop.OwnerName ?? "", shop.Phone, shop.Category, shop.Address ?? shop.City, shop.GstNumber, shop.Latitude, shop.Longitude,
                store.OutstandingOf(shop.Id), shop.CreditLimit));
        }
    }

    /// <summary>E29. One order with its lines, the shop it bills, and its delivery once one is booked.</summary>
    private static IResult Detail(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (OrderOf(store, http.Me(), id) is not { } order)
                return ApiError.Result(404, "That order was not found.");
            var shop = ShopOf(store, order);
            return Results.Ok(new ShopOrderDetailDto(Item(store, order),
                [.. order.Items.Select(i => new ShopOrderLineDto(i.ProductId, i.ProductName, i.VariantLabel!, i.Sku, i.Unit!, i.Quantity,
                    i.SellingPrice, i.DiscountPercent, i.GstPercent, i.LineTotal, i.MandatorySkuFlagged, i.Id))],
                store.DeliveryOf(order), shop.Id, shop.ShopName, shop.Phone, shop.Address ?? shop.City, shop.GstNumber));
        }
    }

    /// <summary>E32. What was changed on an order after it was taken, newest first.</summary>
    private static IResult Audit(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (OrderOf(store, http.Me(), id) is not { } order)
                return ApiError.Result(404, "That order was not found.");
            return Results.Ok(store.OrderAudits.Where(a => a.OrderId == order.Id).OrderByDescending(a => a.Id)
                .Select(a => new ShopOrderAuditDto(a.Id, a.CreatedAt, a.Action, store.NameOf(a.CreatedBy)!, a.StatusAtEdit, a.OldTotalAmount,
                    a.NewTotalAmount, a.ChangeSummary, a.Reason, a.LedgerAdjustmentAmount)).ToList());
        }
    }

    /// <summary>
    /// E34. The order book: the office sees every order, the field its own. One IST day (from/to), or a status tab,
    /// or everything; then a search on shop, order or bill number, who took it, and the beat its shop is on. The
    /// newest 200 are sent; the count and values are of all that match.
    /// </summary>
    private static IResult Book(DateTime? from, DateTime? to, string? filter, string? search, int? placedBy, int? routeId,
        HttpContext http, Store store)
    {
        if (!Enum.TryParse<OrderBookFilter>(filter ?? nameof(OrderBookFilter.All), true, out var tab))
            return ApiError.Result(400, $"There is no order filter called {filter}.");
        var me = http.Me();
        lock (store.Gate)
        {
            var route = store.Routes.FirstOrDefault(r => r.Id == routeId && r.TenantId == (me.TenantId ?? 0));
            var orders = store.Orders.Where(o => o.TenantId == (me.TenantId ?? 0) && (me.IsOffice || o.PlacedByUserId == me.User.Id)
                    && (from is null || o.PlacedAt.ToIst().Date >= from.Value.Date) && (to is null || o.PlacedAt.ToIst().Date <= to.Value.Date)
                    && (placedBy is null || o.PlacedByUserId == placedBy) && (routeId is null || route?.Shops.Any(s => s.ShopId == o.ShopId) == true))
                .Where(o => tab switch
                {
                    OrderBookFilter.Pending or OrderBookFilter.WaitingForDispatch => o.Status is FieldOrderStatus.Placed or FieldOrderStatus.Approved,
                    OrderBookFilter.Dispatched => o.Status == FieldOrderStatus.Dispatched,
                    OrderBookFilter.Delivered => o.Status == FieldOrderStatus.Delivered,
                    OrderBookFilter.NotDelivered => o.IsOpen && store.DeliveryOf(o)?.Status == DeliveryStatus.Failed,
                    OrderBookFilter.Cancelled => o.Status == FieldOrderStatus.Cancelled,
                    _ => true,
                })
                .Select(o => (Order: o, Shop: ShopOf(store, o)))
                .Where(x => string.IsNullOrWhiteSpace(search) || x.Order.OrderNumber.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase)
                    || x.Shop.ShopName.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.Order.PlacedAt).ToList();
            const int take = 200;
            return Results.Ok(new OrderBookDto(
                [.. orders.Take(take).Select(x => (x.Shop, Item: Item(store, x.Order))).Select(x => new OrderBookItemDto(x.Item.Id, x.Shop.Id,
                    x.Shop.ShopName, x.Shop.Address ?? x.Shop.City, x.Item.OrderNumber, x.Item.BillNumber!, x.Item.Status, x.Item.PlacedAt, x.Item.DeliveryDate,
                    x.Item.PlacedByName, x.Item.SubTotal, x.Item.DiscountAmount, x.Item.GstAmount, x.Item.TotalAmount, x.Item.ItemCount,
                    x.Item.Notes, x.Item.ScheduledDate, x.Item.DeliveryStatus, x.Item.DeliveryPersonName, x.Item.PlacedByUserId))],
                orders.Count, orders.Where(x => x.Order.Status != FieldOrderStatus.Cancelled).Sum(x => x.Order.TotalAmount),
                orders.Where(x => x.Order.IsOpen).Sum(x => x.Order.TotalAmount), orders.Count > take));
        }
    }

    // ---- Changing an order (E30, E31)

    /// <summary>
    /// What stops a change to an order: someone else's order in the field, one no longer waiting for dispatch, or one
    /// whose driver has it. Null when it may be changed.
    /// </summary>
    private static IResult? Locked(Store store, Caller me, ShopOrder order, string change)
    {
        if (!me.IsOffice && order.PlacedByUserId != me.User.Id)
            return ApiError.Result(403, $"Only the salesman who took this order, or the office, can {change} it.");
        if (order.Status == FieldOrderStatus.Cancelled)
            return ApiError.Result(409, $"{order.OrderNumber} is already cancelled.");
        if (order.Status is not (FieldOrderStatus.Placed or FieldOrderStatus.Approved))
            return ApiError.Result(409, $"{order.OrderNumber} is {Describe(order.Status)}, so it can no longer be changed.");
        if (store.DeliveryOf(order) is { } delivery && (change == "cancel" || delivery.Status != DeliveryStatus.Pending))
            return ApiError.Result(409, change == "cancel"
                ? $"A delivery is booked for {order.OrderNumber}; take it off the run before cancelling."
                : $"The driver has {order.OrderNumber} already, so it can no longer be changed.");
        return null;
    }

    /// <summary>
    /// E30. The order's lines, delivery day and notes replaced while it waits for dispatch. The shop is charged or
    /// credited the difference, the stock follows the new lines, and the change is written to the order's history.
    /// </summary>
    private static IResult Edit(int id, UpdateShopOrderRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            if (OrderOf(store, me, id) is not { } order)
                return ApiError.Result(404, "That order was not found.");
            if (Locked(store, me, order, "change") is { } locked)
                return locked;
            // The editor does not carry a line's pack or MRP back, so a line it kept keeps them.
            ShopOrderItem? Was(UpdateShopOrderLineRequest l) => order.Items.FirstOrDefault(i => i.ProductId == l.ProductId && i.Sku == l.Sku);
            var (items, refusal) = Lines(store, order.TenantId, req.IsGstApplicable, (req.Items ?? []).Select(l => (l.ProductId,
                l.ProductVariantId ?? Was(l)?.ProductVariantId, l.Sku, l.ProductName, l.VariantLabel, (string?)l.Unit, l.Quantity,
                l.Mrp > 0 ? l.Mrp : Was(l)?.Mrp ?? 0m, l.SellingPrice, l.DiscountPercent, l.GstPercent, Was(l)?.MandatorySkuFlagged ?? false)));
            if (refusal is not null)
                return ApiError.Result(400, refusal);
            var old = order.TotalAmount;
            string Key(ShopOrderItem i) => i.VariantLabel is null ? i.ProductName : $"{i.ProductName} · {i.VariantLabel}";
            var changes = order.Items.Select(Key).Union(items.Select(Key)).Select(k =>
                (k, Was: order.Items.Where(i => Key(i) == k).Sum(i => i.Quantity), Now: items.Where(i => Key(i) == k).Sum(i => i.Quantity)))
                .Where(c => c.Was != c.Now)
                .Select(c => c.Was == 0 ? $"added {c.k} × {c.Now:0.##}" : c.Now == 0 ? $"removed {c.k}" : $"{c.k} {c.Was:0.##} → {c.Now:0.##}")
                .ToList();
            (order.Items, order.DeliveryDate, order.Notes, order.UpdatedAt, order.UpdatedBy) =
                (items, req.DeliveryDate?.Date, string.IsNullOrWhiteSpace(req.Notes) ? null : req.Notes.Trim(), DateTime.UtcNow, me.User.Id);
            var audit = new ShopOrderAudit
            {
                Id = store.NextId<ShopOrderAudit>(), OrderId = order.Id, Action = "Edited", StatusAtEdit = order.Status, CreatedBy = me.User.Id,
                OldTotalAmount = old, NewTotalAmount = order.TotalAmount, Reason = string.IsNullOrWhiteSpace(req.Reason) ? null : req.Reason.Trim(),
                ChangeSummary = changes.Count == 0 ? "Delivery day or notes" : string.Join("; ", changes),
                LedgerAdjustmentAmount = order.TotalAmount == old ? null : order.TotalAmount - old,
            };
            store.OrderAudits.Add(audit);
            PostSale(store, order);
            if (audit.LedgerAdjustmentAmount is { } difference)
                Post(store, order, LedgerEntryType.Adjustment, difference, LedgerReferenceType.FieldOrderEdit, audit.Id, $"Order {order.OrderNumber} changed");
            return Results.Ok(new UpdateShopOrderResult(true, $"{order.OrderNumber} saved: total {old:N2} → {order.TotalAmount:N2}.",
                old, order.TotalAmount, audit.LedgerAdjustmentAmount, audit.Id));
        }
    }

    /// <summary>
    /// E31. Pulls an order back, with the reason the shopkeeper will be told: while it waits for dispatch with no
    /// delivery booked, and from the field only on the day it was taken (after that the office does it). The stock
    /// goes back on the shelf and the shop is credited the order's amount.
    /// </summary>
    private static IResult Cancel(int id, CancelShopOrderRequest req, HttpContext http, Store store)
    {
        if (string.IsNullOrWhiteSpace(req?.Reason))
            return ApiError.Result(400, "Say why the order is being cancelled.");
        var me = http.Me();
        lock (store.Gate)
        {
            if (OrderOf(store, me, id) is not { } order)
                return ApiError.Result(404, "That order was not found.");
            if (Locked(store, me, order, "cancel") is { } locked)
                return locked;
            if (!me.IsOffice && order.PlacedAt.ToIst().Date < Ist.Today)
                return ApiError.Result(409, $"{order.OrderNumber} was taken on an earlier day; ask the office to cancel it.");
            var amount = order.TotalAmount;
            var audit = new ShopOrderAudit
            {
                Id = store.NextId<ShopOrderAudit>(), OrderId = order.Id, Action = "Cancelled", StatusAtEdit = order.Status, CreatedBy = me.User.Id,
                OldTotalAmount = amount, NewTotalAmount = 0m, Reason = req.Reason.Trim(), LedgerAdjustmentAmount = -amount,
            };
            store.OrderAudits.Add(audit);
            (order.Status, order.CancellationReason, order.UpdatedAt, order.UpdatedBy) = (FieldOrderStatus.Cancelled, audit.Reason, DateTime.UtcNow, me.User.Id);
            PostSale(store, order);
            Post(store, order, LedgerEntryType.Adjustment, -amount, LedgerReferenceType.FieldOrder, order.Id, $"Order {order.OrderNumber} cancelled: {audit.Reason}");
            return Results.Ok(new CancelShopOrderResult(true, $"{order.OrderNumber} cancelled.", CancelOrderOutcome.Ok));
        }
    }

    // ---- Returns (E50-E53)

    /// <summary>E51 as the phone sends it (<c>clientKey</c>, <c>orderId</c>, <c>returnDate</c>, <c>lines</c>) or in Core's names.</summary>
    private sealed record ReturnBody(Guid? ClientKey, Guid? ClientRefId, int ShopId, int? OrderId, int? FieldOrderId, DateTime? ReturnDate,
        DateTime? ReturnedAt, string? Notes, List<ReturnLineBody>? Lines, List<ReturnLineBody>? Items);

    private sealed record ReturnLineBody(int? ProductId, string? Sku, string? ProductName, decimal Quantity, bool IsResaleable,
        int? ReturnType, int? ReasonId, int? ReturnReasonId);

    private static ReturnNoteDto Dto(Store store, ReturnNote r)
    {
        var shop = store.Shops.Single(s => s.Id == r.ShopId);
        var names = r.Items.Select(i => i.ReasonName).Distinct().ToList();
        return new(r.Id, shop.Id, shop.ShopName, r.DeliveryId, null, r.FieldOrderId,
            store.Orders.FirstOrDefault(o => o.Id == r.FieldOrderId)?.OrderNumber, shop.Phone, r.Reason, r.Status, r.TotalAmount, r.ReturnedAt,
            r.Notes, store.NameOf(r.ApprovedByUserId), r.ApprovedAt, r.RejectionReason,
            [.. r.Items.Select(i => new ReturnLineDto(i.Id, i.ProductId, i.Sku!, i.ProductName, i.Quantity, i.UnitPrice, i.LineTotal, i.Reason,
                i.IsResaleable, i.ReturnReasonId, i.ReasonName))],
            names.Count == 1 ? names[0] : string.Join(", ", names), r.RaisedAtDelivery);
    }

    /// <summary>E50. The returns book, newest first: every return for the office, a salesman's own for him.</summary>
    private static IResult Returns(ReturnStatus? status, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
            return Results.Ok(store.ReturnNotes.Where(r => r.TenantId == (me.TenantId ?? 0) && (status is null || r.Status == status)
                    && (me.IsOffice || r.CreatedBy == me.User.Id))
                .OrderByDescending(r => r.ReturnedAt).Select(r => Dto(store, r)).ToList());
    }

    /// <summary>
    /// E51. Goods coming back against an order, for one reason: each line is one of the order's, for no more than is
    /// left of it after earlier returns, and is credited at what the shop was billed for it. It waits for a manager:
    /// no stock or credit moves yet. A resent <c>clientKey</c> answers the return it made.
    /// </summary>
    private static IResult RaiseReturn(ReturnBody req, HttpContext http, Store store)
    {
        var me = http.Me();
        var key = req.ClientKey ?? req.ClientRefId;
        lock (store.Gate)
        {
            if (key is not null && store.ReturnNotes.FirstOrDefault(r => r.ClientRefId == key) is { } same)
                return Results.Ok(Dto(store, same));
            if (OrderOf(store, me, req.OrderId ?? req.FieldOrderId ?? 0) is not { } order || order.ShopId != req.ShopId)
                return ApiError.Result(404, "A return is raised against one of the shop's orders, and that order was not found.");
            if (order.Status == FieldOrderStatus.Cancelled)
                return ApiError.Result(409, $"{order.OrderNumber} was cancelled, so there is nothing to return against it.");
            var lines = req.Lines ?? req.Items ?? [];
            var reasonId = lines.Select(l => l.ReturnType ?? l.ReturnReasonId ?? l.ReasonId).FirstOrDefault();
            if (store.ReturnReasonsOf(order.TenantId).FirstOrDefault(r => r.Id == reasonId && r.IsActive) is not { } reason)
                return ApiError.Result(400, "Pick why these are coming back.");
            if (lines.Count == 0 || lines.Any(l => l.Quantity <= 0))
                return ApiError.Result(400, "Enter a quantity on each line coming back.");
            var note = new ReturnNote
            {
                Id = store.NextId<ReturnNote>(), TenantId = order.TenantId, ShopId = order.ShopId, FieldOrderId = order.Id, Reason = reason.LegacyReason,
                ReturnedAt = (req.ReturnDate ?? req.ReturnedAt ?? DateTime.UtcNow).ToUniversalTime(), ClientRefId = key, CreatedBy = me.User.Id,
                Notes = string.IsNullOrWhiteSpace(req.Notes) ? null : req.Notes.Trim(),
            };
            foreach (var l in lines)
            {
                if (order.Items.FirstOrDefault(i => i.ProductId == l.ProductId && (l.Sku is null || i.Sku == l.Sku)) is not { } item)
                    return ApiError.Result(400, $"{l.ProductName} is not on {order.OrderNumber}.");
                var left = item.Quantity - store.ReturnNotes.Where(r => r.Status != ReturnStatus.Rejected).SelectMany(r => r.Items)
                    .Concat(note.Items).Where(i => i.FieldOrderItemId == item.Id).Sum(i => i.Quantity);
                if (l.Quantity > left)
                    return ApiError.Result(400, $"{item.ProductName}: {l.Quantity:0.##} is more than the {left:0.##} left to return on {order.OrderNumber}.");
                var unit = Math.Round(item.LineTotal / item.Quantity, 2);
                note.Items.Add(new ReturnNoteItem
                {
                    Id = store.NextId<ReturnNoteItem>(), TenantId = order.TenantId, ReturnNoteId = note.Id, ProductId = item.ProductId, Sku = item.Sku,
                    FieldOrderItemId = item.Id, ProductName = item.VariantLabel is null ? item.ProductName : $"{item.ProductName} · {item.VariantLabel}",
                    Quantity = l.Quantity, UnitPrice = unit, LineTotal = Math.Round(l.Quantity * unit, 2), Reason = reason.LegacyReason,
                    ReturnReasonId = reason.Id, ReasonName = reason.Name, IsResaleable = l.IsResaleable,
                });
            }
            note.TotalAmount = note.Items.Sum(i => i.LineTotal);
            store.ReturnNotes.Add(note);
            return Results.Ok(Dto(store, note));
        }
    }

    /// <summary>A pending return the office may decide on, or why not.</summary>
    private static (ReturnNote? Note, IResult? Refused) Pending(Store store, Caller me, int id)
    {
        if (!me.IsOffice)
            return (null, ApiError.Result(403, "Only a manager or an administrator can approve or reject a return."));
        if (store.ReturnNotes.FirstOrDefault(r => r.Id == id && r.TenantId == (me.TenantId ?? 0)) is not { } note)
            return (null, ApiError.Result(404, "That return was not found."));
        return note.Status == ReturnStatus.Pending ? (note, null)
            : (null, ApiError.Result(409, $"Return #{note.Id} is already {note.Status.ToString().ToLowerInvariant()}."));
    }

    /// <summary>
    /// E52. The shop is credited what it was billed for the goods and the resaleable goods go back on the shelf, unless
    /// they came back at the door: the drop took them off the bill and put them on the shelf then.
    /// </summary>
    private static IResult Approve(int id, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            var (note, refused) = Pending(store, me, id);
            if (note is null)
                return refused!;
            (note.Status, note.ApprovedByUserId, note.ApprovedAt) = (ReturnStatus.Approved, me.User.Id, DateTime.UtcNow);
            foreach (var item in note.Items.Where(i => i.IsResaleable && i.ProductId is not null && !note.RaisedAtDelivery))
                store.PostStock(new StockMovement
                {
                    TenantId = note.TenantId, ProductId = item.ProductId!.Value, Kind = StockMovementKind.Return, Quantity = item.Quantity,
                    ProductVariantId = store.Orders.SelectMany(o => o.Items).FirstOrDefault(i => i.Id == item.FieldOrderItemId)?.ProductVariantId,
                    MovementDate = Ist.Today, ReturnNoteId = note.Id, RecordedByUserId = me.User.Id,
                });
            if (!note.RaisedAtDelivery)
                store.PostLedger(new ShopLedgerEntry
                {
                    TenantId = note.TenantId, ShopId = note.ShopId, EntryType = LedgerEntryType.CreditNote, Amount = -note.TotalAmount,
                    EntryDate = DateTime.UtcNow, ReferenceType = LedgerReferenceType.ReturnNote, ReferenceId = note.Id, Notes = $"Return #{note.Id}",
                });
            return Results.Ok(Dto(store, note));
        }
    }

    /// <summary>E53. Turned down, with the reason; nothing moves.</summary>
    private static IResult Reject(int id, RejectReturnRequest req, HttpContext http, Store store)
    {
        if (string.IsNullOrWhiteSpace(req?.Reason))
            return ApiError.Result(400, "Say why the return is rejected.");
        var me = http.Me();
        lock (store.Gate)
        {
            var (note, refused) = Pending(store, me, id);
            if (note is null)
                return refused!;
            (note.Status, note.RejectionReason, note.ApprovedByUserId, note.ApprovedAt) = (ReturnStatus.Rejected, req.Reason.Trim(), me.User.Id, DateTime.UtcNow);
            return Results.Ok(Dto(store, note));
        }
    }
}
