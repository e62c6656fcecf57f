/*
 * Supported accounting packages; a new tenant configuration defaults to Busy.
 */
namespace SalesPortal.Core.Enums;

public enum AccountingProvider
{
    Busy = 1,
    Tally = 2,
    Zoho = 3
}
