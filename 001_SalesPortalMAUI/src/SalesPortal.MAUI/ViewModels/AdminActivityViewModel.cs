/*
 * Fetches the admin's staff list from the API, sorts it with active people first and then by name,
 * and wraps each entry in a display row. The row supplies the role label, the role colour and the
 * disabled status. The bound collection is replaced on the main thread. A failed load sets a
 * message instead, and the busy and refreshing flags are cleared in every case. Selecting a row
 * navigates through Shell to the activity route, passing the user id as a query parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One teammate for the admin activity screen. Wraps the wire shape so the
/// page can read the role label, role colour, and tap target directly.
/// </summary>
public class StaffActivityRow
{
    public int UserId { get; init; }
    public string FullName { get; init; } = "";
    public UserRole Role { get; init; }
    public bool IsActive { get; init; }

    public string RoleLabel => StaffRoles.LabelFor(Role);
    /// <summary>
    /// Sales managers, sales staff and tradesmen each map to their own theme key; any other role
    /// uses TextMuted.
    /// </summary>
    public Microsoft.Maui.Graphics.Color RoleColor => Role switch
    {
        UserRole.SalesManager => ThemeColors.Get("Accent", "#0F172A"),
        UserRole.Sales => ThemeColors.Get("Info", "#0F172A"),
        UserRole.Tradesman => ThemeColors.Get("Success", "#0F172A"),
        _ => ThemeColors.Get("TextMuted", "#0F172A"),
    };
    /// <summary>
    /// Active staff show no status text; only inactive staff read Disabled.
    /// </summary>
    public string StatusLabel => IsActive ? "" : "Disabled";
    public bool IsDisabled => !IsActive;
}

/// <summary>
/// Admin's team list. Tapping a row drills into that person's activity page.
/// </summary>
public partial class AdminActivityViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminActivityViewModel(IApiService api)
    {
        _api = api;
    }

    public ObservableCollection<StaffActivityRow> Staff { get; } = new();

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private bool _isEmpty;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // A null response becomes an empty list, so the screen shows its empty state instead
            // of throwing.
            var list = await _api.GetAsync<List<FieldStaffDto>>("field/admin/staff") ?? new();
            // Descending on a bool puts true first, so an active Zoe is listed before an inactive
            // Adam.
            var mapped = list
                .OrderByDescending(r => r.IsActive)
                .ThenBy(r => r.FullName)
                .Select(r => new StaffActivityRow
                {
                    UserId = r.UserId,
                    FullName = r.FullName,
                    Role = r.Role,
                    IsActive = r.IsActive,
                })
                .ToList();
            // Mapping finishes before this point, so only the collection and flag updates run on
            // the UI thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Staff.Clear();
                foreach (var s in mapped) Staff.Add(s);
                IsEmpty = mapped.Count == 0;
                Message = null;
            });
        }
        catch (Exception ex)
        {
            // Previously loaded rows stay in Staff, because the list is cleared only on success.
            Message = "Could not load the team: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Refreshing is reset as well, so a pull-to-refresh spinner stops even after an error.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private static async Task OpenAsync(StaffActivityRow? row)
    {
        // Taps with no row, or with no active Shell, are ignored.
        if (row is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminstaffactivity?userId={row.UserId}");
    }

    public record FieldStaffDto(int UserId, string FullName, UserRole Role, bool IsActive);
}
