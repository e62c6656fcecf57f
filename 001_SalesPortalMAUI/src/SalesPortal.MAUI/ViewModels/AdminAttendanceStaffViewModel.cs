/*
 * Loads the attendance staff list and routes to its add and edit page. LoadAsync fetches the staff
 * from "attendance/staff" and rebuilds Rows on the main thread, each entry wrapped in an
 * AttendanceStaffRow for display. Add and Edit share one edit route; Edit also passes the chosen
 * row's Id.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>The attendance list — how you get put on it, and who is on it.</summary>
public class AttendanceStaffRow
{
    public AttendanceStaffRow(StaffMemberDto dto)
    {
        Dto = dto;
    }

    public StaffMemberDto Dto { get; }

    public string Name => Dto.Name;
    /// <summary>
    /// Joins type label, phone and login state with " · ", skipping blank parts, so a member with
    /// no phone shows just "label · no login".
    /// </summary>
    public string Subtitle => string.Join(" · ",
        new[] { StaffTypes.LabelFor(Dto.StaffType), Dto.PhoneNumber,
            Dto.HasLogin ? "has app login" : "no login" }
        .Where(s => !string.IsNullOrWhiteSpace(s)));

    public string StatusLabel => Dto.IsActive ? "On the list" : "Not taken";
    public Microsoft.Maui.Graphics.Color StatusColor =>
        ThemeColors.Get(Dto.IsActive ? "Success" : "TextSubtle", "#0F172A");
}

public partial class AdminAttendanceStaffViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminAttendanceStaffViewModel(IApiService api)
    {
        _api = api;
        Rows = new ObservableCollection<AttendanceStaffRow>();
    }

    public ObservableCollection<AttendanceStaffRow> Rows { get; }

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string _message;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // A null response counts as an empty list, so the list clears instead of failing.
            var rows = await _api.GetAsync<List<StaffMemberDto>>("attendance/staff")
                ?? new List<StaffMemberDto>();
            // Rows is bound to the page, so it is rebuilt on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Rows.Clear();
                foreach (var r in rows) Rows.Add(new AttendanceStaffRow(r));
            });
            Message = null;
        }
        catch (Exception ex)
        {
            // A failed load leaves the previous Rows in place and reports the error in Message.
            Message = "Could not load staff: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Both flags reset whether the load succeeded or failed.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // With no current Shell there is nothing to navigate, so the command does nothing.
        if (Shell.Current == null) return;
        await Shell.Current.GoToAsync("adminattendancestaffedit");
    }

    [RelayCommand]
    private async Task EditAsync(AttendanceStaffRow row)
    {
        if (row == null || Shell.Current == null) return;
        // Differs from Add only by the staffId query parameter.
        await Shell.Current.GoToAsync($"adminattendancestaffedit?staffId={row.Dto.Id}");
    }
}
