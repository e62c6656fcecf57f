using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.Field;

/// <summary>Money taken at a drop in one mode, with the transaction reference where the mode has one.</summary>
public record PaymentEntry(PaymentMode Mode, decimal Amount, string? Reference);
