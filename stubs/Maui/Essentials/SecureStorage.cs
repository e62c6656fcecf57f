// Stand-in for MAUI Essentials: SecureStorage (Microsoft.Maui.Storage), the static calls AuthStateService and
// ApiService make. Kept in securestorage.json in the app data folder (not encrypted: a headless device).
namespace Microsoft.Maui.Storage;

public static class SecureStorage
{
    private static readonly KeyValueFile Store = new("securestorage.json");

    /// <summary>Null when the key was never set or was removed (signed out).</summary>
    public static Task<string?> GetAsync(string key) => Task.FromResult(Store.Get(key));

    public static Task SetAsync(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        Store.Set(key, value);
        return Task.CompletedTask;
    }

    public static bool Remove(string key) => Store.Remove(key);
}
