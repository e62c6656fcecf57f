using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Models;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One order in a shop's list: just the fields the page binds to.
/// </summary>
public class ShopOrderRow
{
    /// <summary>
    /// Id is also the click target and the fallback reference when OrderNumber is blank.
    /// </summary>
    public int Id { get; init; }
    public string? OrderNumber { get; init; }
    public FieldOrderStatus Status { get; init; }

    public DateTime PlacedAt { get; init; }

    /// <summary>When the shop asked for the goods (may be null = any time).</summary>
    public DateTime? DeliveryDate { get; init; }

    public string? PlacedByName { get; init; }

    public decimal SubTotal { get; init; }
    public decimal DiscountAmount { get; init; }
    public decimal GstAmount { get; init; }
    public decimal TotalAmount { get; init; }
    public int ItemCount { get; init; }
    public string? Notes { get; init; }

    /// <summary>
    /// The system sales bill, when one has been issued. Until then the
    /// order reference (<see cref="Reference"/>) stands in.
    /// </summary>
    public string? BillNumber { get; init; }

    /// <summary>Who placed it.</summary>
    public int? PlacedByUserId { get; init; }

    /// <summary>Plain data, so the table binding can carry one click target per row.</summary>
    public object ClickItemId => Id;

    /// <summary>What the shop quotes back to us.</summary>
    public string Reference => !string.IsNullOrWhiteSpace(OrderNumber) ? OrderNumber! : $"Order #{Id}";

    /// <summary>
    /// Dispatched has the same value as OutForDelivery, so it also shows "Out for delivery". An
    /// unlisted value shows its raw enum name.
    /// </summary>
    public string StatusLabel => Status switch
    {
        FieldOrderStatus.Draft => "Draft",
        FieldOrderStatus.Placed => "Placed",
        FieldOrderStatus.Approved => "Approved",
        FieldOrderStatus.OutForDelivery => "Out for delivery",
        FieldOrderStatus.Delivered => "Delivered",
        FieldOrderStatus.Cancelled => "Cancelled",
        _ => Status.ToString(),
    };

    /// <summary>Delivered is positive, cancelled is negative, everything in between waiting on action.</summary>
    public Color StatusColor => Status switch
    {
        FieldOrderStatus.Delivered => ThemeColors.Get("Success"),
        FieldOrderStatus.Cancelled => ThemeColors.Get("Danger"),
        FieldOrderStatus.OutForDelivery => ThemeColors.Get("Info"),
        _ => ThemeColors.Get("Warning"),
    };

    /// <summary>
    /// Blank parts are dropped, so with no PlacedByName the subtitle is just the IST date and the
    /// item count. One item reads "1 item", anything else "N items".
    /// </summary>
    public string Subtitle => string.Join(" · ", new[]
    {
        $"{Ist.ToIst(PlacedAt):dd MMM yyyy}",
        ItemCount == 1 ? "1 item" : $"{ItemCount} items",
        PlacedByName,
    }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// Null gives no label at all rather than an empty one.
    /// </summary>
    public string? RequestedDeliveryLabel => DeliveryDate is { } d ? $"Shop asked for {d:dd MMM yyyy}" : null;

    /// <summary>Null until there is a system bill behind the order.</summary>
    public string? BillLabel => string.IsNullOrWhiteSpace(BillNumber) ? null : "Bill " + BillNumber;

    public bool HasBill => !string.IsNullOrWhiteSpace(BillNumber);

    /// <summary>Tax line is only worth its own floor when there's tax to show.</summary>
    public bool HasGst => GstAmount > 0;

    /// <summary>Notes is optional: a floor over an empty card is just noise.</summary>
    public bool HasNotes => !string.IsNullOrWhiteSpace(Notes);

    /// <summary>
    /// This row's delivery date, if one has been scheduled.
    /// </summary>
    public DateTime? ScheduledDate { get; init; }

    public DeliveryStatus? DeliveryStatus { get; init; }

    /// <summary>Who will bring it — null until a driver is named.</summary>
    public string? DeliveryPersonName { get; init; }

    /// <summary>One line for the shop to glance at — who, what day, and where that stands.</summary>
    public string DeliveryLabel
    {
        get
        {
            // Only the scheduled date decides whether a delivery exists. Status is looked at only
            // when nothing is scheduled.
            if (ScheduledDate is not { } on)
            {
                // A cancelled order never goes out, so there is nothing to say.
                return Status == FieldOrderStatus.Cancelled
                    ? ""
                    : "Not scheduled for delivery";
            }

            // A blank or whitespace name counts as no driver named.
            var who = string.IsNullOrWhiteSpace(DeliveryPersonName) ? "no delivery person yet" : DeliveryPersonName;
            return $"{DeliveryStatus} · {on:dd MMM} · {who}";
        }
    }

    /// <summary>The card hides its whole delivery section when there's nothing to say.</summary>
    public bool HasDeliveryLabel => !string.IsNullOrWhiteSpace(DeliveryLabel);

    /// <summary>
    /// The ScheduledDate arm must stay first, because an unscheduled row shows Warning whatever
    /// DeliveryStatus holds. Scheduled rows that are pending, out, partly delivered or without a
    /// status all fall to Info.
    /// </summary>
    public Color DeliveryColor => DeliveryStatus switch
    {
        _ when ScheduledDate is null => ThemeColors.Get("Warning"),
        SalesPortal.Core.Enums.DeliveryStatus.Delivered => ThemeColors.Get("Success"),
        SalesPortal.Core.Enums.DeliveryStatus.Failed => ThemeColors.Get("Danger"),
        _ => ThemeColors.Get("Info"),
    };
}

/// <summary>
/// One line of a shop's order, as shown on its detail screen.
/// Observable because the same screen records what the shop actually took
/// and why anything came back.
/// </summary>
public partial class ShopOrderLine : ObservableObject
{
    public int? FieldOrderItemId { get; init; }
    public string ProductName { get; init; } = "";
    public string? VariantLabel { get; init; }
    public string? Sku { get; init; }
    public string? Unit { get; init; }
    public decimal Quantity { get; init; }
    public decimal SellingPrice { get; init; }
    public decimal DiscountPercent { get; init; }
    public decimal GstPercent { get; init; }
    public decimal LineTotal { get; init; }
    public bool MandatorySkuFlagged { get; init; }

