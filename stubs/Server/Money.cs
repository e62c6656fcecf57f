// Stand-in for the SalesPortal REST API: shop balances and open bills, receipts and their reversal, write-offs, the day's collections and the outstanding book (contract E39-E49).
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;

namespace SalesPortal.Server;

/// <summary>Money received from a shop (Core's <see cref="ShopPayment"/>), and where: at the office, or at the door by a delivery.</summary>
public sealed class ShopReceipt : ShopPayment
{
    public CollectionSource Source { get; set; } = CollectionSource.Office;
}

/// <summary>
/// One bill on a shop's account: an invoice with its order's later changes (<see cref="Invoiced"/>), and what is left
/// of it once the account's credits are allocated (<see cref="Outstanding"/>).
/// </summary>
public sealed class ShopBill(ShopLedgerEntry invoice, ShopOrder? order)
{
    public ShopLedgerEntry Invoice { get; } = invoice;
    public ShopOrder? Order { get; } = order;
    public decimal Invoiced { get; set; } = invoice.Amount;
    public decimal Outstanding { get; set; }
    /// <summary>Whole IST days since it was invoiced.</summary>
    public int AgeDays => (Ist.Today - Invoice.EntryDate.ToIst().Date).Days;
}

public sealed partial class Store
{
    /// <summary>Receipts, never deleted: a wrong one is voided and a reversing entry posted.</summary>
    public List<ShopReceipt> Receipts { get; } = [];
    /// <summary>Balances forgiven (Core's <see cref="ShopWriteOff"/>); a reversal is marked on the row.</summary>
    public List<ShopWriteOff> WriteOffs { get; } = [];

    /// <summary>Core lets a receipt be voided within 24 h of posting (IShopLedgerService.VoidPaymentAsync).</summary>
    public static readonly TimeSpan VoidWindow = TimeSpan.FromHours(24);

    /// <summary>The order a delivery took out, when deliveries are kept.</summary>
    public ShopOrder? OrderOfDelivery(int? deliveryId) =>
        deliveryId is null ? null : Orders.FirstOrDefault(o => DeliveryOf(o)?.DeliveryId == deliveryId);

    /// <summary>The bill number a delivery was handed over with.</summary>
    public string? BillNumberOf(int? deliveryId) => Deliveries.FirstOrDefault(d => d.Id == deliveryId)?.BillNumber;

    /// <summary>
    /// Records money received from a shop (E42; a delivery's collection at the door comes with <paramref name="source"/>
    /// Door and its deliveryId): the receipt, and its entry on the shop's account, which settles that delivery's bill
    /// first and then the oldest bills (<see cref="BillsOf"/>). Gives the refusal instead. Hold <see cref="Gate"/>.
    /// </summary>
    public (ShopReceipt? Receipt, string? Refusal) RecordPayment(int tenantId, int userId, RecordShopPaymentRequest req,
        CollectionSource source = CollectionSource.Office)
    {
        if (Shops.FirstOrDefault(s => s.Id == req.ShopId && s.TenantId == tenantId && !s.IsDeleted) is not { } shop)
            return (null, "That shop was not found.");
        if (req.Amount <= 0)
            return (null, "Enter the amount received, above zero.");
        if (req.Mode is not (PaymentMode.Cash or PaymentMode.Upi or PaymentMode.Online or PaymentMode.Cheque))
            return (null, "A receipt is money received: cash, UPI, a bank transfer or a cheque.");
        var day = req.ReceivedAt?.Date ?? Ist.Today;
        if (day > Ist.Today)
            return (null, "A receipt cannot be dated in the future.");
        if (req.DeliveryId is not null && OrderOfDelivery(req.DeliveryId)?.ShopId != shop.Id)
            return (null, "That delivery is not on this shop's account.");
        var receipt = new ShopReceipt
        {
            Id = NextId<ShopReceipt>(), TenantId = tenantId, ShopId = shop.Id, Mode = req.Mode, Amount = req.Amount, Source = source,
            // Today's receipt keeps its time; a backdated one is put at the start of its IST day.
            ReceivedAt = day == Ist.Today ? DateTime.UtcNow : DateTime.SpecifyKind(day - Ist.Offset, DateTimeKind.Utc),
            ReferenceNumber = string.IsNullOrWhiteSpace(req.ReferenceNumber) ? null : req.ReferenceNumber.Trim(), DeliveryId = req.DeliveryId,
            Notes = string.IsNullOrWhiteSpace(req.Notes) ? null : req.Notes.Trim(), ReceivedByUserId = userId, CreatedBy = userId,
        };
        Receipts.Add(receipt);
        PostLedger(new ShopLedgerEntry
        {
            TenantId = tenantId, ShopId = shop.Id, EntryType = LedgerEntryType.Payment, Amount = -receipt.Amount, EntryDate = receipt.ReceivedAt,
            ReferenceType = LedgerReferenceType.ShopPayment, ReferenceId = receipt.Id, Notes = $"{receipt.Mode} received",
        });
        return (receipt, null);
    }

