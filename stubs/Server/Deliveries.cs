// Stand-in for the SalesPortal REST API: deliveries booked for a day, driver and van, the board, the planner's waiting orders, the round, drops completed from the sync push and corrected (contract E18-E19 deliveries, E33, E35-E38, §22.1).
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using static SalesPortal.Server.Input;

namespace SalesPortal.Server;

/// <summary>
/// A drop: one order taken to its shop on a day, by a delivery person in a van (Core's <see cref="Delivery"/>). What
/// came back at the door is the drop's door return note, the money taken there is the shop's door receipts naming the
/// drop, and <see cref="CreditBooked"/> is what the shop was let keep owing.
/// </summary>
public sealed class OrderDelivery : Delivery
{
    /// <summary>The bill the goods go out with, numbered as the drop is booked.</summary>
    public string BillNumber { get; set; } = "";
    public decimal CreditBooked { get; set; }
    public bool IsOpen => Status is DeliveryStatus.Pending or DeliveryStatus.OutForDelivery;
    /// <summary>Delivered in full or in part; a failed drop may be booked again.</summary>
    public bool IsDone => Status is DeliveryStatus.Delivered or DeliveryStatus.PartiallyDelivered;
}

public sealed partial class Store
{
    /// <summary>Every drop booked, one per order: booking the order again moves it.</summary>
    public List<OrderDelivery> Deliveries { get; } = [];

    public OrderDelivery? DeliveryOfOrder(int orderId) => Deliveries.FirstOrDefault(d => d.FieldOrderId == orderId && !d.IsDeleted);

    /// <summary>What came back at a drop's door, waiting for the office or decided by it.</summary>
    public ReturnNote? DoorReturnOf(OrderDelivery d) => ReturnNotes.FirstOrDefault(n => n.DeliveryId == d.Id && n.RaisedAtDelivery);

    /// <summary>The money taken at a drop's door, as it stands (reversed receipts left out).</summary>
    public List<ShopReceipt> DoorReceiptsOf(OrderDelivery d) =>
        [.. Receipts.Where(r => r.DeliveryId == d.Id && r.Source == CollectionSource.Door && !r.IsVoided)];

    public static bool IsDeliveryOffice(UserAccount user) =>
        user.Role is UserRole.SuperAdmin or UserRole.TenantAdmin or UserRole.Manager or UserRole.Accountant;

    /// <summary>
    /// Why <paramref name="who"/> may not correct a drop, or null when they may: a drop delivered in full or in part,
    /// by the person who made it or the office, within the day its door receipts can still be reversed.
    /// </summary>
    public string? CorrectionRefusal(OrderDelivery d, UserAccount who) =>
        !d.IsDone ? "Only a delivered drop can be corrected."
        : !IsDeliveryOffice(who) && d.DeliveryPersonUserId != who.Id ? "Only the office or the person who made this drop can correct it."
        : DateTime.UtcNow - (d.SyncedAt ?? d.CreatedAt) > VoidWindow ? "A drop can be corrected only within 24 hours of recording it."
        : null;

