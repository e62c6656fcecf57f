// Stand-in for the SalesPortal REST API: the in-memory state every area reads and writes, and its seed.
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Features;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.Server;

/// <summary>The one login the server starts with; everyone else is added through the app.</summary>
public static class Seed
{
    public const string AdminEmail = "admin@salesportal.local";
    public const string AdminPassword = "SalesPortal@2025";
    public const string AdminPhone = "+919800000001";
}

/// <summary>What a run can change (command line, environment or appsettings), e.g. <c>--AccessTokenMinutes=0.05</c>.</summary>
public sealed class ServerSettings
{
    public double AccessTokenMinutes { get; set; } = 15;
    public double RefreshTokenDays { get; set; } = 30;
    public double OtpMinutes { get; set; } = 10;
}

/// <summary>A person who signs in. Core's <see cref="User"/> has no members yet, so the login details sit here.</summary>
public sealed class UserAccount : User
{
    public int? TenantId { get; set; }
    public string FullName { get; set; } = "";
    public string Email { get; set; } = "";
    public string PhoneNumber { get; set; } = "";
    public UserRole Role { get; set; }
    public string PasswordHash { get; set; } = "";
    /// <summary>Switched off, a person cannot sign in; their history stays.</summary>
    public bool IsActive { get; set; } = true;

    /// <summary>This person's exceptions to their role; a key left out follows the role.</summary>
    public Dictionary<string, bool> FeatureOverrides { get; set; } = [];
}

/// <summary>One device's sign-in. Ending it stops its access token at once, not at expiry.</summary>
public sealed class Session
{
    public int Id { get; init; }
    public int UserId { get; init; }
    /// <summary>The role signed in with: a role changed since applies at the next sign-in.</summary>
    public UserRole Role { get; init; }
    public DateTime StartedAt { get; init; } = DateTime.UtcNow;
    public required LoginClient Client { get; set; }
    public string AccessToken { get; set; } = "";
    public DateTime AccessExpiresAt { get; set; }
    public string RefreshToken { get; set; } = "";
    public DateTime RefreshExpiresAt { get; set; }
    public DateTime? EndedAt { get; set; }
}

/// <summary>A password-reset code: good once, for a few tries, until it expires.</summary>
public sealed class OtpCode : OtpVerification
{
    public int UserId { get; init; }
    public string Code { get; init; } = "";
    public DateTime ExpiresAt { get; init; }
    public int Attempts { get; set; }
    public bool Used { get; set; }
}

/// <summary>
/// Everything the server knows, in memory; one per server, so each test host starts fresh. Requests run in
/// parallel, so handlers hold <see cref="Gate"/> while they read or change it.
/// </summary>
public sealed partial class Store
{
    public Lock Gate { get; } = new();
    public List<Tenant> Tenants { get; } = [];
    /// <summary>Each tenant's switched-on feature keys (Core's <see cref="FeatureCatalog"/>).</summary>
    public Dictionary<int, HashSet<string>> TenantFeatures { get; } = [];
    public List<UserAccount> Users { get; } = [];
    public List<Session> Sessions { get; } = [];
    public List<OtpCode> Otps { get; } = [];
    private readonly Dictionary<Type, int> lastIds = [];

    public Store()
    {
        var tenant = new Tenant
        {
            Id = NextId<Tenant>(), Name = "Demo Distributors", Slug = "demo",
            AdminEmail = Seed.AdminEmail, AdminPhone = Seed.AdminPhone, Status = TenantStatus.Active,
        };
        Tenants.Add(tenant);
        TenantFeatures[tenant.Id] = [.. FeatureCatalog.AllKeys];
        Users.Add(new UserAccount
        {
            Id = NextId<UserAccount>(), TenantId = tenant.Id, FullName = "Demo Admin", Email = Seed.AdminEmail,
            PhoneNumber = Seed.AdminPhone, Role = UserRole.TenantAdmin, PasswordHash = Passwords.Hash(Seed.AdminPassword),
        });
    }

    /// <summary>A person's full name for a row that names who did something; null when nobody or nobody known.</summary>
    public string? NameOf(int? userId) => Users.FirstOrDefault(u => u.Id == userId)?.FullName;

    /// <summary>The next id for one kind of record; call it holding <see cref="Gate"/>.</summary>
    public int NextId<T>() => lastIds[typeof(T)] = lastIds.GetValueOrDefault(typeof(T)) + 1;
}
