/*
 * Lists the results a nudge send can report; values start at 1, so the default 0 names none.
 */
namespace SalesPortal.Core.Interfaces;

public enum NudgeSendResult
{
    Sent = 1,
    Scheduled = 2,
    AlreadySentToday = 3,
    NotConfigured = 4,
    InvalidRecipient = 5,
    NoRecipient = 6,
    Failed = 7,
}
