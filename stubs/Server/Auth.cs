// Stand-in for the SalesPortal REST API: sign-in, tokens, sign-out and passwords (contract E1-E6).
using System.Buffers.Text;
using System.Security.Cryptography;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.Server;

public record LoginRequest(string? Email, string? Password, string? DeviceType, string? DeviceName);
public record LoginUser(int Id, string FullName, string Email, UserRole Role, int? TenantId);
public record LoginResponse(string AccessToken, string RefreshToken, LoginUser User);
public record RefreshRequest(string? RefreshToken);
public record TokenPair(string AccessToken, string RefreshToken);
public record ChangePasswordRequest(string? CurrentPassword, string? NewPassword);
public record SendOtpRequest(string? PhoneNumber);
public record ResetPasswordRequest(string? PhoneNumber, string? Otp, string? NewPassword);

public static class AuthApi
{
    private const int OtpTries = 5;

    public static void MapAuth(this IEndpointRouteBuilder api)
    {
        api.MapPost("auth/login", Login);
        api.MapPost("auth/refresh", Refresh);
        api.MapPost("auth/send-otp", SendOtp);
        api.MapPost("auth/reset-password", ResetPassword);
        var signedIn = api.SignedIn();
        signedIn.MapPost("auth/logout", Logout);
        signedIn.MapPost("auth/change-password", ChangePassword);
    }

    /// <summary>
    /// E1. A wrong email or password is a 400, not a 401: the app answers any 401 by trying its refresh
    /// token, and a refused refresh signs the device out.
    /// </summary>
    private static IResult Login(LoginRequest req, HttpContext http, Store store, ServerSettings settings)
    {
        var email = req.Email?.Trim() ?? "";
        UserAccount? user;
        lock (store.Gate)
            user = store.Users.FirstOrDefault(u => !u.IsDeleted && u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
        if (user is null || !Passwords.Verify(req.Password ?? "", user.PasswordHash))
            return ApiError.Result(400, "Invalid email or password");
        if (!user.IsActive)
            return ApiError.Result(403, "Your account has been switched off. Ask your administrator.");

        var client = new LoginClient(req.DeviceType ?? "Unknown", req.DeviceName,
            http.Request.Headers["X-App-Version"].FirstOrDefault(), http.Request.Headers["X-Device-Risk"].FirstOrDefault());
        lock (store.Gate)
        {
            var session = new Session { Id = store.NextId<Session>(), UserId = user.Id, Role = user.Role, Client = client };
            Issue(session, settings);
            store.Sessions.Add(session);
            return Results.Ok(new LoginResponse(session.AccessToken, session.RefreshToken,
                new LoginUser(user.Id, user.FullName, user.Email, user.Role, user.TenantId)));
        }
    }

    /// <summary>E2. Rotates the pair; a spent, unknown or ended refresh token is refused with 401.</summary>
    private static IResult Refresh(RefreshRequest req, Store store, ServerSettings settings)
    {
        var now = DateTime.UtcNow;
        lock (store.Gate)
        {
            var session = string.IsNullOrEmpty(req.RefreshToken) ? null : store.Sessions.FirstOrDefault(s =>
                s.RefreshToken == req.RefreshToken && s.EndedAt is null && s.RefreshExpiresAt > now
                && store.Users.Any(u => u.Id == s.UserId && !u.IsDeleted));
            if (session is null)
                return ApiError.Result(401, "Your session has ended. Please sign in again.");
            Issue(session, settings);
            return Results.Ok(new TokenPair(session.AccessToken, session.RefreshToken));
        }
    }

    /// <summary>E3. Ends this device's session only; the person stays signed in elsewhere.</summary>
    private static IResult Logout(HttpContext http, Store store)
    {
        lock (store.Gate)
            http.Me().Session.EndedAt = DateTime.UtcNow;
        return Results.NoContent();
    }

    /// <summary>E4. Needs the current password, and the new one must pass Core's password rule.</summary>
    private static IResult ChangePassword(ChangePasswordRequest req, HttpContext http, Store store)
    {
        var user = http.Me().User;
        if (!Passwords.Verify(req.CurrentPassword ?? "", user.PasswordHash))
            return ApiError.Result(400, "Your current password is not correct.");
        if (IAuthService.ValidatePassword(req.NewPassword ?? "") is { } problem)
            return ApiError.Result(400, problem);
        var hash = Passwords.Hash(req.NewPassword!);
        lock (store.Gate)
            user.PasswordHash = hash;
        return Results.NoContent();
    }

    /// <summary>E5. A new code replaces any earlier one for that person, and goes to their WhatsApp.</summary>
    private static IResult SendOtp(SendOtpRequest req, Store store, ServerSettings settings, WhatsAppOutbox whatsApp)
    {
        UserAccount? user;
        OtpCode otp;
        lock (store.Gate)
        {
            user = FindByPhone(store, req.PhoneNumber);
            if (user is null)
                return ApiError.Result(404, "No account uses this phone number.");
            store.Otps.RemoveAll(o => o.UserId == user.Id);
            otp = new OtpCode
            {
                Id = store.NextId<OtpCode>(), UserId = user.Id,
                Code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6"),
                ExpiresAt = DateTime.UtcNow.AddMinutes(settings.OtpMinutes),
            };
            store.Otps.Add(otp);
        }
        whatsApp.Send(user.PhoneNumber,
            $"Your SalesPortal password reset code is {otp.Code}. It expires in {settings.OtpMinutes:0.#} minutes.");
        return Results.NoContent();
    }

    /// <summary>
    /// E6. The password rule is checked before the code, so a weak password does not spend it. A code works
    /// once; a few wrong tries void it.
    /// </summary>
    private static IResult ResetPassword(ResetPasswordRequest req, Store store)
    {
        if (IAuthService.ValidatePassword(req.NewPassword ?? "") is { } problem)
            return ApiError.Result(400, problem);
        var hash = Passwords.Hash(req.NewPassword!);
        lock (store.Gate)
        {
            var user = FindByPhone(store, req.PhoneNumber);
            var otp = user is null ? null : store.Otps.FirstOrDefault(o => o.UserId == user.Id && !o.Used);
            if (otp is null || otp.ExpiresAt <= DateTime.UtcNow || otp.Attempts >= OtpTries)
                return ApiError.Result(400, "That code is no longer valid. Ask for a new one.");
            if (otp.Code != req.Otp?.Trim())
            {
                otp.Attempts++;
                return ApiError.Result(400, "That code is not correct.");
            }
            otp.Used = true;
            user!.PasswordHash = hash;
        }
        return Results.NoContent();
    }

    /// <summary>Matches on the last ten digits, so "+91 98000 00001" and "9800000001" are the same phone.</summary>
    private static UserAccount? FindByPhone(Store store, string? phone)
    {
        var tail = LastTenDigits(phone);
        return tail.Length < 10 ? null : store.Users.FirstOrDefault(u => !u.IsDeleted && LastTenDigits(u.PhoneNumber) == tail);
    }

    internal static string LastTenDigits(string? phone)
    {
        var digits = new string((phone ?? "").Where(char.IsAsciiDigit).ToArray());
        return digits.Length > 10 ? digits[^10..] : digits;
    }

    /// <summary>A fresh pair for the session; the old refresh token stops working here.</summary>
    private static void Issue(Session session, ServerSettings settings)
    {
        var now = DateTime.UtcNow;
        session.AccessToken = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        session.AccessExpiresAt = now.AddMinutes(settings.AccessTokenMinutes);
        session.RefreshToken = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        session.RefreshExpiresAt = now.AddDays(settings.RefreshTokenDays);
    }
}
