// Stand-in for the SalesPortal REST API: quotes, their follow-ups and the clients they go to (contract E10-E17).
using System.Text.Json;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;

namespace SalesPortal.Server;

/// <summary>A quotation customer. The app only reads them: they come from <c>clients.json</c> beside the server.</summary>
public sealed class ClientRecord : Client
{
    public int TenantId { get; set; }
    public string Name { get; set; } = "";
    public string PhoneNumber { get; set; } = "";
}

/// <summary>A quote as made out: its totals are worked out from the items whenever it is read.</summary>
public sealed class QuoteRecord : Quote
{
    public int TenantId { get; set; }
    public int SalesPersonId { get; set; }
    public int ClientId { get; set; }
    public string QuoteNumber { get; set; } = "";
    public string Title { get; set; } = "";
    public string Notes { get; set; } = "";
    public decimal DiscountPercent { get; set; }
    public decimal TaxPercent { get; set; }
    public string CurrencyCode { get; set; } = "INR";
    public DateTime? ValidUntil { get; set; }
    public QuoteStatus Status { get; set; } = QuoteStatus.Draft;
    public List<QuoteItemRequest> Items { get; set; } = [];
}

/// <summary>A call to make about a quote on an IST calendar day, kept as that day at midnight.</summary>
public sealed class FollowUpRecord : FollowUp
{
    public int TenantId { get; set; }
    public int QuoteId { get; set; }
    public int SalesPersonId { get; set; }
    public DateTime ScheduledDate { get; set; }
    public string Notes { get; set; } = "";
    public bool IsCompleted { get; set; }
    public DateTime? CompletedAt { get; set; }
}

public sealed partial class Store
{
    public List<ClientRecord> Clients { get; } = QuotesApi.SeedClients();
    public List<QuoteRecord> Quotes { get; } = [];
    public List<FollowUpRecord> FollowUps { get; } = [];
}

/// <summary>E12's body: the app sends <c>currency</c> where Core's <see cref="CreateQuoteRequest"/> says <c>currencyCode</c>.</summary>
public record CreateQuoteBody(int ClientId, string? Title, string? Notes, decimal DiscountPercent, decimal TaxPercent,
    DateTime? ValidUntil, string? Currency, string? CurrencyCode, List<QuoteItemRequest>? Items);
public record FollowUpBody(DateTime Date, string? Notes);
public record CompleteFollowUpBody(string? Notes);
public record ClientDto(int Id, string Name, string PhoneNumber);
public record QuoteSummaryDto(int Id, string QuoteNumber, ClientDto? Client, QuoteStatus Status, decimal TotalAmount, DateTime CreatedAt);
public record QuoteLineDto(string Description, string Unit, decimal Quantity, decimal UnitPrice, decimal DiscountPercent,
    decimal TaxPercent, decimal LineTotal);
public record QuoteTotalDto(QuoteTotalKind Kind, string Label, decimal Amount);
public record QuoteDetailDto(int Id, string QuoteNumber, string Title, ClientDto? Client, QuoteStatus Status,
    List<QuoteLineDto> Items, List<QuoteTotalDto> Totals, decimal TotalAmount, DateTime? ValidUntil, DateTime? FollowUpDate);
public record FollowUpDto(int Id, bool IsCompleted, DateTime ScheduledDate, string QuoteNumber);

public static class QuotesApi
{
    public static void MapQuotes(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("quotes", List);
        signedIn.MapGet("quotes/{id:int}", Detail);
        signedIn.MapPost("quotes", Create);
        signedIn.MapPost("quotes/{id:int}/send-whatsapp", ShareOnWhatsApp);
        signedIn.MapPost("quotes/{id:int}/follow-up", SetFollowUp);
        signedIn.MapGet("followups", FollowUps);
        signedIn.MapPatch("followups/{id:int}/complete", Complete);
        signedIn.MapGet("clients", Clients);
    }