    /// <summary>
    /// A drop as everyone reads it: the order's lines with what came back, what the shop is billed (nothing when the
    /// drop failed), what was taken at the door and at the office, credit booked, and what is still owed on its bill.
    /// Hold <see cref="Gate"/>.
    /// </summary>
    public CompletedDropDetailDto DropOf(OrderDelivery d, UserAccount viewer)
    {
        var order = Orders.Single(o => o.Id == d.FieldOrderId);
        var shop = Shops.Single(s => s.Id == order.ShopId);
        var door = DoorReturnOf(d);
        var returned = door?.Items.Sum(i => i.LineTotal) ?? 0m;
        var receipts = DoorReceiptsOf(d);
        var refusal = CorrectionRefusal(d, viewer);
        DropLineDto Line(ShopOrderItem item)
        {
            var back = door?.Items.Where(i => i.FieldOrderItemId == item.Id).ToList() ?? [];
            return new(item.Id, item.ProductName, item.VariantLabel, item.Quantity, item.LineTotal, back.Sum(i => i.Quantity),
                back.FirstOrDefault()?.ReturnReasonId, back.FirstOrDefault()?.ReasonName, back.FirstOrDefault()?.IsResaleable ?? false);
        }
        return new(d.Id, order.Id, shop.Id, shop.ShopName, shop.Address ?? shop.City, d.BillNumber, order.OrderNumber, d.Status, d.DeliveredAt,
            order.TotalAmount, returned, d.Status == DeliveryStatus.Failed ? 0m : order.TotalAmount - returned, receipts.Sum(r => r.Amount),
            d.CreditBooked, Receipts.Where(r => r.DeliveryId == d.Id && r.Source == CollectionSource.Office && !r.IsVoided).Sum(r => r.Amount),
            ReturnNotes.Where(n => n.FieldOrderId == order.Id && !n.RaisedAtDelivery && n.Status == ReturnStatus.Approved).Sum(n => n.TotalAmount),
            BillsOf(shop.Id).FirstOrDefault(b => b.Order == order)?.Outstanding ?? 0m, door?.Status, refusal is null, refusal,
            [.. order.Items.Select(Line)],
            [.. receipts.Select(r => new DropPaymentDto(r.Mode, r.Amount, r.ReferenceNumber)),
                .. d.CreditBooked > 0 ? [new DropPaymentDto(PaymentMode.Credit, d.CreditBooked, null)] : Array.Empty<DropPaymentDto>()],
            NameOf(d.DeliveryPersonUserId));
    }

    /// <summary>An order's drop as the order pages show it (the body of <see cref="DeliveryOf"/>).</summary>
    private OrderDeliveryDto? BookingOf(ShopOrder order) => DeliveryOfOrder(order.Id) is not { } d ? null
        : new(d.Id, d.ScheduledDate, d.Status, d.DeliveryPersonUserId, NameOf(d.DeliveryPersonUserId),
            Vehicles.FirstOrDefault(v => v.Id == d.VehicleId)?.RegistrationNumber, d.ScheduleNote, d.ScheduleNoteAt, NameOf(d.ScheduleNoteByUserId),
            [.. DoorReceiptsOf(d).Select(r => new DeliveryCollectionDto(r.Mode, r.Amount, r.ReferenceNumber, r.ReceivedAt))], d.FailureReason);

    /// <summary>A delivery person's drops, every day's: the phone picks the day (the body of <see cref="DeliveriesFor"/>).</summary>
    private List<SyncDeliveryDto> RoundOf(UserAccount user) =>
        [.. Deliveries.Where(d => d.DeliveryPersonUserId == user.Id && d.TenantId == user.TenantId && !d.IsDeleted && d.Status != DeliveryStatus.Cancelled)
            .OrderBy(d => d.ScheduledDate).ThenBy(d => d.Id).Select(d =>
            {
                var order = Orders.Single(o => o.Id == d.FieldOrderId);
                var shop = Shops.Single(s => s.Id == order.ShopId);
                var drop = DropOf(d, user);
                return new SyncDeliveryDto(d.Id, d.ScheduledDate, d.Status, shop.Id, shop.ShopName, shop.Phone, shop.Address ?? shop.City,
                    shop.Latitude, shop.Longitude, d.BillNumber, order.OrderNumber, drop.Billed, drop.Collected,
                    Vehicles.FirstOrDefault(v => v.Id == d.VehicleId)?.RegistrationNumber,
                    [.. order.Items.Select(i => new SyncDeliveryLineDto(i.ProductName, i.Sku, i.Quantity, i.LineTotal, i.Id, i.ProductId, i.VariantLabel))]);
            })];
}

public static class DeliveriesApi
{
    public static void MapDeliveries(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("field/deliveries/board", Board);
        signedIn.MapGet("field/deliveries/undelivered", Undelivered);
        signedIn.MapPost("field/deliveries/schedule", Schedule);
        signedIn.MapGet("field/my-deliveries/completed", Completed);
        signedIn.MapGet("field/my-deliveries/{id:int}", Detail);
        signedIn.MapPost("field/my-deliveries/{id:int}/correct", Correct);
        signedIn.MapGet("field/orders/{id:int}/delivery", OrderDrop);
    }

    private static string Describe(DeliveryStatus status) => status switch
    {
        DeliveryStatus.PartiallyDelivered => "part delivered",
        DeliveryStatus.Failed => "not delivered",
        _ => status.ToString().ToLowerInvariant(),
    };

