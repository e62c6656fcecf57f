namespace SalesPortal.Core.Enums;

public enum UserRole
{
    SuperAdmin = 1,
    TenantAdmin = 2,
    SalesPerson = 3,
    Manager = 4,
    DeliveryPerson = 5
}
