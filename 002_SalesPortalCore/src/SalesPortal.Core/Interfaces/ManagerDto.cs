/*
 * Immutable record pairing an integer Id with a Name.
 */
namespace SalesPortal.Core.Interfaces;

public record ManagerDto(int Id, string Name);
