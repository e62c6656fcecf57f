/*
 * Keeps the access token, refresh token and user session in SecureStorage under three separate
 * keys, storing the user as JSON. Sign-in status depends only on the access token, and ClearAsync
 * removes all three entries.
 */
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// SecureStorage-backed session. Secure storage on mobile is encrypted by the
/// OS keychain/keystore, which is why tokens are not kept in Preferences.
/// </summary>
public class AuthStateService : IAuthStateService
{
    private const string AccessKey = "access_token";
    private const string RefreshKey = "refresh_token";
    private const string UserKey = "current_user";

    public async Task<bool> IsAuthenticatedAsync()
    {
        var token = await SecureStorage.GetAsync(AccessKey);
        // An empty stored token counts as signed out, the same as a missing one.
        return !string.IsNullOrEmpty(token);
    }

    public async Task SaveTokensAsync(string accessToken, string refreshToken, UserSession user)
    {
        await SecureStorage.SetAsync(AccessKey, accessToken);
        await SecureStorage.SetAsync(RefreshKey, refreshToken);
        await SecureStorage.SetAsync(UserKey, JsonSerializer.Serialize(user));
    }

    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public async Task<UserSession?> GetCurrentUserAsync()
    {
        var json = await SecureStorage.GetAsync(UserKey);
        // A missing key returns null without trying to deserialize. Case-insensitive matching
        // tolerates JSON whose property casing differs from UserSession's.
        return json is null ? null : JsonSerializer.Deserialize<UserSession>(json, _json);
    }

    public Task ClearAsync()
    {
        // Remove is synchronous, so the method returns an already-completed task.
        SecureStorage.Remove(AccessKey);
        SecureStorage.Remove(RefreshKey);
        SecureStorage.Remove(UserKey);
        return Task.CompletedTask;
    }
}
