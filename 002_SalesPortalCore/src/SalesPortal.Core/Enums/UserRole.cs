namespace SalesPortal.Core.Enums;

/// <summary>
/// Aliases add no new roles. Accountant needs its explicit 6 because an implicit value after an
/// alias would be that alias's value plus one, which could land on an existing role.
/// </summary>
public enum UserRole
{
    SuperAdmin = 1,
    TenantAdmin = 2,
    SalesPerson = 3,
    Manager = 4,
    DeliveryPerson = 5,

    // The app's screens name the same roles in their own words; each gets its role's value.
    PlatformAdmin = SuperAdmin,
    SuperAdministrator = SuperAdmin,
    Admin = TenantAdmin,
    Administrator = TenantAdmin,
    OwnerAdmin = TenantAdmin,
    ChiefAdmin = TenantAdmin,
    Master = TenantAdmin,
    Sales = SalesPerson,
    RouteSalesmen = SalesPerson,
    FieldWorker = SalesPerson,
    ManagerAdmin = Manager,
    SalesManager = Manager,
    Asm = Manager,
    Abm = Manager,
    FieldHq = Manager,
    HoExec = Manager,
    HoQa = Manager,
    Delivery = DeliveryPerson,
    DeliveryExecutive = DeliveryPerson,
    FieldStaff = DeliveryPerson,
    Tradesman = DeliveryPerson,

    /// <summary>Office accounts: may schedule deliveries, not a field role.</summary>
    Accountant = 6
}