    /// <summary>The order an entry is about: its invoice, edit or cancellation, a return's credit, or money against its delivery.</summary>
    private int? OrderIdOf(ShopLedgerEntry e) => e.ReferenceType switch
    {
        LedgerReferenceType.FieldOrder => e.ReferenceId,
        LedgerReferenceType.FieldOrderEdit => OrderAudits.FirstOrDefault(a => a.Id == e.ReferenceId)?.OrderId,
        LedgerReferenceType.ReturnNote => ReturnNotes.FirstOrDefault(n => n.Id == e.ReferenceId)?.FieldOrderId,
        LedgerReferenceType.ShopPayment => OrderOfDelivery(Receipts.FirstOrDefault(r => r.Id == e.ReferenceId)?.DeliveryId)?.Id,
        LedgerReferenceType.ShopWriteOff => OrderOfDelivery(WriteOffs.FirstOrDefault(w => w.Id == e.ReferenceId)?.DeliveryId)?.Id,
        _ => null,
    };

    /// <summary>A voided receipt or a reversed write-off, and the entry that undid it: the two cancel out.</summary>
    private bool IsUndone(ShopLedgerEntry e) => e.ReferenceType switch
    {
        LedgerReferenceType.ShopPayment or LedgerReferenceType.ShopPaymentReversal => Receipts.Any(r => r.Id == e.ReferenceId && r.IsVoided),
        LedgerReferenceType.ShopWriteOff or LedgerReferenceType.ShopWriteOffReversal => WriteOffs.Any(w => w.Id == e.ReferenceId && w.IsReversed),
        _ => false,
    };

    /// <summary>
    /// A shop's bills, oldest first. An order's edits and cancellation change its bill; every other credit (payments,
    /// returns, write-offs) settles its own order's bill first when it names one, and then the oldest bills, so the
    /// bills left open add up to the balance. Hold <see cref="Gate"/>.
    /// </summary>
    public List<ShopBill> BillsOf(int shopId)
    {
        var bills = new List<(ShopBill Bill, int? OrderId)>();
        var credits = new List<(decimal Amount, int? OrderId)>();
        foreach (var e in Ledger.Where(e => e.ShopId == shopId && !e.IsDeleted && !IsUndone(e)).OrderBy(e => e.EntryDate).ThenBy(e => e.Id))
        {
            var orderId = OrderIdOf(e);
            var own = bills.FirstOrDefault(b => orderId is not null && b.OrderId == orderId).Bill;
            if (e.EntryType == LedgerEntryType.Adjustment && own is not null)
                own.Invoiced += e.Amount;
            else if (e.Amount > 0)
                bills.Add((new ShopBill(e, Orders.FirstOrDefault(o => o.Id == orderId)), orderId));
            else
                credits.Add((-e.Amount, orderId));
        }
        var pool = bills.Sum(b => Math.Max(0m, -b.Bill.Invoiced));
        foreach (var (bill, _) in bills)
            bill.Outstanding = Math.Max(0m, bill.Invoiced);
        foreach (var (amount, orderId) in credits)
        {
            var own = bills.FirstOrDefault(b => orderId is not null && b.OrderId == orderId).Bill;
            var taken = own is null ? 0m : Math.Min(own.Outstanding, amount);
            if (own is not null) own.Outstanding -= taken;
            pool += amount - taken;
        }
        foreach (var (bill, _) in bills)
        {
            var taken = Math.Min(bill.Outstanding, pool);
            (bill.Outstanding, pool) = (bill.Outstanding - taken, pool - taken);
        }
        return [.. bills.Select(b => b.Bill)];
    }

