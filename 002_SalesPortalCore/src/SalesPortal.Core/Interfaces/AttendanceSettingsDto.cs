namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Whole-org attendance settings — the office lat/long plus the
/// accuracy radius used to evaluate staff check-ins.
///
/// `OfficeLatitude` and `OfficeLongitude` are nullable in the DTO so
/// reads can tell "not yet configured" (both null) apart from "set".
/// `RadiusMetres` is always populated.
/// </summary>
public record AttendanceSettingsDto(
    double? OfficeLatitude,
    double? OfficeLongitude,
    int RadiusMetres)
{
    /// <summary>
    /// True when both office coordinates have been set.
    /// </summary>
    public bool IsOfficeSet => OfficeLatitude.HasValue && OfficeLongitude.HasValue;
}
