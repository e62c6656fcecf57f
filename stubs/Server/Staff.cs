// Stand-in for the SalesPortal REST API: staff accounts, their roles and passwords, and the people pickers (contract E56-E63).
using System.Security.Cryptography;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Features;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.Server;

public record UserSummaryDto(int Id, string FullName, string Email, string PhoneNumber, UserRole Role, bool IsActive,
    DateTime? LastLoginAt, DateTime CreatedAt);
public record AddUserRequest(string? FirstName, string? LastName, string? Email, string? Phone, string? TempPassword, UserRole Role);
public record ChangeRoleRequest(UserRole Role);
public record TempPasswordDto(string TempPassword);
public record SetPasswordRequest(string? Password, bool NotifyViaWhatsApp);

public static class StaffApi
{
    public static void MapStaff(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("admin/users", List);
        signedIn.MapPost("admin/users", Add);
        signedIn.MapPatch("admin/users/{id:int}/toggle-active", ToggleActive);
        signedIn.MapPut("admin/users/{id:int}/role", ChangeRole);
        signedIn.MapPost("admin/users/{id:int}/reset-password", ResetPassword);
        signedIn.MapPost("admin/users/{id:int}/set-password", SetPassword);
        signedIn.MapDelete("admin/users/{id:int}", Remove);
        signedIn.MapGet("field/admin/staff", FieldStaff);
    }

    /// <summary>Who may be given a role here: the roles a client configures. Administrators are not made on a phone.</summary>
    public static bool CanBeGiven(UserRole role) => FeatureCatalog.IsConfigurableRole(role);

    /// <summary>E56. Everyone in the caller's tenant who can sign in, with their last sign-in.</summary>
    private static IResult List(HttpContext http, Store store)
    {
        var me = http.Me();
        if (NotManager(me) is { } refused)
            return refused;
        lock (store.Gate)
            return Results.Ok(People(store, me).Select(u => new UserSummaryDto(u.Id, u.FullName, u.Email, u.PhoneNumber,
                u.Role, u.IsActive, store.Sessions.Where(s => s.UserId == u.Id).Max(s => (DateTime?)s.StartedAt),
                u.CreatedAt)).ToList());
    }

