using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record SaveStaffMemberRequest(int? Id, string Name, string? PhoneNumber, StaffType StaffType, bool IsActive);

public partial record StaffMemberDto(
    int Id,
    int? UserId,
    string Name,
    string? PhoneNumber,
    StaffType StaffType,
    bool IsActive)
{
    /// <summary>Whether the person signs in to the app: the list entry is tied to a user account.</summary>
    public bool HasLogin => UserId is not null;
}
