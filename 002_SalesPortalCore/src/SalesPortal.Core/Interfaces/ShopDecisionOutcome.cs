/*
 * Results of a shop decision; Ok is 0, so an unset value reads as Ok.
 */
namespace SalesPortal.Core.Interfaces;

public enum ShopDecisionOutcome
{
    Ok = 0,
    NotFound = 1,
    InvalidState = 2,
    NoteRequired = 3,
    NotOwner = 4,
}