    /// <summary>
    /// These attributes refresh the dependent labels when the door outcome is recorded after the
    /// line is built.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasDoorOutcome), nameof(DeliveredLabel))]
    public partial decimal? DeliveredQuantity { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReturn), nameof(ReturnedLabel))]
    public partial decimal ReturnedQuantity { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ReturnedLabel))]
    public partial string? ReturnReason { get; set; }

    /// <summary>
    /// The "2 PC × 65.00 · less 2% · GST 18%" working — one sentence instead
    /// of six, so a shop owner checking a bill against the order doesn't have
    /// to glue the numbers back into a total themselves.
    /// </summary>
    public string Working
    {
        get
        {
            // "0.##" drops trailing zeros, so 2.50 PC reads "2.5 PC". With no unit only the number
            // shows.
            var unit = string.IsNullOrWhiteSpace(Unit) ? $"{Quantity:0.##}" : $"{Quantity:0.##} {Unit}";
            // The price uses N2, so 65 reads "65.00" and 1234.5 reads "1,234.50". A line of 2 PC
            // at 65 with a 2% discount and no GST reads "2 PC × 65.00 · less 2%".
            var parts = new List<string> { $"{unit} × {SellingPrice:N2}" };

            // Only mention a charge that's actually there — a flat "GST 0%"
            // next to every line is just noise.
            if (DiscountPercent > 0)
            {
                parts.Add($"less {DiscountPercent:0.##}%");
            }
            if (GstPercent > 0)
            {
                parts.Add($"GST {GstPercent:0.##}%");
            }

            return string.Join(" · ", parts);
        }
    }

    /// <summary>Null when the line has no SKU.</summary>
    public string? SkuLabel => string.IsNullOrWhiteSpace(Sku) ? null : "SKU " + Sku;

    public bool HasSku => !string.IsNullOrWhiteSpace(Sku);

    public string Title => string.IsNullOrWhiteSpace(VariantLabel) ? ProductName : $"{ProductName} · {VariantLabel}";

    public bool HasReturn => ReturnedQuantity > 0;

    /// <summary>True once the door has said how much of this line the shop took.</summary>
    public bool HasDoorOutcome => DeliveredQuantity is not null;
    /// <summary>
    /// 8 of 10 PC taken reads "Delivered 8 PC of 10 PC". Null means the door has not reported yet,
    /// which is not the same as zero taken.
    /// </summary>
    public string? DeliveredLabel => DeliveredQuantity is { } d ? "Delivered " + WithUnit(d) + " of " + WithUnit(Quantity) : null;
    /// <summary>
    /// A null reason still shows the returned amount, with "no reason recorded" in place of the
    /// reason.
    /// </summary>
    public string? ReturnedLabel => HasReturn ? "Came back " + WithUnit(ReturnedQuantity) + " — " + (ReturnReason ?? "no reason recorded") : null;

    private string WithUnit(decimal q) => string.IsNullOrWhiteSpace(Unit) ? $"{q:0.##}" : $"{q:0.##} {Unit}";
}
