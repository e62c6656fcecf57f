/*
 * Collects a new field associate's name, email, phone, temporary password and role, checks them in
 * order, and posts them to admin/users. The role picker is bound by index to the StaffRoles
 * labels. The same index, clamped to a valid entry, picks both the hint shown under the picker and
 * the role value, which is sent as an integer. Errors appear in Message, and a successful save or
 * a cancel navigates back one page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Create a field associate. The admin chooses a <em>role</em>, not a type
/// of staff, along with the person's contact details and a temporary
/// password for their first sign-in.
/// </summary>
public partial class AdminStaffEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private string _firstName = "";
    [ObservableProperty] private string _lastName = "";
    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _phone = "";
    [ObservableProperty] private string _tempPassword = "";

    [ObservableProperty]
    private int _selectedRoleIndex;

    public AdminStaffEditViewModel(IApiService api)
    {
        _api = api;
    }

    /// <summary>The role choices, as the same labels everywhere staff are listed.</summary>
    public IReadOnlyList<string> RoleLabels => StaffRoles.Labels;

    /// <summary>The consequence of the currently chosen role.</summary>
    public string RoleHint => StaffRoles.Assignable[Clamp(SelectedRoleIndex)].Detail;

    /// <summary>
    /// RoleHint is computed from the index, so it has to be announced again whenever the index
    /// changes.
    /// </summary>
    partial void OnSelectedRoleIndexChanged(int value) => OnPropertyChanged(nameof(RoleHint));

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The checks run in order and stop at the first failure, so only one message shows at a
        // time.
        if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
        {
            Message = "First and last name are both required.";
            return;
        }
        if (string.IsNullOrWhiteSpace(Email) || !Email.Contains('@'))
        {
            Message = "A valid email is required — it is what they sign in with.";
            return;
        }
        if (string.IsNullOrWhiteSpace(Phone))
        {
            Message = "A phone number is required — the temporary password goes to it.";
            return;
        }
        // Only the length is checked, and the password is not trimmed, so eight spaces pass.
        if (TempPassword.Length < 8)
        {
            Message = "The temporary password must be at least 8 characters.";
            return;
        }

        var role = StaffRoles.Assignable[Clamp(SelectedRoleIndex)].Role;

        IsBusy = true;
        try
        {
            await _api.PostAsync<object>("admin/users", new
            {
                firstName = FirstName.Trim(),
                lastName = LastName.Trim(),
                email = Email.Trim(),
                phone = Phone.Trim(),
                tempPassword = TempPassword,
                role = (int)role,
            });

            if (Shell.Current is not null)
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
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// Any index outside the Assignable list, such as -1 when nothing is selected or an index past
    /// the end, falls back to the first role instead of indexing out of range.
    /// </summary>
    private static int Clamp(int index) =>
        index >= 0 && index < StaffRoles.Assignable.Count ? index : 0;
}
