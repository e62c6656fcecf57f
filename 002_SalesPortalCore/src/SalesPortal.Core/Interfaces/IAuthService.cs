using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

// What the sign-in is coming FROM — recorded on the session row so the
// Installs register can tell a phone from a browser, and one device from
// another. Nothing here is verified: it is whatever the app reports about
// itself, and it is kept for accountability rather than for security.
public record LoginClient(
    string Kind,                  // "Android" · "Browser" — anything unchecked is "Unknown"
    string? DeviceName,           // "Samsung SM-S921B" on Android, "Chrome on Windows" on the browser
    string? AppVersion = null,    // "1.4.2", absent on the browser
    string? DeviceRisk = null)    // non-sensitive anti-abuse risk context, e.g. emulator/root/hook indicators
{
    public static readonly LoginClient Unknown = new("Unknown", null);
}

// The login carried device-risk indicators that were refused. The message is
// meant to be shown to the caller as it stands.
public class DeviceNotAllowedException(string message) : Exception(message);

// One device that a colleague is signed in on — a real login, not a guess.
public record AppInstall(
    int UserId,
    string FullName,
    string? TenantName,
    string? DeviceName,
    string? AppVersion,
    DateTime SignedInAt,          // when that device's login was recorded
    DateTime LastUsedAt,          // its last_seen_at — the token is refreshed on wake-up
    string? DeviceRisk = null);   // non-sensitive anti-abuse risk context recorded at login/MFA

public interface IAuthService
{
    Task<(string AccessToken, string RefreshToken, User User)> LoginAsync(string email, string password, LoginClient client);
    Task<(string AccessToken, string RefreshToken, User User)> LoginWithOtpAsync(string phoneNumber, string otp, LoginClient client);
    Task<(string AccessToken, string RefreshToken)> RefreshTokenAsync(string refreshToken, string? appVersion = null, string? deviceRisk = null);

    // One row per device a tenant's staff are signed in on, newest first.
    Task<List<AppInstall>> GetAppInstallsAsync();

    // Ends ONE of the user's device logins by finishing its session row.
    Task LogoutAsync(int userId, int? sessionId);

    // Hard kill: ends every LIVE login the account has, and returns how many
    // it ended. This is what stops a DEACTIVATED account — which still holds
    // a valid JWT — from acting until that token's natural expiry.
    //
    // revokedBy is WHO asked for it: an admin's user id when staff or a
    // tenant admin is throwing the sessions out of an account or a tenant,
    // and null when the account owner is ending their own. The sessions
    // page reads it back as "Revoked by Admin · <name>" instead of leaving
    // a row that says the session merely ended.
    Task<int> RevokeAllSessionsAsync(int userId, int? revokedBy);

    // True only while app_sessions still records the requester's login session
    // as live. JwtBearer calls this on authenticated requests so a device-level
    // "Log out" remains effective before the access token naturally expires.
    Task<bool> IsSessionActiveAsync(int sessionId);

    // Live sessions per user — who is actually signed in right now. One query
    // for the whole set, for the people lists to show as a dot.
    Task<Dictionary<int, int>> CountActiveSessionsAsync(IEnumerable<int> userIds);

    Task SendOtpAsync(string phoneNumber, string purpose);
    Task<bool> VerifyOtpAsync(string phoneNumber, string otp, string purpose);
    Task ResetPasswordViaOtpAsync(string phoneNumber, string otp, string newPassword);
    Task ChangePasswordAsync(int userId, string currentPassword, string newPassword);
    Task<string> AdminResetPasswordAsync(int userId);
    // Admin-initiated password change without the user's old password.
    // Tenant admins may act only on their own tenant's users; SuperAdmins on any.
    Task AdminSetPasswordAsync(int userId, string newPassword, bool notifyOnWhatsApp);
    Task<string> RecoverSuperAdminPasswordAsync();

    /// <summary>
    /// The single rule for a password the user chose — at reset, change, or an
    /// admin setting one. There are no composition classes to learn: the
    /// password must be 8 to 128 characters and may not start or end with a
    /// space. Returns the error, or null when the password is acceptable.
    /// </summary>
    static string? ValidatePassword(string password)
    {
        if (string.IsNullOrWhiteSpace(password))
            return "A password is required.";
        if (password.Length < 8)
            return "A password must be at least 8 characters.";
        if (password.Length > 128)
            return "A password cannot be longer than 128 characters.";
        if (password.Trim() != password)
            return "A password cannot start or end with a space.";
        return null;
    }
}
