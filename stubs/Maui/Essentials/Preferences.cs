// Stand-in for MAUI Essentials: Preferences (Microsoft.Maui.Storage), as ThemeService and FeatureStateService
// use it. Kept in preferences.json in the app data folder, so the theme and cached features outlive a restart.
using System.Globalization;

namespace Microsoft.Maui.Storage;

public interface IPreferences
{
    T Get<T>(string key, T defaultValue);
    void Set<T>(string key, T value);
    void Remove(string key);
}

public static class Preferences
{
    public static IPreferences Default { get; } = new FilePreferences();

    /// <summary>Values are kept as invariant text and read back as the type the caller asks for.</summary>
    private sealed class FilePreferences : IPreferences
    {
        private readonly KeyValueFile store = new("preferences.json");

        public T Get<T>(string key, T defaultValue)
        {
            var raw = store.Get(key);
            if (raw is null) return defaultValue;
            try { return (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { return defaultValue; }
        }

        public void Set<T>(string key, T value)
        {
            if (value is null) store.Remove(key);
            else store.Set(key, Convert.ToString(value, CultureInfo.InvariantCulture)!);
        }

        public void Remove(string key) => store.Remove(key);
    }
}
