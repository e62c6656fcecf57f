/*
 * Maps each ReturnReason value the switch lists to a display label, and holds default reason rows
 * of name, resaleable flag and enum value, alongside the request record for saving a reason.
 * Defaults and For repeat the same label strings, so a label edited in one place must also be
 * edited in the other.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record SaveReturnReasonRequest(
    int? Id,
    string Name,
    bool IsResaleableByDefault,
    int? SortOrder,
    bool IsActive);

/// <summary>
/// Stock Return reason LABELS, one per value of the ReturnReason enum.
/// </summary>
public static class ReturnReasonLabels
{
    /// <summary>Default return reasons.
    /// (Name, IsResaleableByDefault, Reason)</summary>
    public static readonly IReadOnlyList<(string Name, bool Resaleable, ReturnReason Reason)> Defaults =
    [
        ("Damaged",                      false, ReturnReason.Damaged),
        ("Expired",                      false, ReturnReason.Expired),
        ("Shopkeeper refused it",        true,  ReturnReason.Rejected),
        ("Wrong item delivered",         true,  ReturnReason.WrongItem),
        ("Invoiced but never delivered", false, ReturnReason.ShortSupply),
    ];

    /// <summary>
    /// Any value without a case, such as a new enum member or an undefined number cast to
    /// ReturnReason, falls through to ToString, so it shows the member name or the bare number.
    /// </summary>
    public static string For(ReturnReason reason) => reason switch
    {
        ReturnReason.Damaged => "Damaged",
        ReturnReason.Expired => "Expired",
        ReturnReason.Rejected => "Shopkeeper refused it",
        ReturnReason.WrongItem => "Wrong item delivered",
        ReturnReason.ShortSupply => "Invoiced but never delivered",
        _ => reason.ToString(),
    };
}
