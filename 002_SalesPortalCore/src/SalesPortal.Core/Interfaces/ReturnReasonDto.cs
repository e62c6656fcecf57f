/*
 * Carries one return reason as an immutable record compared by value.
 */
namespace SalesPortal.Core.Interfaces;

public record ReturnReasonDto(int Id, string Name, bool IsResaleableByDefault, int SortOrder, bool IsActive);
