namespace SalesPortal.Core.Enums;

public enum LedgerEntryType
{
    /// <summary>
    /// Invoice and Adjustment raise the balance. Payment, CreditNote and WriteOff lower it.
    /// </summary>
    Invoice = 1,
    Payment = 2,
    CreditNote = 3,
    Adjustment = 4,

    /// <summary>
    /// A forgiven debt — reduces what the shop owes like a CreditNote,
    /// but named distinctly so a report can tell returned stock apart
    /// from an uncollectable balance (see ShopWriteOff).
    /// </summary>
    WriteOff = 5
}
