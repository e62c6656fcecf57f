/*
 * Inbox message states; numbering starts at one with Pending, zero unnamed.
 */
namespace SalesPortal.Core.Enums;

public enum InboxMessageStatus
{
    Pending = 1,
    Replied = 2,
    Ignored = 3
}
