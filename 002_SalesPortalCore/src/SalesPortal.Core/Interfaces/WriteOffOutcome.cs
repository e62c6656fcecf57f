namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Discrete failure mode for a write-off attempt. Endpoint maps to an HTTP
/// status. Kept narrow on purpose — adding new states should be a deliberate
/// endpoint contract change.
/// </summary>
public enum WriteOffOutcome
{
    /// <summary>
    /// No explicit values: Ok is 0 and the default, and inserting a member renumbers every member
    /// after it.
    /// </summary>
    Ok,
    NotFound,
    InvalidAmount,
    ExceedsOutstanding,
    ReasonRequired,
    InvoiceNotFound,
    AlreadyReversed,
}
