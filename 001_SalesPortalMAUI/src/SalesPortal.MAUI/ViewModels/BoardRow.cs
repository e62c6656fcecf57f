using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One row on the board.
/// </summary>
public class BoardRow
{
    /// <summary>
    /// Rows are read-only once built; every label and colour below is derived from these values.
    /// </summary>
    public int DeliveryId { get; init; }
    public int FieldOrderId { get; init; }
    public string ShopName { get; init; } = "";
    public int? ShopId { get; init; }
    public DateTime ScheduledDate { get; init; }
    public DeliveryStatus Status { get; init; }
    public string? ShopPhone { get; init; }
    public string? BillNumber { get; init; }
    public string? DeliveryPersonName { get; init; }
    public string? VehicleRegistration { get; init; }
    public decimal AmountDue { get; init; }
    public decimal AmountCollected { get; init; }
    /// <summary>Collected back at the office by someone other than the driver — added to what the driver brought in before working out what is still owed.</summary>
    public decimal OfficeCollected { get; init; }
    public decimal ReturnedAmount { get; init; }
    public int PendingReturnCount { get; init; }
    public string? FailureReason { get; init; }

    /// <summary>Brought in either way, so the clerk knows where each rupee actually was.</summary>
    public decimal TotalCollected => AmountCollected + OfficeCollected;

    /// <summary>
    /// Never shown below zero, even when money in plus returns exceeds the bill. For example, due
    /// 1000, driver 600, office 300, returned 200 gives -100, shown as 0.
    /// </summary>
    public decimal Outstanding => Math.Max(0, AmountDue - TotalCollected - ReturnedAmount);
    /// <summary>
    /// Blank parts are dropped, so with one part there is no dangling separator. With neither part
    /// this is empty and HasAssignment is false.
    /// </summary>
    public string Assignment => string.Join(" · ", new[] { DeliveryPersonName, VehicleRegistration }.Where(s => !string.IsNullOrWhiteSpace(s)));
    public bool HasAssignment => !string.IsNullOrWhiteSpace(Assignment);
    public bool HasOfficeCollection => OfficeCollected > 0;
    public string OfficeLabel => $"{OfficeCollected:N2} received at the office";
    public bool HasReturns => ReturnedAmount > 0;
    public string ReturnedLabel => $"Returned {ReturnedAmount:N2}";
    public bool HasPendingReturns => PendingReturnCount > 0;
    /// <summary>
    /// Only called on when HasPendingReturns is true, so zero never reaches the plural wording.
    /// </summary>
    public string PendingReturnLabel => PendingReturnCount == 1 ? "1 return awaiting approval" : $"{PendingReturnCount} returns awaiting approval";

    /// <summary>
    /// One word for where a drop sits.
    /// </summary>
    public string StatusLabel => Status switch
    {
        DeliveryStatus.Pending => "Pending",
        DeliveryStatus.InTransit => "Out for delivery",
        DeliveryStatus.Delivered => "Delivered",
        DeliveryStatus.Failed => "Failed",
        DeliveryStatus.PartiallyDelivered => "Part delivered",
        _ => Status.ToString(),
    };

    /// <summary>
    /// Uses the app's theme tokens rather than named Material blues, so switching themes
    /// recolours the board.
    /// </summary>
    public Color StatusColor => Status switch
    {
        DeliveryStatus.Delivered => ThemeColors.Get("Success"),
        DeliveryStatus.Failed => ThemeColors.Get("Danger"),
        DeliveryStatus.PartiallyDelivered => ThemeColors.Get("Warning"),
        _ => ThemeColors.Get("TextMuted"),
    };
}
