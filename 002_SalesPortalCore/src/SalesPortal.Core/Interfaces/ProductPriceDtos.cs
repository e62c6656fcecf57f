/*
 * Immutable records for reading a stored selling price and for submitting one to save; both share
 * scope, validity and priority fields.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record ProductPriceDto(
    int Id,
    int ProductId,
    string ProductName,
    PriceScope Scope,
    string? ScopeValue,
    decimal SellingPrice,
    DateTime? ValidFrom,
    DateTime? ValidTo,
    int Priority,
    bool IsActive);

/// <summary>
/// Unlike the read record, Id is nullable and ProductName is absent.
/// </summary>
public record SaveProductPriceRequest(
    int? Id,
    int ProductId,
    PriceScope Scope,
    string? ScopeValue,
    decimal SellingPrice,
    DateTime? ValidFrom,
    DateTime? ValidTo,
    int Priority,
    bool IsActive);
