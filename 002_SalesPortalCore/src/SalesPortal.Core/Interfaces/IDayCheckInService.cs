/*
 * Reads, starts or ends one user's work day in a tenant, each call returning that day's check-in
 * state.
 */
namespace SalesPortal.Core.Interfaces;

public interface IDayCheckInService
{
    Task<DayCheckInDto> GetDayAsync(int tenantId, int userId, DateTime workDate, CancellationToken ct);
    Task<DayCheckInDto> CheckInAsync(int tenantId, int userId, DayCheckInRequest request, CancellationToken ct);
    Task<DayCheckInDto> CheckOutAsync(int tenantId, int userId, DayCheckInRequest request, CancellationToken ct);
}
