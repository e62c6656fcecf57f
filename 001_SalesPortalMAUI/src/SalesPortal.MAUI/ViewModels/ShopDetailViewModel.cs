using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One shop, read-only: who it is, where it stands (approval, beats, balance), and the ways on from it — its
/// orders, or the edit form. Reached from the salesman's shop list and the admin's, so it loads on every
/// appearing: coming back from the edit form shows what was saved.
/// </summary>
[QueryProperty(nameof(ShopId), "shopId")]
public partial class ShopDetailViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;

    [ObservableProperty] private int _shopId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private AdminShopRow? _shop;

    /// <summary>Only the people the edit form is for see it; the server still decides on save.</summary>
    [ObservableProperty] private bool _canEdit;

    public ShopDetailViewModel(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        if (ShopId <= 0) return;
        IsBusy = true;
        try
        {
            var me = await _auth.GetCurrentUserAsync();
            CanEdit = me?.Role is UserRole.OwnerAdmin or UserRole.ManagerAdmin;

            var s = await _api.GetAsync<AdminShopDto>($"field/admin/shops/{ShopId}");
            if (s is null) { Message = "That shop could not be loaded."; return; }

            Shop = new AdminShopRow
            {
                Id = s.Id,
                ShopName = s.ShopName,
                OwnerName = s.OwnerName,
                Phone = s.Phone,
                Category = s.Category,
                City = s.City,
                Address = s.Address,
                GstNumber = s.GstNumber,
                Latitude = s.Latitude,
                Longitude = s.Longitude,
                IsVerified = s.IsVerified,
                ApprovalStatus = s.ApprovalStatus,
                ApprovalNote = s.ApprovalNote,
                CancellationNote = s.CancellationNote,
                ApprovalByName = s.ApprovalByName,
                ResubmitCount = s.ResubmitCount,
                RegisteredByName = s.RegisteredByName,
                Outstanding = s.Outstanding,
                CreditLimit = s.CreditLimit,
                CreatedAt = s.CreatedAt,
                ClosedAt = s.ClosedAt,
                ClosureReason = s.ClosureReason,
                ClosedByName = s.ClosedByName,
                RouteNames = s.RouteNames ?? Array.Empty<string>(),
            };
            Message = null;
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
    private async Task ViewOrdersAsync()
    {
        if (ShopId <= 0 || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"shoporders?shopId={ShopId}");
    }

    [RelayCommand]
    private async Task EditAsync()
    {
        if (ShopId <= 0 || !CanEdit || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminshopedit?shopId={ShopId}");
    }
}
