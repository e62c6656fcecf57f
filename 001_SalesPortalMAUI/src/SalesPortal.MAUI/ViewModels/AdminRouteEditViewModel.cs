/*
 * Edits one beat: LoadAsync fills the assignee picker from the staff endpoint and, when RouteId is
 * positive, copies the stored beat into the bindable properties. SaveAsync posts the edited fields
 * back and navigates up a level. AssigneeNames and _assigneeIds are parallel lists that share one
 * index, and the picker's SelectedAssigneeIndex selects from both. Assignees must be loaded before
 * the beat, because the stored assignee is found by its position in _assigneeIds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

[QueryProperty(nameof(RouteId), "routeId")]
public partial class AdminRouteEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    public AdminRouteEditViewModel(IApiService api)
    {
        _api = api;
        // A new beat starts with an empty name and as active until LoadRouteAsync overwrites
        // these.
        _name = "";
        _isActive = true;
    }

    // ---------------- Field-staff assignee picker ----------------
    // Read from /field/admin/staff and filtered to eligible roles in LoadAssigneesAsync.
    public ObservableCollection<string> AssigneeNames { get; } = new() { "Unassigned" };

    // AssigneeNames[i] corresponds to _assigneeIds[i]; index 0 is the null "Unassigned" option.
    private readonly List<int?> _assigneeIds = new() { null };

    /// <summary>
    /// Monday is value 1 through Saturday 6, while Sunday is 0 but listed last; the Value, not the
    /// position, is what is matched and saved.
    /// </summary>
    public ObservableCollection<DayToggle> Days { get; } = new()
    {
        new DayToggle(1, "Mon"), new DayToggle(2, "Tue"), new DayToggle(3, "Wed"),
        new DayToggle(4, "Thu"), new DayToggle(5, "Fri"), new DayToggle(6, "Sat"), new DayToggle(0, "Sun"),
    };

    public string Title => RouteId > 0 ? "Edit beat" : "New beat";

    [ObservableProperty] private int _routeId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _name;
    [ObservableProperty] private string? _code;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private int _selectedAssigneeIndex;

    /// <summary>
    /// Title is computed from RouteId, so it needs its own change notification when RouteId is set.
    /// </summary>
    partial void OnRouteIdChanged(int value) => OnPropertyChanged(nameof(Title));

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // Must run first: LoadRouteAsync looks up the beat's assignee in the lists built here.
            await LoadAssigneesAsync();
            if (RouteId > 0)
                await LoadRouteAsync();
        }
        catch (Exception ex)
        {
            Message = "Could not open the beat: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadAssigneesAsync()
    {
        // Only active staff in roles that can walk a beat are listed; "Unassigned" is the leading option.
        var staff = await _api.GetAsync<List<AdminRoutesViewModel.FieldStaffDto>>($"field/admin/staff") ?? new List<AdminRoutesViewModel.FieldStaffDto>();
        var assignable = staff
            .Where(s => s.IsActive && s.Role is UserRole.FieldStaff or UserRole.RouteSalesmen)
            .OrderBy(s => s.FullName)
            .ToList();

        // Both lists are cleared and refilled together so that a repeated load neither duplicates
        // rows nor lets names and ids drift out of step.
        AssigneeNames.Clear();
        _assigneeIds.Clear();
        AssigneeNames.Add("Unassigned");
        _assigneeIds.Add(null);

        foreach (var s in assignable)
        {
            AssigneeNames.Add($"{s.FullName} · {StaffRoles.LabelFor(s.Role)}");
            _assigneeIds.Add(s.UserId);
        }
    }

    private async Task LoadRouteAsync()
    {
        var r = await _api.GetAsync<AdminRoutesViewModel.RouteDto>($"field/admin/routes/{RouteId}");
        if (r == null)
        {
            Message = "That beat could not be loaded.";
            return;
        }

        Name = r.Name;
        Code = r.Code;
        IsActive = r.IsActive;

        // Days that are null count as none, and every toggle is set on or off, so no earlier state
        // survives.
        var days = (r.Days ?? Array.Empty<int>()).ToHashSet();
        foreach (var d in Days)
            d.IsOn = days.Contains(d.Value);

        // For an unassigned beat, IndexOf(null) finds the leading "Unassigned" entry at index 0.
        var idx = _assigneeIds.IndexOf(r.AssignedUserId);
        // An assignee whose account is gone or whose role no longer qualifies has no entry in the
        // list. Leave the picker on "Unassigned" rather than inventing a row for them; saving will
        // then clear the assignee, which is the only sound option the admin has at that point.
        SelectedAssigneeIndex = idx >= 0 ? idx : 0;

        // The warning appears only when an assignee was stored but is missing from the list.
        if (r.AssignedUserId.HasValue && idx < 0)
            Message = $"{r.AssignedUserName ?? "The assigned person"} is no longer available to walk beats. Pick someone else, or saving will leave this beat unassigned.";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validation happens before IsBusy is set, so a blank name never shows the busy state.
        if (string.IsNullOrWhiteSpace(Name))
        {
            Message = "A beat needs a name.";
            return;
        }

        // Days are collected in toggle order, so Monday and Sunday on gives [1, 0].
        var days = Days.Where(d => d.IsOn).Select(d => d.Value).ToList();

        IsBusy = true;
        try
        {
            // A RouteId of zero or less sends a null id. An out-of-range picker index, such as -1,
            // sends no assignee.
            await _api.PostAsync<object>("field/admin/routes", new
            {
                id = RouteId <= 0 ? (int?)null : RouteId,
                name = Name.Trim(),
                code = string.IsNullOrWhiteSpace(Code) ? null : Code.Trim(),
                assignedUserId = SelectedAssigneeIndex >= 0 && SelectedAssigneeIndex < _assigneeIds.Count
                    ? _assigneeIds[SelectedAssigneeIndex]
                    : (int?)null,
                isActive = IsActive,
                days,
            });

            // Navigation happens only after a successful post; on an exception the page stays open
            // and shows the error.
            if (Shell.Current != null)
                await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("..");
    }
}
