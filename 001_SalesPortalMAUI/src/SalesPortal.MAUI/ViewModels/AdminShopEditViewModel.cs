/*
 * Drives one form that either creates a shop or edits an existing one, depending on the shop id
 * that Shell passes in through the route query. Setting a positive id fetches the shop from
 * field/admin/shops/{id} and copies it into the bindable fields. Save validates the text fields,
 * normalises the credit limit and GST number, and posts the whole form to field/admin/shops with
 * the id, so zero is sent for a new shop. Load and save both report problems through Message and
 * toggle IsBusy, and a successful save or a cancel pops back one page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Create or edit a shop. <see cref="ShopId"/> zero means create; anything
/// else loads that shop into the form by id — shop ids are small integers,
/// so no encoding is needed for a route segment.
/// </summary>
[QueryProperty(nameof(ShopId), "shopId")]
public partial class AdminShopEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty] private int _shopId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _shopName = "";
    [ObservableProperty] private string? _ownerName;
    [ObservableProperty] private string? _phone;
    [ObservableProperty] private string? _category;
    [ObservableProperty] private string? _city;
    [ObservableProperty] private string? _address;
    [ObservableProperty] private string? _creditLimit;
    [ObservableProperty] private string? _gstNumber;
    [ObservableProperty] private string? _locationNote;

    public AdminShopEditViewModel(IApiService api)
    {
        _api = api;
    }

    /// <summary>
    /// Title is computed from ShopId, so OnShopIdChanged has to raise its change notification by
    /// hand.
    /// </summary>
    public string Title => ShopId > 0 ? "Edit shop" : "Add shop";

    /// <summary>
    /// The generated setter calls this only when the id actually changes. The load is started
    /// without awaiting because a property setter cannot await, and LoadAsync catches its own
    /// errors.
    /// </summary>
    partial void OnShopIdChanged(int value)
    {
        if (value > 0) _ = LoadAsync();
        OnPropertyChanged(nameof(Title));
    }

    private async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var s = await _api.GetAsync<AdminShopDto>($"field/admin/shops/{ShopId}");
            if (s is null) { Message = "That shop could not be loaded."; return; }

            ShopName = s.ShopName;
            OwnerName = s.OwnerName;
            Phone = s.Phone;
            Category = s.Category;
            City = s.City;
            Address = s.Address;
            GstNumber = s.GstNumber;
            // Shown with up to two decimals and no trailing zeros: 1500 becomes "1500" and 1500.50
            // becomes "1500.5".
            CreditLimit = s.CreditLimit?.ToString("0.##");

            // Coordinates are only displayed here; the form has no fields for them, and save sends
            // them as null.
            LocationNote = s.Latitude.HasValue && s.Longitude.HasValue
                ? $"Anchored at {s.Latitude:0.00000}, {s.Longitude:0.00000} — fixed once set."
                : "No GPS anchor saved. A salesperson can capture one at the shop door.";
        }
        catch (Exception ex)
        {
            Message = "Could not load the shop: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(ShopName))
        {
            Message = "A shop name is required.";
            return;
        }

        // A blank limit means no limit and is sent as null. Parsing uses the current culture's
        // number format.
        decimal? credit = null;
        if (!string.IsNullOrWhiteSpace(CreditLimit))
        {
            if (!decimal.TryParse(CreditLimit, out var parsed))
            {
                Message = "Credit limit must be a number, or left blank for no limit.";
                return;
            }
            credit = parsed;
        }

        // A GST number is 15 characters. Anything else is a mistake worth
        // catching now rather than at invoicing.
        var gst = GstNumber?.Replace(" ", "").Replace("-", "").Trim();
        // Spaces and hyphens are stripped before counting, so "12 34-5" is checked as "12345",
        // which has five characters and is rejected. A value that is empty after stripping is sent
        // as null.
        if (!string.IsNullOrEmpty(gst) && gst.Length != 15)
        {
            Message = $"A GST number is 15 characters — this one has {gst.Length}. " +
                      "Leave it blank if the shop is not registered.";
            return;
        }

        IsBusy = true;
        try
        {
            await _api.PostAsync<object>("field/admin/shops", new
            {
                shopId = ShopId,
                shopName = ShopName.Trim(),
                ownerName = OwnerName,
                phone = Phone,
                category = Category,
                city = City,
                address = Address,
                latitude = (double?)null,   // GPS anchors are captured at the door, not typed
                longitude = (double?)null,
                creditLimit = credit,
                gstNumber = string.IsNullOrEmpty(gst) ? null : gst,
            });

            if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
    }
}
