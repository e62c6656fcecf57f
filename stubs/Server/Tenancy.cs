// Stand-in for the SalesPortal REST API: who is calling, read from the bearer access token.
using SalesPortal.Core.Enums;

namespace SalesPortal.Server;

/// <summary>The signed-in person behind a request, and the device session their token belongs to.</summary>
public sealed record Caller(UserAccount User, Session Session)
{
    public int? TenantId => User.TenantId;

    /// <summary>Administrators and managers: the office, who keep the books every other person works from.</summary>
    public bool IsOffice => User.Role is UserRole.SuperAdmin or UserRole.TenantAdmin or UserRole.Manager;
}

public static class Tenancy
{
    /// <summary>
    /// Routes that need a signed-in caller. A missing, unknown or expired access token is the only 401 the
    /// server gives: the app answers a 401 by refreshing its tokens, and signs out when that is refused.
    /// </summary>
    public static RouteGroupBuilder SignedIn(this IEndpointRouteBuilder api) =>
        api.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var http = context.HttpContext;
            if (Find(http) is not { } caller)
                return ApiError.Result(401, "Your sign-in has expired. Please sign in again.");
            http.Items[typeof(Caller)] = caller;
            return await next(context);
        });

    /// <summary>The caller that <see cref="SignedIn"/> let through.</summary>
    public static Caller Me(this HttpContext http) => (Caller)http.Items[typeof(Caller)]!;

    /// <summary>The caller's tenant; 0 matches nothing stored.</summary>
    public static int TenantOf(this HttpContext http) => http.Me().TenantId ?? 0;

    private static Caller? Find(HttpContext http)
    {
        var header = http.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return null;
        var token = header["Bearer ".Length..].Trim();
        var store = http.RequestServices.GetRequiredService<Store>();
        var now = DateTime.UtcNow;
        lock (store.Gate)
        {
            var session = store.Sessions.FirstOrDefault(s =>
                s.AccessToken == token && s.EndedAt is null && s.AccessExpiresAt > now);
            var user = session is null ? null : store.Users.FirstOrDefault(u => u.Id == session.UserId && !u.IsDeleted);
            return user is null ? null : new Caller(user, session!);
        }
    }
}
