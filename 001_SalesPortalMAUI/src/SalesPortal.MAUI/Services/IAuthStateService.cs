/*
 * Contract to save tokens with their user, check login, read the current user, and clear it.
 */
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Services;

public interface IAuthStateService
{
    Task<bool>        IsAuthenticatedAsync();
    Task              SaveTokensAsync(string accessToken, string refreshToken, UserSession user);
    Task<UserSession?> GetCurrentUserAsync();
    Task              ClearAsync();
}
