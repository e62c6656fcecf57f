using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SalesPortal.Core.Time;

namespace SalesPortal.MAUI.ViewModels
{
    /// <summary>
    /// One pick-able order on the Plan deliveries screen. Only the
    /// IsSelected flag is observable — everything else is set once at
    /// construction time from the Core order shape.
    /// </summary>
    public partial class PlannableOrder : ObservableObject
    {
        /// <summary>
        /// Nothing is validated here. A blank order number falls back to the id in Reference, and a
        /// blank address is dropped from Subtitle.
        /// </summary>
        public PlannableOrder(
            int orderId, string orderNumber, string shopName, string shopAddress,
            decimal totalAmount, DateTime? requestedDate, DateTime placedAt, int itemCount)
        {
            OrderId = orderId;
            OrderNumber = orderNumber;
            ShopName = shopName;
            ShopAddress = shopAddress;
            TotalAmount = totalAmount;
            RequestedDate = requestedDate;
            PlacedAt = placedAt;
            ItemCount = itemCount;
        }

        /// <summary>
        /// These are get-only and set once in the constructor, so they never raise change
        /// notifications.
        /// </summary>
        public int OrderId { get; }
        public string OrderNumber { get; }
        public string ShopName { get; }
        public string ShopAddress { get; }
        public decimal TotalAmount { get; }
        public DateTime? RequestedDate { get; }
        public DateTime PlacedAt { get; }
        public int ItemCount { get; }

        /// <summary>Order number if present, else the bare id with a hash.</summary>
        public string Reference => string.IsNullOrWhiteSpace(OrderNumber) ? $"Order #{OrderId}" : OrderNumber;

        /// <summary>"16 Jun · 3 items · shop address" — the quiet second line.</summary>
        public string Subtitle => string.Join(" · ", new[]
        {
            $"{PlacedAt.ToIst():dd MMM}",
            ItemCount == 1 ? "1 item" : $"{ItemCount} items",
            ShopAddress
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

        /// <summary>Shown only when the shop asked for a specific date.</summary>
        public string? RequestedLabel => RequestedDate.HasValue ? $"Shop asked for {RequestedDate:dd MMM}" : null;

        /// <summary>
        /// The toolkit generates a public IsSelected property from this field, which raises
        /// PropertyChanged on each change. The class must stay partial for that, and this is the
        /// only member that notifies.
        /// </summary>
        [ObservableProperty] private bool _isSelected;
    }
}
