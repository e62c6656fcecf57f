/*
 * Result of a forward attempt; zero, the enum default, names no member.
 */
namespace SalesPortal.Core.Interfaces;

public enum ForwardOutcome
{
    Accepted = 1,
    Unauthorized = 2,
    BadRequest = 3
}
