using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.DTOs;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One staff member's customer-tracking switch. RoleDefault records whether the member's
/// role normally produces the tracked icon; IsTracked is the switch state the custodian may
/// flip. When the two differ the member is an exception, and the override becomes non-null
/// and is sent to the API on save. When they agree the override is null, so the member is
/// treated as follows the role from then on.
/// </summary>
public partial class TrackedStaffRow : ObservableObject
{
    public TrackedStaffRow(int userId, string fullName, UserRole role, bool roleDefault, bool? own)
    {
        UserId = userId;
        FullName = fullName;
        Role = role;
        RoleDefault = roleDefault;
        Original = own;
        // With no stored override the switch starts at the role default. A stored override equal
        // to the role default shows the same switch state, but then DesiredOverride is null while
        // Original is not, so HasChanged is already true and a save sends null for that member.
        _isTracked = own ?? roleDefault;
    }

    public int UserId { get; }
    public string FullName { get; }
    public UserRole Role { get; }
    public bool RoleDefault { get; }

    /// <summary>The server's value when the screen was last read.</summary>
    public bool? Original { get; }

    public string RoleLabel => StaffRoles.LabelFor(Role);

    /// <summary>
    /// What will be sent for this member on save: the switch state when it differs from
    /// the role default, otherwise null.
    /// </summary>
    public bool? DesiredOverride =>
        IsTracked != RoleDefault ? IsTracked : null;

    /// <summary>
    /// An exception is a switch held away from what the role says.
    /// </summary>
    public bool IsException => IsTracked != RoleDefault;

    /// <summary>
    /// Only StateLabel, StateColor and IsException are raised alongside IsTracked; DesiredOverride
    /// and HasChanged are also derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateLabel), nameof(StateColor), nameof(IsException))]
    private bool _isTracked;

    /// <summary>
    /// Compares the override to be sent with the value read from the server.
    /// </summary>
    public bool HasChanged => DesiredOverride != Original;

    /// <summary>
    /// Describes whether the member follows the role default or is an exception to it.
    /// </summary>
    public string StateLabel => IsTracked != RoleDefault
        ? IsTracked ? "Exception — tracked, though their role is not" : "Exception — not tracked, though their role is"
        : $"Follows {StaffRoles.LabelFor(Role).ToLowerInvariant()} default";

    public Color StateColor => IsTracked != RoleDefault
        ? ThemeColors.Get("Info", "#0F172A")
        : ThemeColors.Get("TextSubtle", "#0F172A");
}