    /// <summary>What a shop's open bills come to, by how many IST days ago each was invoiced.</summary>
    public AgeingBucketsDto AgeingOf(IEnumerable<ShopBill> bills)
    {
        var open = bills.Where(b => b.Outstanding > 0).ToList();
        decimal Sum(Func<int, bool> days) => open.Where(b => days(b.AgeDays)).Sum(b => b.Outstanding);
        return new(Sum(d => d <= 30), Sum(d => d is > 30 and <= 60), Sum(d => d is > 60 and <= 90), Sum(d => d > 90));
    }
}

public static class MoneyApi
{
    public static void MapMoney(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("field/ledger/shops/{shopId:int}", Balance);
        signedIn.MapGet("field/ledger/shops/{shopId:int}/payments", Payments);
        signedIn.MapGet("field/ledger/shops/{shopId:int}/open-invoices", OpenInvoices);
        signedIn.MapPost("field/ledger/payments", Pay);
        signedIn.MapPost("field/ledger/payments/{id:int}/void", Void);
        signedIn.MapGet("field/ledger/write-offs", WriteOffs);
        signedIn.MapPost("field/ledger/write-offs", WriteOff);
        signedIn.MapPost("field/ledger/write-offs/{id:int}/reverse", ReverseWriteOff);
        signedIn.MapGet("field/ledger/collections", Collections);
        signedIn.MapGet("field/ledger/outstanding", Outstanding);
        signedIn.MapGet("field/ledger/outstanding/by-route", OutstandingByRoute);
    }

    /// <summary>A write-off refused: the app shows the message, whichever of the two it reads.</summary>
    private sealed record SettleRefusal(string Error, bool Success, string Message, WriteOffOutcome Outcome);

    private static IResult Refused(int status, WriteOffOutcome outcome, string message) =>
        Results.Json(new SettleRefusal(message, false, message, outcome), statusCode: status);



    private static FieldShop? ShopOf(Store store, Caller me, int shopId) =>
        store.Shops.FirstOrDefault(s => s.Id == shopId && s.TenantId == (me.TenantId ?? 0) && !s.IsDeleted);

    private static ShopBalanceDto BalanceOf(Store store, FieldShop shop)
    {
        var outstanding = store.OutstandingOf(shop.Id);
        var bills = store.BillsOf(shop.Id);
        return new(shop.Id, shop.ShopName, shop.OwnerName ?? "", shop.Phone, outstanding, shop.CreditLimit,
            shop.CreditLimit is { } limit && outstanding > limit, bills.FirstOrDefault(b => b.Outstanding > 0)?.Invoice.EntryDate,
            store.AgeingOf(bills));
    }

    private static ShopPaymentDto Dto(Store store, ShopReceipt r) => new(r.Id, r.ShopId, store.Shops.Single(s => s.Id == r.ShopId).ShopName,
        r.Mode, r.Amount, r.ReceivedAt, r.ReferenceNumber, r.DeliveryId, store.BillNumberOf(r.DeliveryId), r.Notes,
        store.NameOf(r.ReceivedByUserId) ?? "", r.IsVoided, r.VoidedAt, store.NameOf(r.VoidedByUserId), r.VoidReason);

    // ---- A shop's account (E39-E41)

    /// <summary>E39. What the shop owes, its credit headroom, and how old its open bills are.</summary>
    private static IResult Balance(int shopId, HttpContext http, Store store)
    {
        lock (store.Gate)
            return ShopOf(store, http.Me(), shopId) is { } shop ? Results.Ok(BalanceOf(store, shop)) : ApiError.Result(404, "That shop was not found.");
    }

