/*
 * Turns a UserRole into a display label: the two admin roles have fixed names, and other roles are
 * looked up in Assignable. Labels lists the assignable labels in the same order as Assignable.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>What a phone-edited role is called.</summary>
public static class StaffRoles
{
    public static string LabelFor(UserRole role) => role switch
    {
        UserRole.PlatformAdmin => "Platform admin",
        UserRole.Admin => "Admin",
        _ => Assignable.FirstOrDefault(r => r.Role == role).Label ?? role.ToString(),
    };

    /// <summary>Roles a phone admin may set, with what each one gets.</summary>
    public static readonly IReadOnlyList<(UserRole Role, string Label, string Detail)> Assignable =
    [
        (UserRole.SalesPerson, "Sales person", "Takes orders on a beat. Gets the field tabs when the tenant has Field Orders."),
        (UserRole.Manager, "Manager", "Sees all staff, beats and maps, clears approvals. No tenant configuration."),
        (UserRole.DeliveryPerson, "Delivery person", "Daily delivery list, mark delivered, collect payment."),
    ];

    /// <summary>
    /// Assignable is declared above this, so it is already set when this runs, and each label keeps
    /// the same index as its role.
    /// </summary>
    public static IReadOnlyList<string> Labels { get; } = Assignable.Select(r => r.Label).ToList();
}
