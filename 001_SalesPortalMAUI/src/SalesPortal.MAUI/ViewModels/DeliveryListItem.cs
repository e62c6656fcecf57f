/*
 * Turns one delivery's raw fields into the text, flags and colour that a list row binds to. Data
 * comes in only through init-only properties, and every label is computed again on each read
 * rather than stored. OutcomeLabel joins a returned-value part, shown only when above zero, with
 * either the amount still owed or "Settled". Owed amounts of 0.005 or less count as settled, so
 * 120 returned and 0.004 owed reads "120.00 came back · Settled".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// A delivery from one admin staff member's day grid, already worded for display.
public partial class DeliveryListItem : ObservableObject
{
    public int Id { get; init; }
    public string ShopName { get; init; } = "";
    public DateTime ScheduledDate { get; init; }
    public string? ShopPhone { get; init; }
    public string? ShopAddress { get; init; }
    public double? ShopLatitude { get; init; }
    public double? ShopLongitude { get; init; }
    public string? BillNumber { get; init; }
    public decimal AmountDue { get; init; }
    public decimal AmountCollected { get; init; }
    public DeliveryStatus Status { get; init; }
    public bool IsCompleted { get; init; }
    public DateTime? DeliveredAt { get; init; }

    // The value of goods that came back, and what is still outstanding once that's netted off.
    public decimal ReturnedValue { get; init; }
    public decimal StillOwed { get; init; }
    public string? DeliveryPersonName { get; init; }

    /// <summary>
    /// DeliveryPersonLabel is built even when this is false, and then it reads "Delivered by " with
    /// nothing after it.
    /// </summary>
    public bool HasDeliveryPerson => !string.IsNullOrWhiteSpace(DeliveryPersonName);
    public string DeliveryPersonLabel => $"Delivered by {DeliveryPersonName}";

    /// <summary>
    /// Completed rows show the delivery time converted with Ist.ToIst, such as "Delivered 14:30".
    /// With no DeliveredAt, the trailing space is trimmed to leave "Delivered". Open rows compare
    /// the scheduled date with Ist.Today to show "Today" or "Yesterday", and otherwise show day and
    /// short month.
    /// </summary>
    public string DateLabel => IsCompleted
        ? $"Delivered {(DeliveredAt.HasValue ? Ist.ToIst(DeliveredAt.GetValueOrDefault()).ToString("HH:mm") : "")}".Trim()
        : ScheduledDate.Date == Ist.Today ? "Today"
        : ScheduledDate.Date == Ist.Today.AddDays(-1) ? "Yesterday"
        : ScheduledDate.ToString("dd MMM");

    public string BillLabel => string.IsNullOrWhiteSpace(BillNumber) ? "No bill number" : "Bill " + BillNumber;

    /// <summary>
    /// Like DateLabel, this picks its wording from IsCompleted rather than from Status.
    /// </summary>
    public string AmountLabel => IsCompleted
        ? $"Billed {AmountDue:N2} · collected {AmountCollected:N2}"
        : $"{AmountDue:N2} due";

    /// What actually came back, if anything, and what is still outstanding once that's
    /// netted off, or "Settled" when nothing is.
    public string OutcomeLabel => string.Join(" · ", new[]
    {
        ReturnedValue  > 0       ? $"{ReturnedValue:N2} came back" : null,
        StillOwed      > 0.005m  ? $"{StillOwed:N2} still owed"    : "Settled",
    }.Where(s => s != null));

    public bool HasPhone => !string.IsNullOrWhiteSpace(ShopPhone);

    /// <summary>
    /// Only Pending and OutForDelivery count as open; Delivered, Failed and PartiallyDelivered do
    /// not.
    /// </summary>
    public bool IsOpen => Status is DeliveryStatus.Pending or DeliveryStatus.OutForDelivery;

    /// <summary>
    /// Any status not listed here falls back to its enum name.
    /// </summary>
    public string StatusLabel => Status switch
    {
        DeliveryStatus.Pending         => "Pending",
        DeliveryStatus.OutForDelivery  => "Out for delivery",
        DeliveryStatus.Delivered       => "Delivered",
        DeliveryStatus.Failed          => "Failed",
        DeliveryStatus.PartiallyDelivered => "Part delivered",
        _                              => Status.ToString(),
    };

    /// <summary>
    /// Any status other than the four listed, including Pending, gets the TextSubtle colour.
    /// </summary>
    public Color StatusColor => Status switch
    {
        DeliveryStatus.Delivered => ThemeColors.Get("Success", "#0F172A"),
        DeliveryStatus.Failed    => ThemeColors.Get("Danger", "#0F172A"),
        DeliveryStatus.PartiallyDelivered => ThemeColors.Get("Warning", "#0F172A"),
        DeliveryStatus.OutForDelivery     => ThemeColors.Get("Brand", "#0F172A"),
        _ => ThemeColors.Get("TextSubtle", "#0F172A"),
    };
}
