using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// What everyone in one role may use — the ceiling each person's own exceptions sit on top of
/// (<see cref="AdminUserPermissionsViewModel"/>). Opened for a role from a person's screen, or from the
/// admin hub with the role picked here.
/// </summary>
[QueryProperty(nameof(RoleName), "role")]
public partial class AdminRolePermissionsViewModel : ObservableObject
{
    private readonly IApiService api;
    /// <summary>
    /// Set by the first LoadAsync. Until then, a role arriving by query only moves the picker.
    /// </summary>
    private bool loaded;
    /// <summary>
    /// The picker index whose ceiling is on screen. The picker is put back to it when the admin
    /// chooses to stay.
    /// </summary>
    private int shownRoleIndex;

    public AdminRolePermissionsViewModel(IApiService api)
    {
        this.api = api;
        caption = "Role permissions";
        Groups = new ObservableCollection<RoleFeatureGroup>();
    }

    /// <summary>"What sales people can do": how a role is named when it stands for everyone in it.</summary>
    public static string PluralLabel(UserRole role) => role switch
    {
        UserRole.SalesPerson => "sales people",
        UserRole.Manager => "managers",
        UserRole.DeliveryPerson => "delivery people",
        UserRole.TenantAdmin => "admins",
        UserRole.SuperAdmin => "platform admins",
        UserRole.Accountant => "accountants",
        _ => role.ToString().ToLowerInvariant() + "s",
    };

    /// <summary>Only the roles a phone admin manages have a ceiling to set.</summary>
    public IReadOnlyList<string> RoleLabels { get; } = StaffRoles.Labels;

    [ObservableProperty] private string? roleName;
    [ObservableProperty] private int selectedRoleIndex;

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isRefreshing;
    [ObservableProperty] private string? message;
    [ObservableProperty] private bool hasUnsavedChanges;
    [ObservableProperty] private bool isEmpty;
    [ObservableProperty] private string caption;

    public ObservableCollection<RoleFeatureGroup> Groups { get; }

    /// <summary>
    /// Clamping keeps an out-of-range index, for example -1 with nothing picked, on a real role.
    /// </summary>
    private UserRole Role => StaffRoles.Assignable[Math.Clamp(SelectedRoleIndex, 0, StaffRoles.Assignable.Count - 1)].Role;

    /// <summary>The caller names the role by its enum name (or number); the picker follows it.</summary>
    partial void OnRoleNameChanged(string? value)
    {
        // Case-insensitive. Enum.TryParse also accepts a numeric string. An unparsable value
        // leaves the picker as it is.
        if (!Enum.TryParse<UserRole>(value, true, out var role)) return;
        var index = StaffRoles.Assignable.ToList().FindIndex(r => r.Role == role);
        // A role outside StaffRoles.Assignable leaves the picker unchanged.
        if (index >= 0) SelectedRoleIndex = index;
    }

    /// <summary>Picking another role shows that role's ceiling (once the screen has loaded).</summary>
    partial void OnSelectedRoleIndexChanged(int value)
    {
        // Fire-and-forget. Before the first load the new index is only stored, and LoadAsync reads
        // it later.
        if (loaded) _ = SwitchRoleAsync(value);
    }

    private async Task SwitchRoleAsync(int value)
    {
        // Putting the picker back below re-enters this handler with the shown index, and this
        // check turns that into a no-op.
        if (value == shownRoleIndex) return;
        var shown = StaffRoles.Assignable[Math.Clamp(shownRoleIndex, 0, StaffRoles.Assignable.Count - 1)].Role;
        // With no Shell to ask, unsaved edits cannot be confirmed, so the switch is refused.
        if (HasUnsavedChanges && (Shell.Current is null || !await Shell.Current.DisplayAlert(
                "Discard changes?",
                $"What {PluralLabel(shown)} can do has been changed but not saved.",
                "Discard", "Stay")))
        {
            SelectedRoleIndex = shownRoleIndex;
            return;
        }
        // Goes through the command, so LoadAsync picks up the new SelectedRoleIndex.
        LoadCommand.Execute(null);
    }

    /// <summary>GET features/role/{role}: every feature the tenant has, with whether this role gets it.</summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        // Recorded before the request, so the role counts as shown even when the load fails.
        loaded = true;
        shownRoleIndex = SelectedRoleIndex;
        var role = Role;
        Caption = $"What {PluralLabel(role)} can do";

        IsBusy = true;
        try
        {
            var items = await api.GetAsync<List<FeatureItemDto>>($"features/role/{(int)role}") ?? [];

            var groups = items
                .Where(i => !i.AdminOnly)
                .GroupBy(i => i.Group)
                .Select(g => new RoleFeatureGroup(g.Key, g.Select(i => Track(new RoleFeatureRow(i.Key, i.Name, i.Enabled))).ToList()))
                .ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Groups.Clear();
                foreach (var g in groups) Groups.Add(g);
                IsEmpty = groups.Count == 0;
                // Cleared after the new rows are in place, so a fresh load never reads as edited.
                HasUnsavedChanges = false;
                Message = null;
            });
        }
        catch (Exception ex)
        {
            Message = "Could not load permissions: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    private RoleFeatureRow Track(RoleFeatureRow row)
    {
        row.PropertyChanged += (_, e) =>
        {
            // Only the IsEnabled toggle marks the screen dirty.
            if (e.PropertyName == nameof(RoleFeatureRow.IsEnabled)) HasUnsavedChanges = true;
        };
        return row;
    }

    /// <summary>PUT features/role/{role} with the keys the role now gets; everything left out is off.</summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        IsBusy = true;
        try
        {
            var role = Role;
            // Only enabled keys are sent. Per the endpoint summary, anything left out is off for
            // the role.
            var keys = Groups.SelectMany(g => g.Items).Where(i => i.IsEnabled).Select(i => i.Key).ToList();
            await api.PutAsync<object>($"features/role/{(int)role}", new SetFeaturesRequest(keys));
            HasUnsavedChanges = false;
            // For example, "Saved — sales people get 12 feature(s)…".
            Message = $"Saved — {PluralLabel(role)} get {keys.Count} feature(s). Personal exceptions still apply.";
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

    /// <summary>Back to the previous page, asking first when something is unsaved.</summary>
    [RelayCommand]
    private async Task CloseAsync()
    {
        if (Shell.Current is null) return;
        // A missing Shell means no navigation at all.
        if (HasUnsavedChanges && !await Shell.Current.DisplayAlert(
                "Discard changes?",
                $"What {PluralLabel(Role)} can do has been changed but not saved.",
                "Discard", "Stay"))
            return;

        await Shell.Current.GoToAsync("..");
    }
}

/// <summary>One feature on the role screen: on or off for everyone in the role.</summary>
public partial class RoleFeatureRow : ObservableObject
{
    public RoleFeatureRow(string key, string name, bool enabled)
    {
        Key = key;
        Name = name;
        isEnabled = enabled;
    }

    public string Key { get; }
    public string Name { get; }

    [ObservableProperty] private bool isEnabled;
}

/// <summary>One category of features on the role screen.</summary>
public class RoleFeatureGroup
{
    public RoleFeatureGroup(string name, IReadOnlyList<RoleFeatureRow> items)
    {
        Name = name;
        Items = items;
    }

    public string Name { get; }
    public IReadOnlyList<RoleFeatureRow> Items { get; }
}
