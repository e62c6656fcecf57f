/*
 * Names the order-book filters; All is 0, so an unset value means All.
 */
namespace SalesPortal.Core.Interfaces;

public enum OrderBookFilter
{
    All = 0,
    Pending = 1,
    Delivered = 2,
    Cancelled = 3,
    WaitingForDispatch = 4,
    Dispatched = 5,
    NotDelivered = 6,
}