    /// <summary>E40. The receipts taken for the shop at the office, newest first, voided ones marked. Door money is on its delivery.</summary>
    private static IResult Payments(int shopId, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (ShopOf(store, http.Me(), shopId) is not { } shop)
                return ApiError.Result(404, "That shop was not found.");
            return Results.Ok(store.Receipts.Where(r => r.ShopId == shop.Id && r.Source == CollectionSource.Office)
                .OrderByDescending(r => r.ReceivedAt).ThenByDescending(r => r.Id).Select(r => Dto(store, r)).ToList());
        }
    }

    /// <summary>E41. The bills still open, oldest first, each with what was invoiced and what is left.</summary>
    private static IResult OpenInvoices(int shopId, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (ShopOf(store, http.Me(), shopId) is not { } shop)
                return ApiError.Result(404, "That shop was not found.");
            return Results.Ok(store.BillsOf(shop.Id).Where(b => b.Outstanding > 0).Select(b =>
            {
                var deliveryId = b.Order is null ? null : store.DeliveryOf(b.Order)?.DeliveryId;
                return new OpenInvoiceDto(b.Invoice.Id, b.Invoice.EntryDate, b.Invoiced, b.Outstanding, b.AgeDays, deliveryId,
                    store.BillNumberOf(deliveryId), b.Order?.OrderNumber, b.Invoice.Notes);
            }).ToList());
        }
    }

    // ---- Receipts (E42, E43)

    /// <summary>E42. A receipt on the shop's account; it settles the oldest bills first.</summary>
    private static IResult Pay(RecordShopPaymentRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
        {
            if (ShopOf(store, me, req.ShopId) is null)
                return ApiError.Result(404, "That shop was not found.");
            var (receipt, refusal) = store.RecordPayment(me.TenantId ?? 0, me.User.Id, req);
            return receipt is null ? ApiError.Result(400, refusal!) : Results.Ok(Dto(store, receipt));
        }
    }

    /// <summary>
    /// E43. A receipt taken back, with the reason: once, within Core's window, by whoever took it or the office. A
    /// reversing entry is posted and both stay on the statement.
    /// </summary>
    private static IResult Void(int id, VoidShopPaymentRequest req, HttpContext http, Store store)
    {
        if (string.IsNullOrWhiteSpace(req?.Reason))
            return ApiError.Result(400, "Say why the receipt is being reversed.");
        var me = http.Me();
        lock (store.Gate)
        {
            if (store.Receipts.FirstOrDefault(r => r.Id == id && r.TenantId == (me.TenantId ?? 0)) is not { } receipt)
                return ApiError.Result(404, "That receipt was not found.");
            if (!me.IsOffice && receipt.ReceivedByUserId != me.User.Id)
                return ApiError.Result(403, "Only the person who took this receipt, or the office, can reverse it.");
            if (receipt.IsVoided)
                return ApiError.Result(409, "That receipt was already reversed.");
            if (DateTime.UtcNow - receipt.CreatedAt > Store.VoidWindow)
                return ApiError.Result(409, "A receipt can be reversed only within 24 hours of recording it.");
            (receipt.IsVoided, receipt.VoidedAt, receipt.VoidedByUserId, receipt.VoidReason) = (true, DateTime.UtcNow, me.User.Id, req.Reason.Trim());
            store.PostLedger(new ShopLedgerEntry
            {
                TenantId = receipt.TenantId, ShopId = receipt.ShopId, EntryType = LedgerEntryType.Adjustment, Amount = receipt.Amount,
                EntryDate = DateTime.UtcNow, ReferenceType = LedgerReferenceType.ShopPaymentReversal, ReferenceId = receipt.Id,
                Notes = $"Receipt #{receipt.Id} reversed: {receipt.VoidReason}",
            });
            return Results.Ok(Dto(store, receipt));
        }
    }

    // ---- Write-offs (E44-E46)

    private static ShopWriteOffDto Dto(Store store, ShopWriteOff w) => new(w.Id, w.ShopId, store.Shops.Single(s => s.Id == w.ShopId).ShopName,
        w.Amount, w.WrittenOffAt, w.Reason, w.DeliveryId, store.BillNumberOf(w.DeliveryId), store.NameOf(w.WrittenOffByUserId) ?? "",
        w.IsReversed, w.ReversedAt, store.NameOf(w.ReversedByUserId), w.ReversalReason);

    /// <summary>E44. Write-offs, newest first, for one shop or all.</summary>
    private static IResult WriteOffs(int? shopId, HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
            return Results.Ok(store.WriteOffs.Where(w => w.TenantId == (me.TenantId ?? 0) && (shopId is null || w.ShopId == shopId))
                .OrderByDescending(w => w.WrittenOffAt).ThenByDescending(w => w.Id).Select(w => Dto(store, w)).ToList());
    }

    /// <summary>
    /// E45. The office forgives part or all of a shop's balance, or what is left on one delivery's bill, with a reason:
    /// never more than is owed there.
    /// </summary>
    private static IResult WriteOff(RecordWriteOffRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        if (!me.IsOffice)
            return ApiError.Result(403, "Only a manager or an administrator can write off a balance.");
        lock (store.Gate)
        {
            if (ShopOf(store, me, req.ShopId) is not { } shop)
                return Refused(404, WriteOffOutcome.NotFound, "That shop was not found.");
            if (string.IsNullOrWhiteSpace(req.Reason))
                return Refused(400, WriteOffOutcome.ReasonRequired, "Nothing was written off: a reason is needed.");
            if (req.Amount <= 0)
                return Refused(400, WriteOffOutcome.InvalidAmount, "Write off an amount above zero.");
            var outstanding = store.OutstandingOf(shop.Id);
            if (req.DeliveryId is { } deliveryId)
            {
                var order = store.OrderOfDelivery(deliveryId);
                if (store.BillsOf(shop.Id).FirstOrDefault(b => b.Order is not null && b.Order == order && b.Outstanding > 0) is not { } bill)
                    return Refused(404, WriteOffOutcome.InvoiceNotFound, "That bill is not open on this shop's account.");
                outstanding = Math.Min(outstanding, bill.Outstanding);
            }
            if (req.Amount > outstanding)
                return Refused(400, WriteOffOutcome.ExceedsOutstanding, $"Only {Math.Max(0m, outstanding):N2} is outstanding there, so {req.Amount:N2} cannot be written off.");
            var writeOff = new ShopWriteOff
            {
                Id = store.NextId<ShopWriteOff>(), TenantId = shop.TenantId, ShopId = shop.Id, Amount = req.Amount, Reason = req.Reason.Trim(),
                WrittenOffAt = DateTime.UtcNow, DeliveryId = req.DeliveryId, WrittenOffByUserId = me.User.Id, CreatedBy = me.User.Id,
            };
            store.WriteOffs.Add(writeOff);
            store.PostLedger(new ShopLedgerEntry
            {
                TenantId = shop.TenantId, ShopId = shop.Id, EntryType = LedgerEntryType.WriteOff, Amount = -writeOff.Amount, EntryDate = writeOff.WrittenOffAt,
                ReferenceType = LedgerReferenceType.ShopWriteOff, ReferenceId = writeOff.Id, Notes = $"Written off: {writeOff.Reason}",
            });
            var after = store.OutstandingOf(shop.Id);
            return Results.Ok(new RecordWriteOffResult(true, $"Wrote off {writeOff.Amount:N2}. {shop.ShopName} now owes {after:N2}.",
                WriteOffOutcome.Ok, writeOff.Id, after));
        }
    }

    /// <summary>E46. A write-off put back on the account, once, with the reason: the shop owes it again.</summary>
    private static IResult ReverseWriteOff(int id, ReverseWriteOffRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        if (!me.IsOffice)
            return ApiError.Result(403, "Only a manager or an administrator can reverse a write-off.");
        lock (store.Gate)
        {
            if (store.WriteOffs.FirstOrDefault(w => w.Id == id && w.TenantId == (me.TenantId ?? 0)) is not { } writeOff)
                return Refused(404, WriteOffOutcome.NotFound, "That write-off was not found.");
            if (writeOff.IsReversed)
                return Refused(409, WriteOffOutcome.AlreadyReversed, "That write-off was already reversed.");
            if (string.IsNullOrWhiteSpace(req?.Reason))
                return Refused(400, WriteOffOutcome.ReasonRequired, "Nothing was reversed: a reason is needed.");
            (writeOff.IsReversed, writeOff.ReversedAt, writeOff.ReversedByUserId, writeOff.ReversalReason) = (true, DateTime.UtcNow, me.User.Id, req.Reason.Trim());
            store.PostLedger(new ShopLedgerEntry
            {
                TenantId = writeOff.TenantId, ShopId = writeOff.ShopId, EntryType = LedgerEntryType.Adjustment, Amount = writeOff.Amount,
                EntryDate = DateTime.UtcNow, ReferenceType = LedgerReferenceType.ShopWriteOffReversal, ReferenceId = writeOff.Id,
                Notes = $"Write-off #{writeOff.Id} reversed: {writeOff.ReversalReason}",
            });
            var after = store.OutstandingOf(writeOff.ShopId);
            return Results.Ok(new RecordWriteOffResult(true, $"Put {writeOff.Amount:N2} back on the account; it now stands at {after:N2}.",
                WriteOffOutcome.Ok, writeOff.Id, after));
        }
    }

    // ---- Collections and the outstanding book (E47-E49)

    /// <summary>
    /// E47. Money taken on the IST days from-to, newest first: the office sees everyone's, others their own. Voided
    /// receipts are listed but left out of the totals.
    /// </summary>
    private static IResult Collections(DateTime? from, DateTime? to, HttpContext http, Store store)
    {
        var (first, last) = ((from ?? Ist.Today).Date, (to ?? from ?? Ist.Today).Date);
        if (last < first)
            return ApiError.Result(400, "The last day comes before the first.");
        var me = http.Me();
        lock (store.Gate)
        {
            var receipts = store.Receipts.Where(r => r.TenantId == (me.TenantId ?? 0) && (me.IsOffice || r.ReceivedByUserId == me.User.Id)
                    && r.ReceivedAt.ToIst().Date >= first && r.ReceivedAt.ToIst().Date <= last)
                .OrderByDescending(r => r.ReceivedAt).ThenByDescending(r => r.Id).ToList();
            var rows = receipts.Select(r =>
            {
                var shop = store.Shops.Single(s => s.Id == r.ShopId);
                var order = store.OrderOfDelivery(r.DeliveryId);
                var bill = order is null ? null : store.BillsOf(shop.Id).FirstOrDefault(b => b.Order == order);
                return new CollectionRowDto(r.Id, r.Source, r.ReceivedAt, r.Mode, r.Amount, shop.Id, shop.ShopName, shop.Phone, r.ReceivedByUserId,
                    store.NameOf(r.ReceivedByUserId), r.DeliveryId, store.BillNumberOf(r.DeliveryId), order?.OrderNumber, r.ReferenceNumber, r.Notes,
                    bill?.Invoiced, store.OutstandingOf(shop.Id), r.IsVoided, r.VoidReason);
            }).ToList();
            var counted = receipts.Where(r => !r.IsVoided).ToList();
            decimal Total(PaymentMode mode) => counted.Where(r => r.Mode == mode).Sum(r => r.Amount);
            return Results.Ok(new CollectionsDto(first, last, rows, counted.Sum(r => r.Amount), Total(PaymentMode.Cash), Total(PaymentMode.Upi),
                Total(PaymentMode.Online), Total(PaymentMode.Cheque),
                [.. counted.GroupBy(r => r.ReceivedByUserId).Select(g => new CollectorTotalDto(g.Key, store.NameOf(g.Key), g.Count(),
                    g.Sum(r => r.Amount), g.Where(r => r.Mode == PaymentMode.Cash).Sum(r => r.Amount))).OrderByDescending(c => c.Total)],
                receipts.Count - counted.Count));
        }
    }

    /// <summary>The shops that owe, most first. The outstanding book is the office's.</summary>
    private static (List<ShopBalanceDto>? Owing, IResult? Refused) Owing(HttpContext http, Store store)
    {
        var me = http.Me();
        if (!me.IsOffice)
            return (null, ApiError.Result(403, "Only a manager or an administrator can see the outstanding book."));
        return ([.. store.Shops.Where(s => s.TenantId == (me.TenantId ?? 0) && !s.IsDeleted).Select(s => BalanceOf(store, s))
            .Where(b => b.Outstanding > 0).OrderByDescending(b => b.Outstanding).ThenBy(b => b.ShopName)], null);
    }

    /// <summary>E48. Every shop that owes, with its ageing.</summary>
    private static IResult Outstanding(HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            var (owing, refused) = Owing(http, store);
            return refused ?? Results.Ok(owing);
        }
    }

    /// <summary>E49. What is owed on each beat (a shop on two beats is on both), and by the shops on none, most first.</summary>
    private static IResult OutstandingByRoute(HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            var (owing, refused) = Owing(http, store);
            if (owing is null)
                return refused!;
            var routes = store.Routes.Where(r => r.TenantId == (http.Me().TenantId ?? 0) && !r.IsDeleted).ToList();
            var groups = routes.Select(r => (Key: r.Id.ToString(), r.Name, Shops: owing.Where(b => r.Shops.Any(s => s.ShopId == b.ShopId)).ToList()))
                .Append((Key: "none", Name: "Not on a beat", Shops: owing.Where(b => !routes.Any(r => r.Shops.Any(s => s.ShopId == b.ShopId))).ToList()));
            return Results.Ok(groups.Where(g => g.Shops.Count > 0).Select(g => new OutstandingGroupDto(g.Key, g.Name, g.Shops.Count,
                    g.Shops.Sum(b => b.Outstanding), new AgeingBucketsDto(g.Shops.Sum(b => b.Ageing.Current), g.Shops.Sum(b => b.Ageing.Days31To60),
                        g.Shops.Sum(b => b.Ageing.Days61To90), g.Shops.Sum(b => b.Ageing.Over90))))
                .OrderByDescending(g => g.Outstanding).ToList());
        }
    }
}
