using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IOrderBookService
{
    /// <summary>
    /// Orders the calling user can see in the unified order book.
    /// • Admin   → every order in the tenant (or every tenant for a super-admin).
    /// • Manager → every order placed by a staff member under this manager.
    /// • Staff / Sales → orders the user placed plus orders placed against shops they covered via routes.
    /// Results are ordered by <see cref="Order.PlacedAt"/> descending.
    /// </summary>
    Task<IReadOnlyList<OrderListItemDto>> GetMyOrderBookAsync(OrderBookQuery query);
}

/// <summary>Convenience filters applied in addition to role-based access.</summary>
public enum OrderBookFilter
{
    All = 0,
    Placed = 1,
    Accepted = 2,
    Delivered = 3,
    Rejected = 4,
    Today = 10,
    ThisMonth = 11,
}
