using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The exceptions to one person's features — what their role gives them, with individual
/// access on or off on top.
/// </summary>
[QueryProperty(nameof(UserId), "UserId")]
[QueryProperty(nameof(UserName), "UserName")]
[QueryProperty(nameof(RoleName), "Role")]
public partial class AdminUserPermissionsViewModel : ObservableObject
{
    private readonly IApiService api;

    public AdminUserPermissionsViewModel(IApiService api)
    {
        this.api = api;
        caption = "Permissions";
        subtitle = string.Empty;
        roleLinkLabel = string.Empty;
        Groups = new ObservableCollection<UserFeatureGroup>();
    }

    /// <summary>
    /// Mirrors the response of GET features/user/{userId}:
    /// { Key, Name, Group, Override, RoleDefault, Effective }.
    /// </summary>
    public record UserFeatureDto(
        string Key,
        string Name,
        string Group,
        bool? Override,
        bool RoleDefault,
        bool Effective);

    [ObservableProperty] private int userId;
    [ObservableProperty] private string? userName;
    [ObservableProperty] private string? roleName;

    /// <summary>
    /// Null when RoleName is missing or doesn't parse as a UserRole. Enum.TryParse also accepts
    /// numeric strings.
    /// </summary>
    private UserRole? Role =>
        Enum.TryParse<UserRole>(RoleName, out var r) ? r : null;

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private string? message;

    /// <summary>
    /// Any exception toggled off or on since the last load or save (wired from
    /// <see cref="UserFeatureRow.PropertyChanged"/> in <see cref="OnRowPropertyChanged"/>).
    /// </summary>
    [ObservableProperty] private bool hasUnsavedChanges;

    /// <summary>
    /// True once the load settled empty.
    /// </summary>
    [ObservableProperty] private bool isEmpty;

    [ObservableProperty]
    private string caption;

    [ObservableProperty]
    private string subtitle;

    [ObservableProperty] private bool canOpenRole;

    [ObservableProperty]
    private string roleLinkLabel;

    public ObservableCollection<UserFeatureGroup> Groups { get; }

    /// <summary>
    /// Loads this person's role-allowed features plus their current per-user overrides.
    /// </summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        Caption = string.IsNullOrWhiteSpace(UserName) ? "Permissions" : $"Permissions — {UserName}";

        // Administrators and Super Administrators get the summary line explaining that
        // nothing here applies to them instead of a link to their role.
        var isAdmin = Role is UserRole.Administrator or UserRole.SuperAdministrator;
        // False both for administrators and for a role name that doesn't parse.
        CanOpenRole = Role is { } r && !isAdmin;
        RoleLinkLabel = isAdmin || Role is not { } role
            ? string.Empty
            : $"What {AdminRolePermissionsViewModel.PluralLabel(role)} can do";
        Subtitle = isAdmin
            ? "Administrators hold every feature the tenant is entitled to. Nothing on this screen applies to them."
            : Role is { } current
                ? $"Exceptions for this person only. Everything left on Follow role comes from what {AdminRolePermissionsViewModel.PluralLabel(current)} can do, and keeps up with it when that changes."
                : "Exceptions for this person only.";

        IsBusy = true;
        try
        {
            // A null response is treated as an empty list, so the screen shows its empty state
            // instead of an error.
            var items =
                await api.GetAsync<List<UserFeatureDto>>($"features/user/{UserId}")
                ?? [];

            var groups = items
                .GroupBy(i => i.Group)
                .Select(g => new UserFeatureGroup(
                    g.Key,
                    g.Select(i => Track(new UserFeatureRow(i.Key, i.Name, i.RoleDefault, i.Override))).ToList()))
                .ToList();

            // The await may resume off the UI thread, so the bound collection and flags are
            // replaced on the main thread. The dirty flag is cleared only after the new rows are
            // in place, so the freshly loaded form starts clean.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Groups.Clear();
                foreach (var g in groups) Groups.Add(g);
                IsEmpty = groups.Count == 0;
                HasUnsavedChanges = false;
                Message = null;
            });
        }
        catch (Exception ex)
        {
            // On failure the previous Groups and HasUnsavedChanges are left as they were.
            Message = "Could not load permissions: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Reset in finally so a pull-to-refresh spinner stops even when the load fails.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// A row's toggle banks something to save — the detect behind <see cref="HasUnsavedChanges"/>.
    /// </summary>
    private UserFeatureRow Track(UserFeatureRow row)
    {
        row.PropertyChanged += OnRowPropertyChanged;
        return row;
    }

    private void OnRowPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a change to Choice counts as an edit. Other notifications from a row don't mark the
        // screen dirty.
        if (e.PropertyName != nameof(UserFeatureRow.Choice)) return;
        HasUnsavedChanges = true;
    }

    /// <summary>
    /// PUT features/user/{userId} with the person's exceptions.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        IsBusy = true;
        try
        {
            // Only rows with an explicit Override are sent, so rows on Follow role are left out.
            // An empty dictionary means no exceptions at all. A duplicate Key makes ToDictionary
            // throw, which lands in the catch below.
            var overrides = Groups
                .SelectMany(g => g.Items)
                .Where(i => i.Override.HasValue)
                .ToDictionary(i => i.Key, i => i.Override!.Value);

            // If the PUT throws, HasUnsavedChanges stays set and the discard guard still asks.
            await api.PutAsync<object>(
                $"features/user/{UserId}",
                new { Overrides = overrides });
            // Confirm against what was actually sent.
            HasUnsavedChanges = false;
            Message = overrides.Count == 0
                ? "Saved — this person now follows their role for everything."
                : $"Saved — {overrides.Count} exception(s) to their role.";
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

    /// <summary>
    /// Opens the permissions screen for the role this person is.
    /// </summary>
    [RelayCommand]
    private async Task OpenRoleAsync()
    {
        if (Shell.Current is null || Role is not { } r) return;
        if (!await ConfirmDiscardAsync()) return;

        await Shell.Current.GoToAsync($"adminrolepermissions?role={r}");
    }

    /// <summary>
    /// Back to the previous page.
    /// </summary>
    [RelayCommand]
    private async Task CloseAsync()
    {
        if (Shell.Current is null) return;
        if (!await ConfirmDiscardAsync()) return;

        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// <see cref="HasUnsavedChanges"/>'s guard, one place instead of two.
    /// </summary>
    public async Task<bool> ConfirmDiscardAsync()
    {
        // Without unsaved changes or a Shell, nothing is asked. Otherwise the result is true only
        // when "Discard" is chosen.
        if (!HasUnsavedChanges || Shell.Current is null) return true;
        return await Shell.Current.DisplayAlert(
            "Discard changes?",
            $"The exceptions for {UserName} have been changed but not saved.",
            "Discard", "Stay");
    }
}
