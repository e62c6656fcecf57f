namespace SalesPortal.Core.Enums;

public enum QuoteStatus
{
    /// <summary>
    /// Draft is 1, so 0 names no status. Completed is terminal.
    /// </summary>
    Draft = 1,
    Sent = 2,
    FollowUpPending = 3,
    Accepted = 4,
    Rejected = 5,
    Expired = 6,

    /// <summary>
    /// Terminal state once every line of the quote has been resolved.
    /// </summary>
    Completed = 7
}
