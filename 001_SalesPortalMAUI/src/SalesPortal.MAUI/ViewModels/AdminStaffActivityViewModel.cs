/*
 * Loads one staff member's activity for a 7- or 30-day window from the API. It turns the summary
 * counts into two readable lines and groups the entries into days for a timeline. The user id
 * arrives through Shell navigation as a query property, and LoadAsync does nothing until it is
 * nonzero. Changing the window through SetDaysAsync reloads the data, while the map commands
 * navigate to the trail page for a date taken from the timeline.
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
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Models;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Everything one person did over a window, for an admin to read through.</summary>
[QueryProperty(nameof(UserId), "userId")]
public partial class AdminStaffActivityViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminStaffActivityViewModel(IApiService api)
    {
        _api = api;
        Timeline = new ObservableCollection<ActivityDay>();
    }

    public ObservableCollection<ActivityDay> Timeline { get; }

    [ObservableProperty] private int _userId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private string _personName = "";
    [ObservableProperty] private string _roleLabel = "";
    [ObservableProperty] private string _windowLabel = "";

    [ObservableProperty] private string _summaryLine = "";
    [ObservableProperty] private string _secondLine = "";
    /// <summary>Past seven days, or the past thirty.</summary>
    [ObservableProperty] private int _days = 7;

    /// <summary>Segment-control state; decides which pill is highlighted.</summary>
    public bool IsWeek => Days == 7;
    public bool IsMonth => Days == 30;

    public Color WeekBackground => IsWeek ? ThemeColors.Get("BrandBg", "#0F172A") : ThemeColors.Get("Surface", "#0F172A");
    public Color WeekText => IsWeek ? ThemeColors.Get("OnDarkTitle", "#0F172A") : ThemeColors.Get("TextMuted", "#0F172A");
    public Color MonthBackground => IsMonth ? ThemeColors.Get("BrandBg", "#0F172A") : ThemeColors.Get("Surface", "#0F172A");
    public Color MonthText => IsMonth ? ThemeColors.Get("OnDarkTitle", "#0F172A") : ThemeColors.Get("TextMuted", "#0F172A");

    /// <summary>
    /// The pill properties are computed from Days with no field of their own, so without these
    /// notices the bound segment control would keep its old highlight after the window changes.
    /// </summary>
    partial void OnDaysChanged(int value)
    {
        OnPropertyChanged(nameof(IsWeek));
        OnPropertyChanged(nameof(IsMonth));
        OnPropertyChanged(nameof(WeekBackground));
        OnPropertyChanged(nameof(WeekText));
        OnPropertyChanged(nameof(MonthBackground));
        OnPropertyChanged(nameof(MonthText));
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Zero is the default before the userId query value is applied, so calls made earlier are
        // ignored.
        if (UserId == 0) return;
        IsBusy = true;
        try
        {
            var data = await _api.GetAsync<StaffActivityDto>($"field/admin/staff/{UserId}/activity?days={Days}");
            // A null response is shown as the person having left the company; the finally block
            // still clears both busy flags.
            if (data is null)
            {
                Message = "That person is no longer in this company.";
                IsEmpty = true;
                return;
            }

            PersonName = data.UserName;
            RoleLabel = StaffRoles.LabelFor(data.Role);
            WindowLabel = $"Last {data.Days} days";

            var s = data.Summary;
            // Zero counts and a zero value become null and are dropped by Join; for example,
            // Orders 1, OrderValue 0, ShopsRegistered 0 and Visits 3 give "1 order · 3 visits".
            SummaryLine = Join(
                Count(s.Orders, "order", "orders"),
                s.OrderValue > 0 ? $"worth {s.OrderValue:N0}" : null,
                Count(s.ShopsRegistered, "new shop", "new shops"),
                Count(s.Visits, "visit", "visits"));
            // The days-active part is never null, so this line never falls back to "Nothing
            // recorded".
            SecondLine = Join(
                Count(s.Deliveries, "delivery", "deliveries"),
                s.Collected > 0 ? $"collected {s.Collected:N0}" : null,
                Count(s.Returns, "return", "returns"),
                $"active on {s.DaysActive} of {data.Days} days");

            // Group by local day, newest first.
            var days = data.Entries
                .Select(e => new ActivityRow
                {
                    Kind = e.Kind, At = e.At, Title = e.Title, Detail = e.Detail,
                    Amount = e.Amount, Latitude = e.Latitude, Longitude = e.Longitude
                })
                .GroupBy(r => r.AtLocal.Date)
                .OrderByDescending(g => g.Key)
                .Select(g => new ActivityDay(g.Key, g.OrderByDescending(r => r.At).ToList()))
                .ToList();

            // Timeline is bound to the view, so clearing and refilling it happens on the main
            // thread in one step.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Timeline.Clear();
                foreach (var day in days) Timeline.Add(day);
                IsEmpty = days.Count == 0;
                Message = null;
            });
        }
        catch (Exception ex)
        {
            // On failure Timeline keeps whatever it showed before, with the exception text
            // appended to the message.
            Message = "Could not load the activity: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Reset here so a pull-to-refresh spinner stops whether the load succeeded or failed.
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private async Task SetDaysAsync(string? days)
    {
        // The window arrives as a string command parameter; for example, "30" while Days is 7 sets
        // Days to 30, which restyles the pills, and then reloads. Text that is not a number, or
        // the current window, is ignored, so no request is repeated.
        if (!int.TryParse(days, out var d) || d == Days) return;
        Days = d;
        await LoadAsync();
    }

    /// <summary>Opens the travel map on the most recent day shown, or today.</summary>
    [RelayCommand]
    private async Task OpenMapAsync()
    {
        if (Shell.Current is null) return;
        // The first group is the newest day because of the descending sort; an empty timeline
        // falls back to Ist.Today.
        var first = Timeline.FirstOrDefault()?.Date ?? Ist.Today;
        await Shell.Current.GoToAsync($"adminstafftrail?userId={UserId}&date={first:yyyy-MM-dd}");
    }

    [RelayCommand]
    private async Task OpenDayMapAsync(ActivityDay? day)
    {
        if (day is null || Shell.Current is null) return;
        await Shell.Current.GoToAsync($"adminstafftrail?userId={UserId}&date={day.Date:yyyy-MM-dd}");
    }

    /// <summary>
    /// For example, 1 gives "1 order", 0 gives null (later dropped), and 5 gives "5 orders".
    /// </summary>
    private static string? Count(int n, string one, string many)
        => n == 1 ? $"1 {one}" : n == 0 ? null : $"{n} {many}";

    /// <summary>
    /// Drops null or blank parts and joins the rest with a middle dot; if nothing is left it
    /// returns "Nothing recorded".
    /// </summary>
    private static string Join(params string?[] parts)
    {
        var kept = parts.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        return kept.Count == 0 ? "Nothing recorded" : string.Join(" · ", kept);
    }
}
