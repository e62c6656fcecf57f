/*
 * Sets which admin screens are offered and the signed-in label from the current user, and opens
 * admin screens by Shell route name. The flags stay false and the label null until LoadAsync runs,
 * so the view must call it first. Each Open command passes one fixed route string to GoAsync.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>The admin console's front door — one door per admin screen.</summary>
public partial class AdminHubViewModel : ObservableObject
{
    private readonly IAuthStateService auth;
    private readonly IFeatureStateService features;

    /// <summary>Whether the matching door is shown: stock and attendance need staff
    /// rights and their feature switched on.</summary>
    [ObservableProperty] private bool canKeepStock;
    [ObservableProperty] private bool canTakeAttendance;
    [ObservableProperty] private bool canManageStaff;
    [ObservableProperty] private string? signedInAs;

    public AdminHubViewModel(IAuthStateService auth, IFeatureStateService features)
    {
        this.auth = auth;
        this.features = features;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        var me = await auth.GetCurrentUserAsync();
        // A null user makes the pattern fail, so every flag ends up false; only the two admin
        // roles pass.
        CanManageStaff = me?.Role is UserRole.OwnerAdmin or UserRole.ManagerAdmin;
        // Must follow the CanManageStaff assignment because both feature flags read its new value.
        CanKeepStock = CanManageStaff && FeatureGate.Can(features, "stock");
        CanTakeAttendance = CanManageStaff && FeatureGate.Can(features, "attendance");
        // For example, a user named Sam shows as "Sam · " followed by the role label; no user
        // clears the label.
        SignedInAs = me is null ? null : $"{me.FullName} · {StaffRoles.LabelFor(me.Role)}";
    }

    [RelayCommand] private Task OpenStaffAsync() => GoAsync("adminstaff");
    [RelayCommand] private Task OpenStockAsync() => GoAsync("adminstock");
    [RelayCommand] private Task OpenAttendanceAsync() => GoAsync("adminattendance");
    [RelayCommand] private Task OpenRolePermissionsAsync() => GoAsync("adminrolepermissions");
    [RelayCommand] private Task OpenFieldSettingsAsync() => GoAsync("adminfieldsettings");
    [RelayCommand] private Task OpenTrackingAsync() => GoAsync("admintracking");
    [RelayCommand] private Task OpenActivityAsync() => GoAsync("adminactivity");
    [RelayCommand] private Task OpenProductsAsync() => GoAsync("adminproducts");

    [RelayCommand]
    private Task OpenMandatorySkusAsync() => GoAsync("adminmandatoryskus");

    [RelayCommand] private Task OpenOffersAsync() => GoAsync("adminoffers");

    [RelayCommand] private Task OpenRoutesAsync() => GoAsync("adminroutes");

    [RelayCommand] private Task OpenVehiclesAsync() => GoAsync("adminvehicles");

    [RelayCommand] private Task OpenDeliveryPlannerAsync() => GoAsync("deliveryplanner");

    [RelayCommand] private Task OpenReturnsAsync() => GoAsync("returnslist");

    [RelayCommand] private Task OpenReturnReasonsAsync() => GoAsync("adminreturnreasons");

    /// <summary>
    /// When no Shell is current, the call does nothing and the route is dropped without an error.
    /// </summary>
    private static async Task GoAsync(string route)
    {
        if (Microsoft.Maui.Controls.Shell.Current is not null)
        {
            await Microsoft.Maui.Controls.Shell.Current.GoToAsync(route);
        }
    }
}
