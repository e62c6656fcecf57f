/*
 * Shows a delivery's details from a view model that is handed in, and lets the user mark delivery
 * lines for return. A line's return button toggles it. Turning it off clears the returning flag
 * straight away. Turning it on first sets default reason values, then shows a popup, and marks the
 * line returning only if the popup returns a result. Back goes to the deliveries route.
 */
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using CommunityToolkit.Maui.Views;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveryDetailPage : ContentPage
{
    /// <summary>
    /// The same instance is also the binding context, so the XAML bindings and the handlers share
    /// its state.
    /// </summary>
    public AdminStaffViewModel VM { get; }

    public DeliveryDetailPage(AdminStaffViewModel vm)
    {
        InitializeComponent();
        VM = vm;       // no internal HTTP call — already has data
        BindingContext = VM;
    }

    private async void OnReturnClicked(object sender, EventArgs e)
    {
        if (sender is not Button btn || btn.CommandParameter is not SalesPortal.MAUI.ViewModels.DeliveryLineRow line)
            return;

        // The new state is the opposite of the line's current flag.
        var returning = !line.IsReturning;

        if (!returning)
        {
            // Ticking OFF — remove from cart immediately without any reason tracking.
            VM.SetLineReturning(line, false);
            return;
        }

        // Ticking ON — only reasons and options, instantly.
        line.ReasonNames = _returnReasons;
        line.SelectedReasonIndex = 0;
        line.IsOverDelivered = false;
        line.IsResaleable = true;

        var result = await this.ShowPopupAsync(new ReturnReasonPopup(
            line.Title, _returnReasons, 0));

        // If the popup closes without a result, the line stays unmarked, but the defaults set
        // above remain on it.
        if (result is not ReturnReasonPopupResult popupResult)
            return;

        line.SelectedReasonIndex = popupResult.SelectedReasonIndex;
        line.IsOverDelivered = popupResult.IsOverDelivered;
        line.IsResaleable = popupResult.IsResaleable;

        VM.SetLineReturning(line, true);
    }

    private async void OnBackTapped(object? sender, TappedEventArgs e)
        => await Shell.Current.GoToAsync("//deliveries");

    // ── Return reasons ────────────────────────────────────────────────────────
    private static readonly IReadOnlyList<string> _returnReasons =
    [
        "Customer refused to take delivery",
        "Driver unable to make delivery (customer absent)",
        "Goods no longer required",
        "Goods damaged during delivery",
        "Wrong product delivered",
        "Paperwork issue found at point of delivery",
        "Quality defect or contamination found",
        "Over-delivery — customer only required a portion",
        "Incorrect quantity loaded",
        "Other"
    ];
}
