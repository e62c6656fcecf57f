/*
 * Shows an order book page whose rows can be turned into proforma PDFs. A filter change or the
 * page appearing reloads the list through the shared view model. Tapping a row with an estimate
 * image runs location capture, then a confirmation, then proforma creation, and shows either a
 * success page or an error alert.
 */
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using SalesPortal.Core.Constants;
using SalesPortal.MAUI.Helpers;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.MAUI.Views;

namespace SalesPortal.MAUI.Pages;

public partial class OrderBookPage : ContentPage
{
    private readonly AdminStaffViewModel _vm = new();

    public OrderBookPage()
    {
        InitializeComponent();
        BindingContext = _vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning from the modal also refreshes the list.
        await _vm.LoadOrderBookAsync();
    }

    private async void OrderFilter_ValueChanged(object? sender, ValueChangedEventArgs e)
    {
        // A cleared selection falls back to the All filter rather than storing null.
        _vm.OrderBookFilter = e.NewValue?.ToString() ?? EmployeeOrderFilters.All;
        await _vm.LoadOrderBookAsync();
    }

    private async void Order_Tapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not OrderBookRow row) return;
        // Rows without an estimate image cannot be proformed, so the tap is ignored.
        if (string.IsNullOrEmpty(row.Order.EstimateImagePath)) return;

        string locationResult = await this.ShowPopupAsync(new EmployeeLocationCapturePopup());
        if (locationResult != "confirmed") return;

        var location = VehicleLocationService.LastSavedLocation;
        // With no saved location, the proforma is created with 0,0 coordinates.
        double lat = location?.Latitude ?? 0;
        double lon = location?.Longitude ?? 0;

        bool confirmed = await Application.Current!.MainPage!.DisplayAlert(
            "Confirm Proforma",
            $"Generate and save proforma PDF for {row.Order.ShopName}?\n\n" +
            "This will create the PDF, save it to the relevant folders, and mark the estimate as proformed.",
            "Confirm", "Cancel");

        if (!confirmed) return;

        ProformaResult result = await _vm.CreateProformaAndSaveAsync(row.Order, lat, lon);
        // Success needs both PDF paths, since the success page takes both.
        if (result.Success && !string.IsNullOrEmpty(result.NamProPdfPath) && !string.IsNullOrEmpty(result.VoucherPdfPath))
        {
            await _vm.LoadOrderBookAsync();
            await Navigation.PushModalAsync(new CreateProformaSuccessPage(result.NamProPdfPath, result.VoucherPdfPath, []));
        }
        else
        {
            // When the view model reports no error text, a generic message is shown.
            await Application.Current!.MainPage!.DisplayAlert("Error", result.Error ?? "Failed to create proforma PDFs.", "OK");
        }
    }
}