    /// <summary>The seeded clients, read from <c>clients.json</c> in the server's folder.</summary>
    public static List<ClientRecord> SeedClients() =>
        JsonSerializer.Deserialize<List<ClientRecord>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "clients.json")), JsonSerializerOptions.Web) ?? [];

    /// <summary>
    /// A line is its amount less its own discount, plus its own tax on what is left. The quote then takes its
    /// discount off the lines' sum, and its tax on the rest. Each figure is rounded to the paisa.
    /// </summary>
    private static List<QuoteTotalDto> Totals(QuoteRecord quote)
    {
        var amount = quote.Items.Sum(LineTotal);
        var deduction = Money(amount * quote.DiscountPercent / 100);
        var taxable = amount - deduction;
        var tax = Money(taxable * quote.TaxPercent / 100);
        return
        [
            new(QuoteTotalKind.Amount, "Items total", amount),
            new(QuoteTotalKind.Deduction, $"Less discount {quote.DiscountPercent:0.##}%", deduction),
            new(QuoteTotalKind.Taxable, "Taxable", taxable),
            new(QuoteTotalKind.Tax, $"Tax {quote.TaxPercent:0.##}%", tax),
            new(QuoteTotalKind.GrandTotal, "Total", taxable + tax),
        ];
    }

    private static decimal LineTotal(QuoteItemRequest item)
    {
        var taxable = Money(item.Quantity * item.UnitPrice * (1 - item.DiscountPercent / 100));
        return taxable + Money(taxable * item.TaxPercent / 100);
    }

    private static decimal Money(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private static decimal GrandTotal(QuoteRecord quote) => Totals(quote)[^1].Amount;

    /// <summary>E10. The caller's tenant's quotes, newest first.</summary>
    private static List<QuoteSummaryDto> List(HttpContext http, Store store)
    {
        var tenantId = http.Me().TenantId;
        lock (store.Gate)
            return store.Quotes.Where(q => q.TenantId == tenantId).OrderByDescending(q => q.CreatedAt).ThenByDescending(q => q.Id)
                .Select(q => new QuoteSummaryDto(q.Id, q.QuoteNumber, ClientOf(store, q), q.Status, GrandTotal(q), q.CreatedAt))
                .ToList();
    }

    /// <summary>E11. The quote with its client, lines, totals and its next open follow-up.</summary>
    private static IResult Detail(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Find(http, store, id) is not { } q)
                return ApiError.Result(404, "That quote was not found.");
            var next = store.FollowUps.Where(f => f.QuoteId == q.Id && !f.IsCompleted).Min(f => (DateTime?)f.ScheduledDate);
            return Results.Ok(new QuoteDetailDto(q.Id, q.QuoteNumber, q.Title, ClientOf(store, q), q.Status,
                q.Items.Select(i => new QuoteLineDto(i.Description, i.Unit, i.Quantity, i.UnitPrice, i.DiscountPercent,
                    i.TaxPercent, LineTotal(i))).ToList(),
                Totals(q), GrandTotal(q), q.ValidUntil, next));
        }
    }

    /// <summary>E12. A draft numbered QT-year-sequence, counted within the tenant and the IST year, its items in the order sent.</summary>
    private static IResult Create(CreateQuoteBody req, HttpContext http, Store store)
    {
        var items = req.Items ?? [];
        if (items.Count == 0)
            return ApiError.Result(400, "Add at least one item to the quote.");
        if (items.Any(i => i.Quantity <= 0 || i.UnitPrice < 0))
            return ApiError.Result(400, "Each item needs a quantity above zero and a price of zero or more.");
        if (new[] { req.DiscountPercent, req.TaxPercent }.Concat(items.SelectMany(i => new[] { i.DiscountPercent, i.TaxPercent }))
            .Any(p => p is < 0 or > 100))
            return ApiError.Result(400, "Discounts and taxes are percentages from 0 to 100.");
        var me = http.Me();
        lock (store.Gate)
        {
            if (!store.Clients.Any(c => c.Id == req.ClientId && c.TenantId == me.TenantId))
                return ApiError.Result(400, "Please select a client.");
            var prefix = $"QT-{Ist.Today:yyyy}-";
            var quote = new QuoteRecord
            {
                Id = store.NextId<QuoteRecord>(), TenantId = me.TenantId ?? 0, SalesPersonId = me.User.Id, ClientId = req.ClientId,
                QuoteNumber = $"{prefix}{store.Quotes.Count(q => q.TenantId == me.TenantId && q.QuoteNumber.StartsWith(prefix)) + 1:D4}",
                Title = req.Title?.Trim() ?? "", Notes = req.Notes?.Trim() ?? "",
                DiscountPercent = req.DiscountPercent, TaxPercent = req.TaxPercent,
                CurrencyCode = req.CurrencyCode ?? req.Currency ?? "INR", ValidUntil = req.ValidUntil?.Date,
                Items = [.. items.OrderBy(i => i.SortOrder)], CreatedBy = me.User.Id,
            };
            store.Quotes.Add(quote);
            return Results.Ok(new { quote.Id, quote.QuoteNumber, TotalAmount = GrandTotal(quote) });
        }
    }

    /// <summary>E13. Sends the quote to the client's WhatsApp; a draft becomes sent, a later state stays.</summary>
    private static IResult ShareOnWhatsApp(int id, HttpContext http, Store store, WhatsAppOutbox whatsApp)
    {
        string phone, text;
        lock (store.Gate)
        {
            if (Find(http, store, id) is not { } q)
                return ApiError.Result(404, "That quote was not found.");
            var client = store.Clients.First(c => c.Id == q.ClientId);
            if (string.IsNullOrWhiteSpace(client.PhoneNumber))
                return ApiError.Result(400, $"{client.Name} has no phone number to share the quote to.");
            var tenant = store.Tenants.First(t => t.Id == q.TenantId);
            phone = client.PhoneNumber;
            text = $"Dear {client.Name}, here is quote {q.QuoteNumber} from {tenant.Name}"
                + (q.Title.Length > 0 ? $" for {q.Title}" : "") + $": total ₹{GrandTotal(q):N2}"
                + (q.ValidUntil is { } until ? $", valid until {until:dd MMM yyyy}." : ".");
            if (q.Status == QuoteStatus.Draft)
                q.Status = QuoteStatus.Sent;
            q.UpdatedAt = DateTime.UtcNow;
        }
        whatsApp.Send(phone, text);
        return Results.NoContent();
    }

    /// <summary>E14. Books a follow-up on the IST day picked (a past one is at once overdue); an open quote then waits on it.</summary>
    private static IResult SetFollowUp(int id, FollowUpBody req, HttpContext http, Store store)
    {
        var day = req.Date.Date;
        if (day == default)
            return ApiError.Result(400, "Choose a day for the follow-up.");
        var me = http.Me();
        lock (store.Gate)
        {
            if (Find(http, store, id) is not { } q)
                return ApiError.Result(404, "That quote was not found.");
            store.FollowUps.Add(new FollowUpRecord
            {
                Id = store.NextId<FollowUpRecord>(), TenantId = q.TenantId, QuoteId = q.Id, SalesPersonId = me.User.Id,
                ScheduledDate = day, Notes = req.Notes?.Trim() ?? "", CreatedBy = me.User.Id,
            });
            if (q.Status is QuoteStatus.Draft or QuoteStatus.Sent)
                q.Status = QuoteStatus.FollowUpPending;
        }
        return Results.NoContent();
    }

    /// <summary>E15. The tenant's follow-ups, done ones too, soonest first; the day travels without a zone.</summary>
    private static List<FollowUpDto> FollowUps(HttpContext http, Store store)
    {
        var tenantId = http.Me().TenantId;
        lock (store.Gate)
            return store.FollowUps.Where(f => f.TenantId == tenantId).OrderBy(f => f.ScheduledDate).ThenBy(f => f.Id)
                .Select(f => new FollowUpDto(f.Id, f.IsCompleted, DateTime.SpecifyKind(f.ScheduledDate, DateTimeKind.Unspecified),
                    store.Quotes.First(q => q.Id == f.QuoteId).QuoteNumber))
                .ToList();
    }

    /// <summary>E16. Marks the follow-up done, keeping the first time it was.</summary>
    private static IResult Complete(int id, CompleteFollowUpBody? req, HttpContext http, Store store)
    {
        var tenantId = http.Me().TenantId;
        lock (store.Gate)
        {
            if (store.FollowUps.FirstOrDefault(f => f.Id == id && f.TenantId == tenantId) is not { } followUp)
                return ApiError.Result(404, "That follow-up was not found.");
            if (!followUp.IsCompleted)
            {
                followUp.IsCompleted = true;
                followUp.CompletedAt = followUp.UpdatedAt = DateTime.UtcNow;
                if (!string.IsNullOrWhiteSpace(req?.Notes))
                    followUp.Notes = req.Notes.Trim();
            }
        }
        return Results.NoContent();
    }

    /// <summary>E17. The tenant's clients by name.</summary>
    private static List<ClientDto> Clients(HttpContext http, Store store)
    {
        var tenantId = http.Me().TenantId;
        lock (store.Gate)
            return store.Clients.Where(c => c.TenantId == tenantId && !c.IsDeleted).OrderBy(c => c.Name)
                .Select(c => new ClientDto(c.Id, c.Name, c.PhoneNumber)).ToList();
    }

    private static QuoteRecord? Find(HttpContext http, Store store, int id) =>
        store.Quotes.FirstOrDefault(q => q.Id == id && q.TenantId == http.Me().TenantId);

    private static ClientDto? ClientOf(Store store, QuoteRecord quote) =>
        store.Clients.Where(c => c.Id == quote.ClientId).Select(c => new ClientDto(c.Id, c.Name, c.PhoneNumber)).FirstOrDefault();
}
