/*
 * Tenant account states; numbering starts at one, and zero is unnamed.
 */
namespace SalesPortal.Core.Enums;

public enum TenantStatus
{
    Active = 1,
    Suspended = 2,
    Pending = 3
}
