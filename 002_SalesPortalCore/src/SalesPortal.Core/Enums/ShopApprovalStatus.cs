/*
 * Shop approval states; Pending is zero, so an unset value reads Pending.
 */
namespace SalesPortal.Core.Enums;

public enum ShopApprovalStatus
{
    Pending = 0,
    Approved = 1,
    Rejected = 2,
    Cancelled = 3
}
