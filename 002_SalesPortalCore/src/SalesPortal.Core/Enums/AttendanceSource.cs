/*
 * Who marked attendance; only Self records carry GPS position and distance.
 */
namespace SalesPortal.Core.Enums;

public enum AttendanceSource
{
    Admin = 1,
    Self = 2
}
