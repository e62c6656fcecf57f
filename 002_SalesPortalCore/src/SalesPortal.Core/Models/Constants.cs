namespace SalesPortal.Core.Models;

public static class Constants
{
    /// <summary>The words that mark an inbox mail as an enquiry when the tenant has set none.</summary>
    public const string DefaultInboxKeywords = "quote,quotation,enquiry,inquiry,price";
}
