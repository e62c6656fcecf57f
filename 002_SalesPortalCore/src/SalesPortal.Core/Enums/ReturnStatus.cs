/*
 * Approval state of a ReturnNote; new notes default to Pending.
 */
namespace SalesPortal.Core.Enums;

public enum ReturnStatus
{
    Pending = 1,
    Approved = 2,
    Rejected = 3
}