    /// <summary>A drop of the caller's tenant that the caller may see: the office sees every drop, a delivery person their own.</summary>
    private static (OrderDelivery? Drop, IResult? Refused) Find(Store store, Caller me, int id)
    {
        if (store.Deliveries.FirstOrDefault(d => d.Id == id && d.TenantId == (me.TenantId ?? 0) && !d.IsDeleted) is not { } d)
            return (null, ApiError.Result(404, "That delivery was not found."));
        return Store.IsDeliveryOffice(me.User) || d.DeliveryPersonUserId == me.User.Id ? (d, null)
            : (null, ApiError.Result(403, "This drop is on someone else's round."));
    }

    /// <summary>An entry on the order's own bill: a drop changes what the shop is billed for the order, not a new bill.</summary>
    private static void Rebill(Store store, ShopOrder order, decimal amount, string notes) =>
        store.PostLedger(new ShopLedgerEntry
        {
            TenantId = order.TenantId, ShopId = order.ShopId, EntryType = LedgerEntryType.Adjustment, Amount = amount, EntryDate = DateTime.UtcNow,
            ReferenceType = LedgerReferenceType.FieldOrder, ReferenceId = order.Id, Notes = notes,
        });

    // ---- The office's view (E37, §22.1 planner, E38)

    /// <summary>E37. The day's drops for the office, by delivery person and shop, each with its money and returns.</summary>
    private static IResult Board(DateTime? date, HttpContext http, Store store)
    {
        var me = http.Me();
        if (!Store.IsDeliveryOffice(me.User))
            return ApiError.Result(403, "The delivery board is the office's.");
        var day = (date ?? Ist.Today).Date;
        lock (store.Gate)
            return Results.Ok(store.Deliveries.Where(d => d.TenantId == (me.TenantId ?? 0) && !d.IsDeleted && d.ScheduledDate.Date == day)
                .Select(d => (Delivery: d, Drop: store.DropOf(d, me.User)))
                .OrderBy(x => x.Drop.DeliveryPersonName ?? "~").ThenBy(x => x.Drop.ShopName)
                .Select(x => new DeliveryBoardItemDto(x.Delivery.Id, x.Drop.FieldOrderId, x.Drop.ShopId, x.Delivery.ScheduledDate, x.Delivery.Status,
                    x.Drop.ShopName, store.Shops.Single(s => s.Id == x.Drop.ShopId).Phone, x.Drop.BillNumber, x.Drop.DeliveryPersonName,
                    store.Vehicles.FirstOrDefault(v => v.Id == x.Delivery.VehicleId)?.RegistrationNumber,
                    x.Delivery.Status == DeliveryStatus.Failed ? 0m : x.Drop.OrderTotal, x.Drop.Collected, x.Drop.OfficeCollected,
                    x.Drop.ReturnedValue + x.Drop.CreditedReturns,
                    store.ReturnNotes.Count(n => n.FieldOrderId == x.Drop.FieldOrderId && n.Status == ReturnStatus.Pending), x.Delivery.FailureReason))
                .ToList());
    }

    /// <summary>The planner's list: open orders with no drop booked, or whose drop failed and waits to go again.</summary>
    private static IResult Undelivered(HttpContext http, Store store)
    {
        var me = http.Me();
        if (!Store.IsDeliveryOffice(me.User))
            return ApiError.Result(403, "Only the office plans deliveries.");
        lock (store.Gate)
            return Results.Ok(store.Orders.Where(o => o.TenantId == (me.TenantId ?? 0) && o.Status is FieldOrderStatus.Placed or FieldOrderStatus.Approved
                    && store.DeliveryOfOrder(o.Id)?.Status is null or DeliveryStatus.Failed)
                .OrderBy(o => o.PlacedAt).Select(o =>
                {
                    var shop = store.Shops.Single(s => s.Id == o.ShopId);
                    return new DeliverableOrderDto(o.Id, o.OrderNumber, shop.Id, shop.ShopName, shop.Phone, shop.Address ?? shop.City, o.TotalAmount,
                        o.DeliveryDate, o.PlacedAt, o.Items.Count);
                }).ToList());
    }

