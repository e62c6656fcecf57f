using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>One person's activity over the last days, as field/admin/staff/{id}/activity returns it.</summary>
public record StaffActivityDto(int UserId, string UserName, UserRole Role,
    DateTime FromUtc, DateTime ToUtc, int Days, StaffActivitySummaryDto Summary,
    IReadOnlyList<StaffActivityEntryDto> Entries);

public record StaffActivitySummaryDto(int Orders, decimal OrderValue, int ShopsRegistered,
    int Deliveries, decimal Collected, int Returns, int Visits, int DaysActive);
