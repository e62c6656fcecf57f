namespace SalesPortal.Core.Enums;

/// <summary>
/// What the staff member actually does.
/// </summary>
public enum StaffType
{
    /// <summary>
    /// Manager and Admin come after Other as 6 and 7, so the numbers do not express rank.
    /// </summary>
    SalesPerson = 1,
    DeliveryPerson = 2,
    Labour = 3,
    Accountant = 4,
    Other = 5,
    Manager = 6,
    Admin = 7
}
