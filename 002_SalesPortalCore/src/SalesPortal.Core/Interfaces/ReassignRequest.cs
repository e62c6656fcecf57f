/*
 * Carries the user Id for a reassignment; because UserId is nullable, a request may name no user.
 */
namespace SalesPortal.Core.Interfaces;

public record ReassignRequest(int? UserId);
