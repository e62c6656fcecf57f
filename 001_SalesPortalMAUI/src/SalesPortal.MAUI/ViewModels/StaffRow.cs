using Microsoft.Maui.Graphics;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One account as the admin console's "Staff & roles" list shows it: a sales rep, a
/// field worker or another admin. Row-shaped already — the role's colours and wording,
/// last sign-in in the office's ledger time, the signed-in owner's own row read-only.
/// </summary>
public class StaffRow
{
    public int Id { get; init; }
    public string FullName { get; init; } = "";
    public string? Email { get; init; }
    public string? PhoneNumber { get; init; }
    public UserRole Role { get; init; }
    public bool IsActive { get; init; }
    public DateTime? LastLoginAt { get; init; }

    /// <summary>True for the account that's signed in — an owner can't demote or
    /// remove themselves here.</summary>
    public bool IsSelf { get; init; }

    /// <summary>How the app words this role to an operator.</summary>
    public string RoleLabel => StaffRoles.LabelFor(Role);

    public Color RoleColor => Role switch
    {
        UserRole.Admin => ThemeColors.Get("Accent", "#0F172A"),
        UserRole.Manager => ThemeColors.Get("Info", "#0F172A"),
        UserRole.FieldWorker => ThemeColors.Get("Success", "#0F172A"),
        _ => ThemeColors.Get("TextMuted", "#0F172A"),
    };

    /// <summary>e.g. "5550100 · sam@shop.example" or just the phone.</summary>
    public string Contact => string.Join(" · ", new[] { PhoneNumber, Email }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>Last sign-in in the office's ledger time, or that they never have.</summary>
    public string LastSeen => LastLoginAt is { } last
        ? $"Last signed in {last.ToIst():dd MMM yyyy}"
        : "Never signed in";

    public string StatusLabel => IsActive ? "Active" : "Disabled";
    public Color StatusColor => IsActive
        ? ThemeColors.Get("Success", "#0F172A")
        : ThemeColors.Get("Danger", "#0F172A");

    /// <summary>What the toggle button reads, e.g. "Disable".</summary>
    public string ToggleLabel => IsActive ? "Disable" : "Enable";

    public bool CanChangeRole => !IsSelf && Role is not (UserRole.OwnerAdmin or UserRole.ManagerAdmin);
    public bool CanRemove => !IsSelf;
}
