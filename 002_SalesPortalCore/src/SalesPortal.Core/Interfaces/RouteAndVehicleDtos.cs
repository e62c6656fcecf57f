/*
 * Positional records that carry route, route-shop and vehicle data as save requests and a vehicle
 * read model, with nullable fields for optional values.
 */
namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Record equality compares Days by list reference, not by its contents.
/// </summary>
public record SaveRouteRequest(
    int? Id,
    string Name,
    string Code,
    int? AssignedUserId,
    bool IsActive,
    IReadOnlyList<int> Days);

public record SetRouteShopsRequest(IReadOnlyList<int> ShopIdsInOrder);

public record VehicleDto(
    int Id,
    string RegistrationNumber,
    string VehicleType,
    decimal? CapacityKg,
    int? AssignedUserId,
    string? AssignedUserName,
    bool IsActive);

public record SaveVehicleRequest(
    int? Id,
    string RegistrationNumber,
    string VehicleType,
    decimal? CapacityKg,
    int? AssignedUserId,
    bool IsActive);
