/*
 * Shows one of four tab sets and a matching flyout menu for the signed-in role and its feature
 * keys, and also handles the back button, menu navigation and logout. Apply sends the role and
 * keys through Resolve to pick the shell. It then toggles each tab group's visibility, lets
 * ApplyMenu filter the flyout entries, and sets the flyout labels. RootRouteFor calls the same
 * Resolve, so the start route always belongs to the tab set Apply shows for the same inputs.
 * Logout stops tracking, signs out on the server as best it can, clears the stored session and
 * returns to the login route.
 */
using SalesPortal.Core;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Pages;
using SalesPortal.MAUI.Services;
using Microsoft.Maui.Controls;

namespace SalesPortal.MAUI;

public partial class AppShell : Shell
{
    private readonly IAuthStateService _auth;
    private readonly IApiService _api;
    private readonly ILocationTrackingService _tracking;
    /// <summary>
    /// True while the exit alert is up, so repeated back presses do not stack more alerts; it is
    /// reset in a finally block.
    /// </summary>
    private bool _exitPromptOpen;

    public AppShell(IAuthStateService auth, IApiService api, ILocationTrackingService tracking)
    {
        InitializeComponent();
        _auth = auth;
        _api = api;
        _tracking = tracking;
    }

    /// <summary>Picks which tab bar shows for the signed-in role. Falls back to
    /// Quotations if no features are loaded yet (e.g. seed job hasn't run).</summary>
    public void Apply(UserRole role, IReadOnlySet<string> featureKeys, string? displayName = null)
    {
        // With an empty key set, Resolve returns Quotations, because every Contains check fails.
        var shell = Resolve(role, featureKeys);
        SetItemVisible(FieldSalesTabs, shell == ShellKind.FieldSales);
        SetItemVisible(DeliveryTabs, shell == ShellKind.Delivery);
        SetItemVisible(ManagerTabs, shell == ShellKind.Manager);
        SetItemVisible(QuoteTabs, shell == ShellKind.Quotations);
        ApplyMenu(shell, role, featureKeys);
        if (!string.IsNullOrWhiteSpace(displayName))
        {
            FlyoutUserLabel.Text = displayName;
        }

        FlyoutRoleLabel.Text = shell switch
        {
            ShellKind.FieldSales => "Field sales",
            ShellKind.Delivery => "Delivery",
            ShellKind.Manager => role == UserRole.Admin ? "Administrator" : "Manager",
            _ => "Quotations",
        };
    }

    /// <summary>
    /// Sets both the item's own visibility and its flyout visibility, so a hidden tab group is also
    /// left out of the drawer.
    /// </summary>
    private static void SetItemVisible(BaseShellItem item, bool visible)
    {
        item.IsVisible = visible;
        Shell.SetFlyoutItemIsVisible(item, visible);
    }

    private void ApplyMenu(
        ShellKind shell,
        UserRole role,
        IReadOnlySet<string> featureKeys)
    {
        var staff = shell == ShellKind.Manager;
        var fieldSales = shell == ShellKind.FieldSales;

        // Role menus are mutually exclusive — only the tab set that matches the
        // signed-in role (picked in code above) shows, instead of everything the
        // user is merely allowed to reach.
        Shell.SetFlyoutItemIsVisible(MenuMyOrders, fieldSales);
        // Delivery never sees Reports. SuperAdmin and Admin always do, and other roles need
        // "reports" or an empty key set. For example, Sales with only {"field_orders"} has Reports
        // hidden.
        var showReports =
            role is not UserRole.Delivery
            && (role is UserRole.SuperAdmin or UserRole.Admin
                || featureKeys.Count == 0 || featureKeys.Contains("reports"));
        Shell.SetFlyoutItemIsVisible(MenuReports, showReports);

        Shell.SetFlyoutItemIsVisible(MenuPlanDeliveries, staff);
        Shell.SetFlyoutItemIsVisible(MenuDelivered, staff);
        Shell.SetFlyoutItemIsVisible(MenuReturns, staff);
        Shell.SetFlyoutItemIsVisible(MenuCollections, staff);
        Shell.SetFlyoutItemIsVisible(MenuBeats, staff);
        Shell.SetFlyoutItemIsVisible(MenuVehicles, staff);
        Shell.SetFlyoutItemIsVisible(MenuManage, staff);
        Shell.SetFlyoutItemIsVisible(MenuProfile, staff);
        Shell.SetFlyoutItemIsVisible(MenuLiveMap, staff);
        Shell.SetFlyoutItemIsVisible(MenuStaffMap, staff);
        Shell.SetFlyoutItemIsVisible(MenuTracking, staff);
        // Staff management needs the Manager shell and the Admin role together, so a Manager-role
        // account in that shell does not get it.
        Shell.SetFlyoutItemIsVisible(MenuStaff, staff && role == UserRole.Admin);
        var admin = role == UserRole.Admin;
        // An empty key set counts as every feature enabled, the reverse of Resolve, where an empty
        // set enables no special shell.
        var attendanceFeature = featureKeys.Count == 0 || featureKeys.Contains("attendance");
        var stockFeature = featureKeys.Count == 0 || featureKeys.Contains("stock");
        // Each depot captain marks their own attendance; admin reviews everyone's.
        Shell.SetFlyoutItemIsVisible(MenuMyAttendance, attendanceFeature && role != UserRole.SuperAdmin);
        Shell.SetFlyoutItemIsVisible(MenuAttendance, admin && attendanceFeature);
        Shell.SetFlyoutItemIsVisible(MenuStock, admin && stockFeature);
    }

