/*
 * Edits or creates one attendance staff record. The id arrives through Shell navigation, and zero
 * or less means a new person. LoadAsync finds the person in the full staff list, fills the fields
 * and maps their type onto the assignable types shown in the picker. SaveAsync posts the fields
 * and navigates back. For people who have a login, CanEditDetails keeps the name and phone
 * read-only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Add or maintain a person's attendance record.
/// </summary>
[QueryProperty(nameof(StaffId), "staffId")]
public partial class AdminAttendanceStaffEditViewModel : ObservableObject
{
    readonly IApiService api;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Title))]
    int staffId;

    [ObservableProperty]
    bool isBusy;

    [ObservableProperty]
    string? message;

    [ObservableProperty]
    string name = "";

    [ObservableProperty]
    string? phoneNumber;

    [ObservableProperty]
    int selectedTypeIndex;

    [ObservableProperty]
    bool isActive = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEditDetails))]
    bool hasLogin;

    [ObservableProperty]
    string? loginTypeLabel;

    public AdminAttendanceStaffEditViewModel(IApiService api)
    {
        this.api = api;
        // Built once in the same order as StaffTypes.Assignable, so a picker index is also an
        // index into that list.
        TypeLabels = StaffTypes.Assignable.Select(t => t.Label).ToList();
    }

    public bool CanEditDetails => !HasLogin;

    public string Title => StaffId <= 0 ? "Add person" : "Edit person";

    public IReadOnlyList<string> TypeLabels { get; }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // A new person has nothing to load, so the defaults stay.
        if (StaffId <= 0) return;
        IsBusy = true;
        try
        {
            var staff = await api.GetAsync<List<StaffMemberDto>>("attendance/staff") ?? [];
            var me = staff.FirstOrDefault(s => s.Id == StaffId);
            if (me is null) { Message = "That person could not be found."; return; }

            Name = me.Name;
            PhoneNumber = me.PhoneNumber;
            IsActive = me.IsActive;
            HasLogin = me.HasLogin;
            // Uses the stored type directly, so the label still shows when that type is not in the
            // assignable list and the picker falls back to index 0.
            LoginTypeLabel = StaffTypes.LabelFor(me.StaffType);

            var list = StaffTypes.Assignable.ToList();
            var index = list.FindIndex(t => t.Type == me.StaffType);
            SelectedTypeIndex = index >= 0 ? index : 0;
        }
        catch (Exception ex) { Message = "Could not open: " + ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    async Task SaveAsync()
    {
        // The name is required only for people without a login, whose details are editable.
        if (!HasLogin && string.IsNullOrWhiteSpace(Name)) { Message = "Enter the person's name."; return; }
        IsBusy = true;
        try
        {
            // Clamping turns an unset picker value such as -1 into the first type instead of
            // throwing.
            var type = StaffTypes.Assignable[Math.Clamp(SelectedTypeIndex, 0, StaffTypes.Assignable.Count - 1)].Type;
            // New people are sent with a null id, and the name is trimmed before sending.
            await api.PostAsync<object>("attendance/staff", new SaveStaffMemberRequest(
                StaffId <= 0 ? null : StaffId, Name.Trim(), PhoneNumber, type, IsActive));
            if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    async Task CancelAsync()
    {
        if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
    }
}
