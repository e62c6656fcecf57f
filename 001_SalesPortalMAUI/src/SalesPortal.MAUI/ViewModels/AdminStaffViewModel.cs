/*
 * Lists every sign-in account for an admin and runs the account actions: enable or disable, change
 * role, set or reset a password, open permissions and delete. LoadAsync fetches admin/users,
 * builds StaffRow items on the main thread and clears Message. Each changing action calls the API,
 * then reloads, and writes its own result to Message after the reload so the reload does not wipe
 * it. IsBusy is shared by all actions, and a one-slot semaphore keeps loads from overlapping.
 * Dialogs come from Shell.Current, so each command does nothing when there is no shell.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Everyone who can be signed in, staff and admins alike. This is where an organisation's
/// accounts are managed: enabled or disabled, given a role, handed a password or removed.
/// </summary>
public partial class AdminStaffViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;

    public AdminStaffViewModel(IApiService api, IAuthStateService auth)
    {
        _api = api;
        _auth = auth;
    }

    public ObservableCollection<StaffRow> Staff { get; } = [];

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;

    /// <summary>
    /// One slot: a second LoadAsync, such as one from pull-to-refresh, waits until the first has
    /// filled the list and released the gate.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // Fetched first so each row can be marked IsSelf; if no user comes back, no row is
            // marked.
            var me = await _auth.GetCurrentUserAsync();

            var users = await _api.GetAsync<List<UserSummaryDto>>("admin/users") ?? [];

            // Active accounts sort before disabled ones, then by full name within each group.
            var items = users
                .OrderByDescending(r => r.IsActive)
                .ThenBy(r => r.FullName)
                .Select(r => new StaffRow
                {
                    Id = r.Id,
                    FullName = r.FullName,
                    Email = r.Email,
                    PhoneNumber = r.PhoneNumber,
                    Role = r.Role,
                    IsActive = r.IsActive,
                    LastLoginAt = r.LastLoginAt,
                    IsSelf = me is not null && me.Id == r.Id
                })
                .ToList();

            // The bound collection is replaced on the main thread; Message is cleared here, which
            // is why callers set their outcome after reloading.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Staff.Clear();
                foreach (var s in items) Staff.Add(s);
                Message = null;
            });
        }
        catch (Exception ex)
        {
            Message = $"Could not load staff: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
            // Released in finally so a failed load does not leave later loads waiting.
            _gate.Release();
        }
    }

    /// <summary>
    /// Opens the screen that decides what someone may see and do: which pages they reach, and
    /// which modules their data is limited to.
    /// </summary>
    [RelayCommand]
    private async Task OpenPermissionsAsync(StaffRow? row)
    {
        if (row is null || Shell.Current is null) return;

        // Sent as navigation parameters rather than a query string; Role goes as the enum's name
        // text.
        await Shell.Current.GoToAsync("adminuserpermissions", new Dictionary<string, object>
        {
            ["UserId"] = row.Id,
            ["UserName"] = row.FullName,
            ["Role"] = row.Role.ToString()
        });
    }

    /// <summary>
    /// Admins add people here.
    /// </summary>
    [RelayCommand]
    private async Task AddStaffAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("adminstaffedit");
    }

    [RelayCommand]
    private async Task ToggleActiveAsync(StaffRow? row)
    {
        if (row is null || Shell.Current is null) return;

        // One word serves as the title verb and the confirm button, chosen from the row's state
        // before the call.
        var act = row.IsActive ? "Disable" : "Enable";
        var confirm = await Shell.Current.DisplayAlert(
            $"{act} {row.FullName}?",
            row.IsActive
                ? "They will be signed out and cannot sign in again until re-enabled."
                : "They will be able to sign in again on their device.",
            act, "Cancel");
        if (!confirm) return;

        // row.IsActive is read before the reload, so an account that was active reports
        // "disabled".
        await RunAsync(() => _api.PatchAsync<object>($"admin/users/{row.Id}/toggle-active", null),
            $"{row.FullName} {(row.IsActive ? "disabled" : "enabled")}.");
    }

    /// <summary>
    /// Promotes or demotes to any of the assignable roles other than the one held now.
    /// </summary>
    [RelayCommand]
    private async Task ChangeRoleAsync(StaffRow? row)
    {
        if (row is null || Shell.Current is null) return;

        // The current role is left out, so the sheet only offers real changes.
        var choices = StaffRoles.Assignable.Where(r => r.Role != row.Role).ToList();

        var picked = await Shell.Current.DisplayActionSheet(
            $"Change {row.FullName} to",
            "Cancel", null,
            choices.Select(c => c.Label).ToArray());

        // Cancel, or a dismissed sheet, matches no label, so FirstOrDefault gives the default
        // entry whose Label is null and nothing is sent.
        var match = choices.FirstOrDefault(c => c.Label == picked);
        if (match.Label is null) return;

        // The role goes to the server as its integer value.
        await RunAsync(
            () => _api.PutAsync<object>($"admin/users/{row.Id}/role", new { role = (int)match.Role }),
            $"{row.FullName} is now a {match.Label.ToLowerInvariant()}. They will see the change after signing in again.");
    }

    /// <summary>
    /// Either lets the admin type a password, or asks the server to generate one and send it to
    /// the person's WhatsApp. If the server also returns it, it is shown here.
    /// </summary>
    [RelayCommand]
    private async Task ResetPasswordAsync(StaffRow? row)
    {
        if (row is null || Shell.Current is null) return;

        var choice = await Shell.Current.DisplayActionSheet(
            $"Password for {row.FullName}",
            "Cancel", null,
            "Type a password", "Send them a random one");

        // Button texts are compared exactly; Cancel or a dismissed sheet matches neither branch
        // and the method returns.
        if (choice == "Type a password")
        {
            await SetPasswordAsync(row);
            return;
        }

        if (choice != "Send them a random one") return;

        IsBusy = true;
        try
        {
            var temp = await _api.PostAsync<TempPasswordDto>($"admin/users/{row.Id}/reset-password", new { });

            // Set before the alert, so the note stays on screen after Done.
            Message = "Temporary password sent to their WhatsApp.";

            // A null reply or a blank password skips the alert; the sent message still stands.
            if (!string.IsNullOrWhiteSpace(temp?.TempPassword))
            {
                await Shell.Current.DisplayAlert("Temporary password",
                    $"{row.FullName}\n\n{temp.TempPassword}\n\nThey will be asked to change it on first sign-in.",
                    "Done");
            }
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

    private async Task SetPasswordAsync(StaffRow row)
    {
        if (Shell.Current is null) return;

        // Starts blank, then carries the last rejected entry back as initialValue so the admin
        // edits rather than retypes.
        var suggestion = "";
        string? entered;

        // Re-asks rather than sending something that cannot work. `DisplayPromptAsync` has no
        // validation hook, and a rejected password should not cost them what they were typing.
        while (true)
        {
            entered = await Shell.Current.DisplayPromptAsync(
                $"Password for {row.FullName}",
                "They can change it themselves after signing in. Tell them what it is — " +
                "this is not sent anywhere unless you ask below.",
                "Set", "Cancel",
                placeholder: "At least 8 characters",
                maxLength: 128,
                initialValue: suggestion);

            // Null means Cancel, so the method leaves with nothing sent.
            if (entered is null) return;

            // Example: "secret" has six characters, so the length message shows and the prompt
            // reopens with "secret" filled in.
            var problem = PasswordProblem(entered);
            if (problem is null) break;

            suggestion = entered;
            await Shell.Current.DisplayAlert("That will not do", problem, "Try again");
        }

        // A password sent on WhatsApp stays in a chat history, so the admin is asked rather than
        // it being sent by default.
        var notify = await Shell.Current.DisplayAlert(
            "Send it on WhatsApp too?",
            "Leave this off if you are about to tell them in person — a password sent on " +
            "WhatsApp stays in a chat history neither of you will think to delete.",
            "Send it", "No, I will tell them");

        IsBusy = true;
        try
        {
            // notify is passed as notifyViaWhatsApp and also picks which outcome message follows.
            await _api.PostAsync<object>($"admin/users/{row.Id}/set-password",
                new { password = entered, notifyViaWhatsApp = notify });

            Message = notify
                ? $"Password set for {row.FullName} and sent to their WhatsApp."
                : $"Password set for {row.FullName}. Tell them what it is.";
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
    /// Checked here so a mistake costs a keystroke rather than a trip to the network.
    /// </summary>
    private static string? PasswordProblem(string password)
    {
        // Checked in order, so an empty entry gets the required message rather than the length
        // one.
        if (string.IsNullOrWhiteSpace(password))
            return "A password is required.";

        if (password.Length < 8)
            return "It must be at least 8 characters.";

        // Example: " password1" passes the length check at 10 characters but differs from its
        // trimmed form, so it is refused.
        if (password.Trim() != password)
            return "It cannot start or end with a space.";

        return null;
    }

    [RelayCommand]
    private async Task RemoveStaffAsync(StaffRow? row)
    {
        if (row is null || Shell.Current is null) return;

        var confirm = await Shell.Current.DisplayAlert($"Delete {row.FullName}?",
            "This removes the account permanently. If they have simply left, disable them instead — " +
            "that keeps their history readable.",
            "Delete", "Cancel");
        if (!confirm) return;

        IsBusy = true;
        try
        {
            // A false result leaves the list as it is; on success the list reloads first and the
            // message is set after.
            var removed = await _api.DeleteAsync($"admin/users/{row.Id}");
            if (removed)
            {
                await LoadAsync();
                Message = $"{row.FullName} deleted.";
            }
            else
            {
                Message = $"{row.FullName} could not be deleted.";
            }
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
    /// Used by the toggle and role actions: runs the call, reloads, then shows success; an
    /// exception's text becomes Message and the reload is skipped.
    /// </summary>
    private async Task RunAsync(Func<Task> call, string success)
    {
        IsBusy = true;
        try
        {
            await call();
            await LoadAsync();
            Message = success;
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

    public record UserSummaryDto(int Id, string FullName, string Email, string PhoneNumber,
        UserRole Role, bool IsActive, DateTime? LastLoginAt, DateTime CreatedAt);

    /// <summary>
    /// Reply from reset-password; a blank TempPassword means no alert is shown.
    /// </summary>
    public record TempPasswordDto(string TempPassword);
}
