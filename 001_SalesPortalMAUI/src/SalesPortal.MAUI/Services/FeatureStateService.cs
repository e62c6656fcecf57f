/*
 * Keeps the enabled feature keys in memory and as a comma-joined preference so they survive
 * restarts. Current loads lazily from that preference; RefreshAsync replaces both copies with the
 * server's list, but keeps the known set when the call throws or returns no keys. FeatureGate
 * treats an empty set as allowing every key.
 */
namespace SalesPortal.MAUI.Services;

public class FeatureStateService : IFeatureStateService
{
    const string CacheKey = "effective_features";
    IApiService api;
    IReadOnlySet<string>? _cached;

    public FeatureStateService(IApiService api)
    {
        this.api = api;
    }

    public IReadOnlySet<string> Current
    {
        get
        {
            if (_cached != null)
                return _cached;

            var raw = Preferences.Default.Get(CacheKey, string.Empty);
            _cached = string.IsNullOrEmpty(raw)
                ? new HashSet<string>()
                : raw.Split(',', StringSplitOptions.RemoveEmptyEntries).ToHashSet();
            return _cached;
        }
    }

    public async Task<IReadOnlySet<string>> RefreshAsync()
    {
        try
        {
            var response = await api.GetAsync<FeaturesResponse>("features/me");
            var keys = response?.Features?.ToHashSet() ?? [];
            // An empty reply never erases a known set: a reply of [] while {"a"} is cached returns
            // {"a"} unchanged.
            if (keys.Count == 0 && Current.Count > 0)
                return Current;
            _cached = keys;
            Preferences.Default.Set(CacheKey, string.Join(",", keys));
            return keys;
        }
        catch
        {
            return Current; // offline: last known set
        }
    }

    public void Clear()
    {
        // The next Current read finds no preference and yields an empty set, which FeatureGate
        // treats as allow-all.
        _cached = null;
        Preferences.Default.Remove(CacheKey);
    }

    sealed class FeaturesResponse
    {
        public List<string>? Features { get; set; }
    }
}

public static class FeatureGate
{
    /// <summary>True when the key is enabled, or enforcement is unknown (offline/never loaded).</summary>
    public static bool Can(this IFeatureStateService features, string key) =>
        features.Current.Count == 0 || features.Current.Contains(key);
}
