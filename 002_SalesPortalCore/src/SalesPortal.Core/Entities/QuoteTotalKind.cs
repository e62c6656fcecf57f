/*
 * Kinds of quote total; Amount, being zero, is the enum's default value.
 */
namespace SalesPortal.Core.Entities;

public enum QuoteTotalKind
{
    Amount = 0,
    Deduction = 1,
    Taxable = 2,
    Tax = 3,
    GrandTotal = 4
}