    /// <summary>E57. A new person in the caller's tenant; the temporary password goes to their WhatsApp.</summary>
    private static IResult Add(AddUserRequest req, HttpContext http, Store store, WhatsAppOutbox whatsApp)
    {
        var me = http.Me();
        if (NotManager(me) is { } refused)
            return refused;
        var (first, last) = (req.FirstName?.Trim() ?? "", req.LastName?.Trim() ?? "");
        var (email, phone) = (req.Email?.Trim() ?? "", req.Phone?.Trim() ?? "");
        if (first == "" || last == "")
            return ApiError.Result(400, "First and last name are both required.");
        if (!email.Contains('@'))
            return ApiError.Result(400, "A valid email is required.");
        if (AuthApi.LastTenDigits(phone).Length < 10)
            return ApiError.Result(400, "A phone number of at least 10 digits is required.");
        if (IAuthService.ValidatePassword(req.TempPassword ?? "") is { } problem)
            return ApiError.Result(400, problem);
        if (!CanBeGiven(req.Role))
            return ApiError.Result(400, "A person can only be made a sales person, a manager or a delivery person.");
        var hash = Passwords.Hash(req.TempPassword!);
        lock (store.Gate)
        {
            var live = store.Users.Where(u => !u.IsDeleted).ToList();
            if (live.FirstOrDefault(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase)) is { } taken)
                return ApiError.Result(409, $"{taken.FullName} already signs in with {email}.");
            if (live.FirstOrDefault(u => AuthApi.LastTenDigits(u.PhoneNumber) == AuthApi.LastTenDigits(phone)) is { } owner)
                return ApiError.Result(409, $"{owner.FullName} already uses the phone number {phone}.");
            store.Users.Add(new UserAccount
            {
                Id = store.NextId<UserAccount>(), TenantId = me.TenantId, FullName = $"{first} {last}", Email = email,
                PhoneNumber = phone, Role = req.Role, PasswordHash = hash, CreatedBy = me.User.Id,
            });
        }
        whatsApp.Send(phone, $"Welcome to SalesPortal, {first}. Sign in with {email} and the temporary password " +
            $"{req.TempPassword}, then change it from your profile.");
        return Results.NoContent();
    }

    /// <summary>E58. Switching someone off ends every session they have, so their devices sign out.</summary>
    private static IResult ToggleActive(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Target(http, store, id, "switch off", out var user) is { } refused)
                return refused;
            user!.IsActive = !user.IsActive;
            if (!user.IsActive)
                EndSessions(store, user);
        }
        return Results.NoContent();
    }

    /// <summary>E59. Their devices keep the role they signed in with until the next sign-in.</summary>
    private static IResult ChangeRole(int id, ChangeRoleRequest req, HttpContext http, Store store)
    {
        if (!CanBeGiven(req.Role))
            return ApiError.Result(400, "A person can only be made a sales person, a manager or a delivery person.");
        lock (store.Gate)
        {
            if (Target(http, store, id, "change the role of", out var user) is { } refused)
                return refused;
            if (!CanBeGiven(user!.Role))
                return ApiError.Result(400, "An administrator's role is not changed here.");
            user.Role = req.Role;
        }
        return Results.NoContent();
    }

    /// <summary>E60. A random password that meets the rule, sent to their WhatsApp and handed back to show.</summary>
    private static IResult ResetPassword(int id, HttpContext http, Store store, WhatsAppOutbox whatsApp)
    {
        var password = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789", 10);
        var hash = Passwords.Hash(password);
        UserAccount? user;
        lock (store.Gate)
        {
            if (Target(http, store, id, null, out user) is { } refused)
                return refused;
            user!.PasswordHash = hash;
        }
        whatsApp.Send(user.PhoneNumber, $"Your SalesPortal password was reset. Your temporary password is {password}.");
        return Results.Ok(new TempPasswordDto(password));
    }

    /// <summary>E61. The password the admin typed, under Core's rule; sent on WhatsApp only when asked.</summary>
    private static IResult SetPassword(int id, SetPasswordRequest req, HttpContext http, Store store, WhatsAppOutbox whatsApp)
    {
        if (IAuthService.ValidatePassword(req.Password ?? "") is { } problem)
            return ApiError.Result(400, problem);
        var hash = Passwords.Hash(req.Password!);
        UserAccount? user;
        lock (store.Gate)
        {
            if (Target(http, store, id, null, out user) is { } refused)
                return refused;
            user!.PasswordHash = hash;
        }
        if (req.NotifyViaWhatsApp)
            whatsApp.Send(user.PhoneNumber, $"Your SalesPortal password has been changed. Your new password is {req.Password}.");
        return Results.NoContent();
    }

    /// <summary>E62. The account goes, and with it every session; what they did stays on the records.</summary>
    private static IResult Remove(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Target(http, store, id, "delete", out var user) is { } refused)
                return refused;
            user!.IsDeleted = true;
            EndSessions(store, user);
        }
        return Results.NoContent();
    }

    /// <summary>E63. The sales people, managers and delivery people the pickers choose from, switched-off ones marked.</summary>
    private static IResult FieldStaff(HttpContext http, Store store)
    {
        var me = http.Me();
        if (me.User.Role is UserRole.SalesPerson or UserRole.DeliveryPerson)
            return ApiError.Result(403, "Only the office can see the staff list.");
        lock (store.Gate)
            return Results.Ok(People(store, me).Where(u => FeatureCatalog.IsConfigurableRole(u.Role))
                .Select(u => new FieldStaffDto(u.Id, u.FullName, u.Role, u.IsActive)).ToList());
    }

    private static IEnumerable<UserAccount> People(Store store, Caller me) =>
        store.Users.Where(u => !u.IsDeleted && u.TenantId == me.TenantId).OrderBy(u => u.FullName);

    private static void EndSessions(Store store, UserAccount user) =>
        store.Sessions.Where(s => s.UserId == user.Id && s.EndedAt is null).ToList().ForEach(s => s.EndedAt = DateTime.UtcNow);

    private static IResult? NotManager(Caller me) =>
        me.User.Role is UserRole.Manager or UserRole.TenantAdmin or UserRole.SuperAdmin ? null
            : ApiError.Result(403, "Only a manager or an administrator can manage staff.");

    /// <summary>
    /// Someone of the caller's tenant. A manager acts on the people a client configures, not on administrators;
    /// nobody switches off, re-roles or deletes their own account (<paramref name="selfAct"/> names the act).
    /// </summary>
    private static IResult? Target(HttpContext http, Store store, int id, string? selfAct, out UserAccount? user)
    {
        var me = http.Me();
        user = null;
        if (NotManager(me) is { } refused)
            return refused;
        user = store.Users.FirstOrDefault(u => u.Id == id && !u.IsDeleted && u.TenantId == me.TenantId);
        if (user is null)
            return ApiError.Result(404, "That person was not found.");
        if (selfAct is not null && user.Id == me.User.Id)
            return ApiError.Result(400, $"You cannot {selfAct} your own account.");
        return me.User.Role == UserRole.Manager && !FeatureCatalog.IsConfigurableRole(user.Role)
            ? ApiError.Result(403, "Only an administrator can change an administrator's account.")
            : null;
    }
}
