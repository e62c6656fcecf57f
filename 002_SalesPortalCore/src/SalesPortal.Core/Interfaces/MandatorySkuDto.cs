/*
 * Immutable record carrying one rule's data: product, minimum quantity, message, targeting scope
 * and value, mode, optional validity window, and active flag.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record MandatorySkuDto(
    int Id,
    int ProductId,
    string ProductName,
    decimal MinQuantity,
    string Message,
    RuleAppliesTo AppliesTo,
    string? AppliesToValue,
    MandatorySkuMode Mode,
    DateTime? ValidFrom,
    DateTime? ValidTo,
    bool IsActive);
