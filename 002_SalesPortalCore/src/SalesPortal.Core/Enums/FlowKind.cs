/*
 * Kinds of flow; Unknown is zero, so an unset value reads Unknown.
 */
namespace SalesPortal.Core.Enums;

public enum FlowKind
{
    Unknown = 0,
    ShopRegistration = 1,
    OrderTaking = 2
}