    /// <summary>
    /// E38. Books orders on one day's run, with a delivery person and a van (the person's own when none is named), or
    /// moves the drop already booked; a drop that failed goes back on the run and its bill with it. What cannot be
    /// booked is refused by name in a 200, the rest is booked.
    /// </summary>
    private static IResult Schedule(ScheduleDeliveriesRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        if (!Store.IsDeliveryOffice(me.User))
            return ApiError.Result(403, "Only the office books deliveries.");
        var tenant = me.TenantId ?? 0;
        static IResult Refuse(string why) => Results.Ok(new ScheduleDeliveriesResultDto(0, 0, [why]));
        if (req?.FieldOrderIds is not { Count: > 0 })
            return Refuse("Pick the orders to book.");
        if (req.ScheduledDate.Date < Ist.Today)
            return Refuse("A delivery cannot be booked for a day gone by.");
        lock (store.Gate)
        {
            if (req.DeliveryPersonUserId is { } driver && !store.Users.Any(u => u.Id == driver && u.TenantId == tenant && !u.IsDeleted && u.IsActive
                    && u.Role == UserRole.DeliveryPerson))
                return Refuse("That delivery person was not found, or is switched off.");
            var vehicles = store.Vehicles.Where(v => v.TenantId == tenant && !v.IsDeleted && v.IsActive).ToList();
            var vehicle = req.VehicleId is { } vehicleId ? vehicles.FirstOrDefault(v => v.Id == vehicleId)
                : vehicles.FirstOrDefault(v => req.DeliveryPersonUserId is not null && v.AssignedUserId == req.DeliveryPersonUserId);
            if (req.VehicleId is not null && vehicle is null)
                return Refuse("That vehicle was not found, or has left the fleet.");
            var (created, updated, refused, note) = (0, 0, new List<string>(), Clean(req.Note));
            foreach (var id in req.FieldOrderIds.Distinct())
            {
                var order = store.Orders.FirstOrDefault(o => o.Id == id && o.TenantId == tenant);
                var drop = order is null ? null : store.DeliveryOfOrder(order.Id);
                if (order is null || order.Status == FieldOrderStatus.Cancelled || order.Status == FieldOrderStatus.Delivered || drop?.IsDone == true)
                {
                    refused.Add(order is null ? $"Order #{id} was not found."
                        : order.Status == FieldOrderStatus.Cancelled ? $"{order.OrderNumber} was cancelled."
                        : $"{order.OrderNumber} was delivered already, so its drop can no longer be moved.");
                    continue;
                }
                if (drop is null)
                {
                    var prefix = $"INV-{Ist.Today:yyyy}-";
                    drop = new OrderDelivery
                    {
                        Id = store.NextId<OrderDelivery>(), TenantId = tenant, FieldOrderId = order.Id, ShopId = order.ShopId, CreatedBy = me.User.Id,
                        BillNumber = $"{prefix}{store.Deliveries.Count(d => d.TenantId == tenant && d.BillNumber.StartsWith(prefix)) + 1:D4}",
                    };
                    store.Deliveries.Add(drop);
                    created++;
                }
                else
                {
                    if (drop.Status == DeliveryStatus.Failed)
                    {
                        Rebill(store, order, order.TotalAmount, $"Order {order.OrderNumber} back on the run");
                        (drop.Status, drop.FailureReason) = (DeliveryStatus.Pending, null);
                    }
                    (drop.UpdatedAt, drop.UpdatedBy) = (DateTime.UtcNow, me.User.Id);
                    updated++;
                }
                (drop.ScheduledDate, drop.DeliveryPersonUserId, drop.VehicleId) = (req.ScheduledDate.Date, req.DeliveryPersonUserId, vehicle?.Id);
                if (note is not null)
                    (drop.ScheduleNote, drop.ScheduleNoteAt, drop.ScheduleNoteByUserId) = (note, DateTime.UtcNow, me.User.Id);
            }
            return Results.Ok(new ScheduleDeliveriesResultDto(created, updated, refused));
        }
    }

    // ---- Drops (E33, E35, E36)

