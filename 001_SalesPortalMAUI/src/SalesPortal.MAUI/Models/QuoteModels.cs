using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.Models;

/// <summary>One quote in the lists: enough to find it by number or client and to total the accepted ones.</summary>
public record QuoteSummaryModel(
    int Id, string QuoteNumber, ClientModel? Client, QuoteStatus Status, decimal TotalAmount, DateTime CreatedAt);

/// <summary>The quote a detail screen is showing; the actions on it go by its id.</summary>
public record QuoteDetailModel(int Id);

/// <summary>A quote's follow-up call, sorted into overdue, today and upcoming by its IST date.</summary>
public record FollowUpModel(int Id, bool IsCompleted, DateTime ScheduledDate);

/// <summary>A client a quote is made out to; the search reads the name and phone number.</summary>
public record ClientModel(int Id, string Name, string PhoneNumber = "");
