using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.Models;

/// <summary>One quote in the lists: enough to find it by number or client and to total the accepted ones.</summary>
public record QuoteSummaryModel(
    int Id, string QuoteNumber, ClientModel? Client, QuoteStatus Status, decimal TotalAmount, DateTime CreatedAt);

/// <summary>The quote a detail screen is showing, with the totals the server works out; the actions on it go by its id.</summary>
public record QuoteDetailModel(
    int Id, string QuoteNumber, string Title, ClientModel? Client, QuoteStatus Status, List<QuoteLineModel> Items,
    List<QuoteTotalModel> Totals, decimal TotalAmount, DateTime? ValidUntil, DateTime? FollowUpDate);

/// <summary>One line of a quote: its own discount and tax are in its total.</summary>
public record QuoteLineModel(
    string Description, string Unit, decimal Quantity, decimal UnitPrice, decimal DiscountPercent, decimal TaxPercent, decimal LineTotal);

/// <summary>One row under the lines (items total, discount, taxable, tax, total), as the server labels it.</summary>
public record QuoteTotalModel(string Label, decimal Amount);

/// <summary>A quote's follow-up call, sorted into overdue, today and upcoming by its IST date.</summary>
public record FollowUpModel(int Id, bool IsCompleted, DateTime ScheduledDate, string QuoteNumber = "");

/// <summary>A client a quote is made out to; the search reads the name and phone number.</summary>
public record ClientModel(int Id, string Name, string PhoneNumber = "");