    /// <summary>E35. The drops delivered on an IST day, newest first: the office's all, a delivery person's their own.</summary>
    private static IResult Completed(DateTime? date, HttpContext http, Store store)
    {
        var me = http.Me();
        var day = (date ?? Ist.Today).Date;
        lock (store.Gate)
            return Results.Ok(store.Deliveries.Where(d => d.TenantId == (me.TenantId ?? 0) && !d.IsDeleted && d.IsDone
                    && d.DeliveredAt?.ToIst().Date == day && (Store.IsDeliveryOffice(me.User) || d.DeliveryPersonUserId == me.User.Id))
                .OrderByDescending(d => d.DeliveredAt).Select(d =>
                {
                    var drop = store.DropOf(d, me.User);
                    return new CompletedDropDto(d.Id, drop.FieldOrderId, drop.ShopName, store.Shops.Single(s => s.Id == drop.ShopId).Phone,
                        drop.ShopAddress, drop.BillNumber, drop.OrderNumber, d.Status, d.DeliveredAt, drop.Billed, drop.ReturnedValue, drop.Collected,
                        drop.StillOwed, drop.DeliveryPersonName);
                }).ToList());
    }

    /// <summary>E36. One drop, open or done.</summary>
    private static IResult Detail(int id, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            var (drop, refused) = Find(store, me, id);
            return drop is null ? refused! : Results.Ok(store.DropOf(drop, me.User));
        }
    }

    /// <summary>E33. What happened at the door for an order, once its drop is delivered.</summary>
    private static IResult OrderDrop(int id, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            if (store.Orders.FirstOrDefault(o => o.Id == id && o.TenantId == (me.TenantId ?? 0)) is not { } order)
                return ApiError.Result(404, "That order was not found.");
            return store.DeliveryOfOrder(order.Id) is { IsDone: true } drop ? Results.Ok(store.DropOf(drop, me.User))
                : ApiError.Result(404, $"{order.OrderNumber} has not been delivered yet.");
        }
    }

    // ---- Completing a drop (E19) and correcting it

    /// <summary>
    /// What came back at the door, as return note lines: each one of the order's lines, no more than went out, for an
    /// active reason, valued at what the shop was billed for it; not everything (that is a failed drop). Or why not.
    /// </summary>
    private static (List<ReturnNoteItem> Items, string? Refusal) DoorLines(Store store, ShopOrder order, IEnumerable<SyncDeliveryReturnLineDto> lines)
    {
        var items = new List<ReturnNoteItem>();
        foreach (var l in lines)
        {
            if (order.Items.FirstOrDefault(i => i.Id == l.FieldOrderItemId) is not { } item)
                return ([], $"A line coming back is not on {order.OrderNumber}.");
            if (store.ReturnReasonsOf(order.TenantId).FirstOrDefault(r => r.Id == l.ReturnReasonId && r.IsActive) is not { } reason)
                return ([], $"Pick why {item.ProductName} is coming back.");
            var back = items.Where(i => i.FieldOrderItemId == item.Id).Sum(i => i.Quantity) + l.Quantity;
            if (l.Quantity <= 0)
                return ([], $"{item.ProductName}: enter how many came back.");
            if (back > item.Quantity)
                return ([], $"{item.ProductName}: {back:0.##} coming back, but {item.Quantity:0.##} went out.");
            items.Add(new ReturnNoteItem
            {
                TenantId = order.TenantId, ProductId = item.ProductId, Sku = item.Sku, FieldOrderItemId = item.Id, Quantity = l.Quantity,
                ProductName = item.VariantLabel is null ? item.ProductName : $"{item.ProductName} · {item.VariantLabel}",
                UnitPrice = Math.Round(item.LineTotal / item.Quantity, 2), LineTotal = Math.Round(item.LineTotal * l.Quantity / item.Quantity, 2),
                Reason = reason.LegacyReason, ReturnReasonId = reason.Id, ReasonName = reason.Name, IsResaleable = l.IsResaleable,
            });
        }
        return items.Count > 0 && order.Items.All(i => items.Where(x => x.FieldOrderItemId == i.Id).Sum(x => x.Quantity) >= i.Quantity)
            ? ([], "Everything came back: record the drop as not delivered.") : (items, null);
    }

    /// <summary>The money as one list: what was taken, by mode, amount and reference, and the credit booked as one figure.</summary>
    private static (List<(PaymentMode Mode, decimal Amount, string? Reference)> Taken, decimal Credit, string? Refusal) Money(
        IEnumerable<(PaymentMode Mode, decimal Amount, string? Reference)> payments)
    {
        var all = payments.ToList();
        var refusal = all.Any(p => p.Amount <= 0) ? "Each payment needs an amount above zero."
            : all.Any(p => p.Mode is not (PaymentMode.Cash or PaymentMode.Upi or PaymentMode.Online or PaymentMode.Cheque or PaymentMode.Credit))
                ? "A payment is cash, UPI, a bank transfer, a cheque or credit." : null;
        return ([.. all.Where(p => p.Mode != PaymentMode.Credit).Select(p => (p.Mode, p.Amount, Reference: Clean(p.Reference)))
            .OrderBy(p => p.Mode).ThenBy(p => p.Amount).ThenBy(p => p.Reference)], all.Where(p => p.Mode == PaymentMode.Credit).Sum(p => p.Amount), refusal);
    }

    /// <summary>
    /// Puts what came back on the drop's door return note (made, replaced, or dropped when nothing came back), the
    /// goods sold again back on the shelf at once, and the change in their value on the order's bill.
    /// </summary>
    private static void PutBack(Store store, Caller me, OrderDelivery d, ShopOrder order, List<ReturnNoteItem> items, Guid? clientRefId)
    {
        var note = store.DoorReturnOf(d);
        var before = note?.TotalAmount ?? 0m;
        if (note is not null)
        {
            store.StockMovements.RemoveAll(m => m.ReturnNoteId == note.Id);
            if (items.Count == 0)
                store.ReturnNotes.Remove(note);
        }
        if (items.Count > 0)
        {
            if (note is null)
            {
                note = new ReturnNote
                {
                    Id = store.NextId<ReturnNote>(), TenantId = order.TenantId, ShopId = order.ShopId, DeliveryId = d.Id, FieldOrderId = order.Id,
                    RaisedAtDelivery = true, ReturnedAt = DateTime.UtcNow, ClientRefId = clientRefId, CreatedBy = me.User.Id,
                    Notes = $"Came back at the door, bill {d.BillNumber}",
                };
                store.ReturnNotes.Add(note);
            }
            items.ForEach(i => (i.Id, i.ReturnNoteId) = (store.NextId<ReturnNoteItem>(), note.Id));
            (note.Items, note.TotalAmount, note.Reason) = (items, items.Sum(i => i.LineTotal), items[0].Reason);
            foreach (var item in items.Where(i => i.IsResaleable && i.ProductId is not null))
                store.PostStock(new StockMovement
                {
                    TenantId = order.TenantId, ProductId = item.ProductId!.Value, Kind = StockMovementKind.Return, Quantity = item.Quantity,
                    ProductVariantId = order.Items.Single(i => i.Id == item.FieldOrderItemId).ProductVariantId, MovementDate = Ist.Today,
                    ReturnNoteId = note.Id, RecordedByUserId = me.User.Id,
                });
        }
        var change = items.Sum(i => i.LineTotal) - before;
        if (change != 0)
            Rebill(store, order, -change, $"Bill {d.BillNumber}: {Math.Abs(change):N2} {(change > 0 ? "came back at the door" : "kept after all")}");
    }

    /// <summary>The money taken at the door goes on the shop's account against the drop; credit is only noted, the bill stays owed.</summary>
    private static void TakeMoney(Store store, Caller me, OrderDelivery d, ShopOrder order, List<(PaymentMode Mode, decimal Amount, string? Reference)> taken,
        decimal credit)
    {
        foreach (var (mode, amount, reference) in taken)
            store.RecordPayment(order.TenantId, d.DeliveryPersonUserId ?? me.User.Id,
                new RecordShopPaymentRequest(order.ShopId, mode, amount, null, reference, d.Id, $"At the door, bill {d.BillNumber}"), CollectionSource.Door);
        d.CreditBooked = credit;
    }

    /// <summary>E19, several drops: each once per <c>returnClientRefId</c>, so a resent upload cannot take the goods back twice.</summary>
    public static List<SyncItemResult> Complete(Store store, Caller me, IReadOnlyList<SyncDeliveryUpdateDto>? updates) =>
        [.. (updates ?? []).Select(u => u.ReturnClientRefId is { } key
            ? FieldDayApi.Each(store, "delivery", [u], _ => key, x => Record(store, me, x))[0]
            : Record(store, me, u))];

    /// <summary>
    /// E19, one drop's outcome, on an open drop of the caller's round (or by the office). Not delivered, with the
    /// reason: the shop is not billed for it, and no money changes hands. Delivered in full or in part: the order is
    /// delivered, what came back goes back and off the bill, and the money taken goes on the shop's account.
    /// </summary>
    private static SyncItemResult Record(Store store, Caller me, SyncDeliveryUpdateDto u)
    {
        SyncItemResult Refused(string message) => new(u.ReturnClientRefId ?? Guid.Empty, SyncOutcome.Rejected, null, message);
        if (store.Deliveries.FirstOrDefault(x => x.Id == u.DeliveryId && x.TenantId == (me.TenantId ?? 0) && !x.IsDeleted) is not { } d)
            return Refused("That delivery was not found.");
        if (!Store.IsDeliveryOffice(me.User) && d.DeliveryPersonUserId != me.User.Id)
            return Refused("This drop is on someone else's round.");
        if (!d.IsOpen)
            return Refused($"This drop is recorded as {Describe(d.Status)} already.");
        var order = store.Orders.Single(o => o.Id == d.FieldOrderId);
        if (u.Status == DeliveryStatus.Failed)
        {
            var reason = Clean(u.FailureReason);
            var other = reason?.StartsWith(DeliveryFailureReasons.OtherPrefix) == true ? reason[DeliveryFailureReasons.OtherPrefix.Length..] : null;
            if ((reason is null ? "Say why the drop could not be made." : other is null ? null : DeliveryFailureReasons.OtherProblem(other)) is { } problem)
                return Refused(problem);
            (d.Status, d.FailureReason) = (DeliveryStatus.Failed, reason);
            Rebill(store, order, -order.TotalAmount, $"Order {order.OrderNumber} not delivered: {reason}");
        }
        else if (u.Status is DeliveryStatus.Delivered or DeliveryStatus.PartiallyDelivered)
        {
            var (items, refusal) = DoorLines(store, order, u.ReturnedLines ?? []);
            var (taken, credit, wrong) = Money((u.Payments ?? []).Select(p => (p.Mode, p.Amount, p.ReferenceNumber)));
            if ((refusal ?? wrong) is { } problem)
                return Refused(problem);
            (d.Status, d.DeliveredAt, order.Status) = (u.Status, (u.DeliveredAt ?? DateTime.UtcNow).ToUniversalTime(), FieldOrderStatus.Delivered);
            PutBack(store, me, d, order, items, u.ReturnClientRefId);
            TakeMoney(store, me, d, order, taken, credit);
        }
        else
            return Refused("A drop is recorded as delivered, part delivered or not delivered.");
        (d.DeliveredLatitude, d.DeliveredLongitude, d.SyncedAt, d.UpdatedAt, d.UpdatedBy) = (u.Latitude, u.Longitude, DateTime.UtcNow, DateTime.UtcNow, me.User.Id);
        return new SyncItemResult(u.ReturnClientRefId ?? Guid.Empty, SyncOutcome.Updated, d.Id, null);
    }

    /// <summary>
    /// A done drop recounted, within <see cref="Store.CorrectionRefusal"/>: the returns (while the office has not decided
    /// them) and the money, each sent whole. What changed replaces what was recorded: the door receipts are reversed and
    /// taken again, the returns replaced and the bill follows; the order's history says so, with the reason if given.
    /// </summary>
    private static IResult Correct(int id, CorrectDropRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            var (d, refused) = Find(store, me, id);
            if (d is null)
                return refused!;
            if (store.CorrectionRefusal(d, me.User) is { } refusal)
                return ApiError.Result(409, refusal);
            var order = store.Orders.Single(o => o.Id == d.FieldOrderId);
            var (items, problem) = DoorLines(store, order, req?.ReturnedLines ?? []);
            var (taken, credit, wrong) = Money((req?.Payments ?? []).Select(p => (p.Mode, p.Amount, p.ReferenceNumber)));
            if ((problem ?? wrong) is { } bad)
                return ApiError.Result(400, bad);
            var note = store.DoorReturnOf(d);
            static string Returns(IEnumerable<ReturnNoteItem> lines) => string.Join("; ", lines.OrderBy(i => i.FieldOrderItemId)
                .Select(i => $"{i.ProductName} × {i.Quantity:0.##} ({i.ReasonName}{(i.IsResaleable ? ", back in stock" : "")})"));
            static string Paid(IEnumerable<(PaymentMode Mode, decimal Amount, string? Reference)> money, decimal credit) =>
                string.Join(", ", money.Select(p => $"{(p.Mode == PaymentMode.Online ? "bank" : p.Mode == PaymentMode.Upi ? "UPI" : p.Mode.ToString().ToLowerInvariant())} {p.Amount:N2}{(p.Reference is null ? "" : " ref " + p.Reference)}")
                    .Append(credit > 0 ? $"credit {credit:N2}" : null).OfType<string>().DefaultIfEmpty("nothing"));
            var recorded = store.DoorReceiptsOf(d);
            var returnsChanged = Returns(note?.Items ?? []) != Returns(items);
            var moneyChanged = Paid(recorded.Select(r => (r.Mode, r.Amount, r.ReferenceNumber)).OrderBy(p => p.Mode).ThenBy(p => p.Amount).ThenBy(p => p.ReferenceNumber),
                d.CreditBooked) != Paid(taken, credit);
            var before = store.DropOf(d, me.User);
            if (!returnsChanged && !moneyChanged)
                return Results.Ok(new CorrectDropResultDto(false, "Nothing differed from what was recorded.", before.Billed, before.Collected, before.StillOwed));
            if (returnsChanged && note is { Status: not ReturnStatus.Pending })
                return ApiError.Result(409, "The office has decided what came back on this drop, so the returns can no longer be changed.");
            var reason = Clean(req?.Reason);
            var changes = new List<string>();
            if (returnsChanged)
            {
                changes.Add($"returns: {(items.Count == 0 ? "none" : Returns(items))}");
                PutBack(store, me, d, order, items, note?.ClientRefId);
            }
            if (moneyChanged)
            {
                changes.Add($"paid: {Paid(taken, credit)}");
                foreach (var receipt in recorded)
                {
                    (receipt.IsVoided, receipt.VoidedAt, receipt.VoidedByUserId, receipt.VoidReason) = (true, DateTime.UtcNow, me.User.Id, reason is null ? "Drop corrected" : $"Drop corrected: {reason}");
                    store.PostLedger(new ShopLedgerEntry
                    {
                        TenantId = receipt.TenantId, ShopId = receipt.ShopId, EntryType = LedgerEntryType.Adjustment, Amount = receipt.Amount,
                        EntryDate = DateTime.UtcNow, ReferenceType = LedgerReferenceType.ShopPaymentReversal, ReferenceId = receipt.Id,
                        Notes = $"Receipt #{receipt.Id} reversed: {receipt.VoidReason}",
                    });
                }
                TakeMoney(store, me, d, order, taken, credit);
            }
            var after = store.DropOf(d, me.User);
            d.Status = after.ReturnedValue > 0 || after.Billed - after.Collected - after.CreditBooked > 0.005m
                ? DeliveryStatus.PartiallyDelivered : DeliveryStatus.Delivered;
            (d.UpdatedAt, d.UpdatedBy) = (DateTime.UtcNow, me.User.Id);
            store.OrderAudits.Add(new ShopOrderAudit
            {
                Id = store.NextId<ShopOrderAudit>(), OrderId = order.Id, Action = "Drop corrected", StatusAtEdit = order.Status, CreatedBy = me.User.Id,
                OldTotalAmount = before.Billed, NewTotalAmount = after.Billed, ChangeSummary = string.Join("; ", changes), Reason = reason,
                LedgerAdjustmentAmount = after.Billed == before.Billed ? null : after.Billed - before.Billed,
            });
            return Results.Ok(new CorrectDropResultDto(true,
                $"Drop corrected: billed {after.Billed:N2}, collected {after.Collected:N2}, {after.StillOwed:N2} still owed.",
                after.Billed, after.Collected, after.StillOwed));
        }
    }
}
