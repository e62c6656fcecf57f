/*
 * Marked attendance states; an unmarked day has no record, so no value.
 */
namespace SalesPortal.Core.Enums;

public enum AttendanceStatus
{
    Present = 1,
    Absent = 2,
    HalfDay = 3,
    Leave = 4
}
