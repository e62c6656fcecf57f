using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// Identity details cached after login so Shell and pages can read them
/// without another round trip to the API.
/// </summary>
public record UserSession(int Id, string FullName, string Email, UserRole Role, int? TenantId);