    protected override bool OnBackButtonPressed()
    {
        var nav = Shell.Current?.Navigation;
        // Pages pushed on a stack or shown modally use the default back behaviour. Only at the
        // root do the drawer and exit rules below apply.
        if (nav is { NavigationStack.Count: > 1 } or { ModalStack.Count: > 0 })
        {
            return base.OnBackButtonPressed();
        }

        if (FlyoutIsPresented)
        {
            FlyoutIsPresented = false;
            return true;
        }

        // Returning true swallows the press, so only one prompt is ever open.
        if (_exitPromptOpen)
        {
            return true;
        }

        _exitPromptOpen = true;
        // The prompt is awaited on the dispatcher because this override must return a bool at
        // once; true is returned before the user answers.
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                if (await DisplayAlert("Exit", "Exit the app?", "Yes", "No"))
                {
                    Application.Current?.Quit();
                }
            }
            finally
            {
                _exitPromptOpen = false;
            }
        });

        return true;
    }

    private async void OnMenuNavigate(object? sender, EventArgs e)
    {
        // Only menu items whose CommandParameter is a non-blank string route go any further.
        if (sender is not MenuItem { CommandParameter: string route } || string.IsNullOrWhiteSpace(route))
        {
            return;
        }

        // Collapse the drawer before navigating.
        FlyoutIsPresented = false;
        try
        {
            await GoToAsync(route);
        }
        catch (Exception ex)
        {
            // The catch keeps a navigation failure from escaping this async void handler and
            // instead shows its message to the user.
            await DisplayAlert("Cannot open", ex.Message, "OK");
        }
    }

    private async void OnLogout(object? sender, EventArgs e)
    {
        FlyoutIsPresented = false;
        if (!await DisplayAlert("Log out", "Sign out of this device?", "Log out", "Stay"))
        {
            return;
        }

        // Tracking is stopped before the session is cleared.
        await _tracking.StopAsync();
        try
        {
            await _api.PostAsync<object>("auth/logout", new { });
        }
        catch
        {
            // Local session is cleared regardless.
        }

        // The session is cleared after the server call even if that call threw, and only then does
        // the app go to the login route.
        await _auth.ClearAsync();
        await GoToAsync("//login");
    }

    /// <summary>Start route for a role, picked by <see cref="Resolve"/>.</summary>
    public static string RootRouteFor(UserRole role, IReadOnlySet<string> featureKeys) => Resolve(role, featureKeys) switch
    {
        ShellKind.FieldSales => "//fieldtoday",
        ShellKind.Delivery => "//deliveries",
        ShellKind.Manager => "//mgrboard",
        _ => "//dashboard",
    };

    /// <summary>
    /// Checks run in order and the first match wins. Sales with {"field_orders"} gives FieldSales
    /// and "//fieldtoday". Admin with {"delivery"} gives Manager, labelled "Administrator".
    /// SuperAdmin with the same keys matches no branch and gets Quotations.
    /// </summary>
    private static ShellKind Resolve(UserRole role, IReadOnlySet<string> featureKeys)
    {
        // Feature flags decide which session shape the account boots into (field sales,
        // delivery crew, depot manager); unknown combinations keep the quotations shell.
        if (role == UserRole.Delivery && featureKeys.Contains("delivery"))
        {
            return ShellKind.Delivery;
        }

        if (role == UserRole.Sales && featureKeys.Contains("field_orders"))
        {
            return ShellKind.FieldSales;
        }

        if ((role == UserRole.Manager || role == UserRole.Admin)
            && (featureKeys.Contains("delivery") || featureKeys.Contains("field_orders")))
        {
            return ShellKind.Manager;
        }

        return ShellKind.Quotations;
    }

    private enum ShellKind
    {
        Quotations,
        FieldSales,
        Delivery,
        Manager,
    }
}
