/*
 * Result codes for a cancel-order attempt; zero, the enum default, is Ok.
 */
namespace SalesPortal.Core.Interfaces;

public enum CancelOrderOutcome
{
    Ok = 0,
    NotFound = 1,
    AlreadyCancelled = 2,
    DeliveryScheduled = 3,
    AlreadyDelivered = 4,
    NotOwner = 5,
    ReasonRequired = 6
}
