/*
 * Extends IRepository<User> with lookups by email, phone, refresh token and tenant, and with
 * existence checks for email and phone. It also stores, fetches and invalidates OtpVerification
 * records keyed by phone and purpose strings.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface IUserRepository : IRepository<User>
{
    Task<User?> GetByEmailAsync(string email, CancellationToken ct = default);
    Task<User?> GetByPhoneAsync(string phone, CancellationToken ct = default);
    Task<User?> GetByRefreshTokenAsync(string refreshToken, CancellationToken ct = default);
    Task<IEnumerable<User>> GetByTenantAsync(int tenantId, CancellationToken ct = default);
    Task<IEnumerable<User>> GetSalesPersonsByTenantAsync(int tenantId, CancellationToken ct = default);
    /// <summary>
    /// Both existence checks accept an optional excludeId that defaults to null, so a caller can
    /// pass only the value.
    /// </summary>
    Task<bool> EmailExistsAsync(string email, int? excludeId = null, CancellationToken ct = default);
    Task<bool> PhoneExistsAsync(string phone, int? excludeId = null, CancellationToken ct = default);
    /// <summary>
    /// The nullable result means callers must handle getting no OTP back for the given phone and
    /// purpose.
    /// </summary>
    Task<OtpVerification?> GetValidOtpAsync(string phone, string purpose, CancellationToken ct = default);
    Task SaveOtpAsync(OtpVerification otp, CancellationToken ct = default);
    Task InvalidateOtpsAsync(string phone, string purpose, CancellationToken ct = default);
}
