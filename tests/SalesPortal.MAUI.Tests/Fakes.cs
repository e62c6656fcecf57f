using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

// The headless device's state (online, gps) is shared by every test that reads it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SalesPortal.MAUI.Tests;

/// <summary>Company data as the server would have sent it, held without a server.</summary>
sealed class HeldReference(CachedSettings? settings = null) : IReferenceData
{
    public List<CachedMandatorySku> MandatorySkus { get; } = [];
    public List<CachedDelivery> Deliveries { get; } = [];
    public int Invalidated { get; private set; }

    public Task<Reference> GetAsync(TimeSpan maxAge, CancellationToken ct = default) => Task.FromResult(new Reference
    {
        Products = [], MandatorySkus = MandatorySkus, Offers = [], Routes = [], RouteShops = [], Shops = [],
        Deliveries = Deliveries, Settings = settings ?? new CachedSettings(),
    });

    /// <summary>
    /// Counts the calls so a test can see the cache was dropped.
    /// </summary>
    public void Invalidate() => Invalidated++;
}

/// <summary>The API as the sync push answers it: a fixed reply, or a failure.</summary>
sealed class PushApi(Func<object, object?> answer) : IApiService
{
    public List<object> Posted { get; } = [];

    public Task<T?> PostAsync<T>(string endpoint, object body)
    {
        // Any other endpoint fails the test, so a push sent elsewhere cannot pass unnoticed.
        Assert.Equal("field/sync/push", endpoint);
        Posted.Add(body);
        // A null answer gives the caller a null reply.
        return Task.FromResult((T?)answer(body));
    }

    public Task<T?> GetAsync<T>(string endpoint) => throw new NotSupportedException();
    public Task<T?> PutAsync<T>(string endpoint, object body) => throw new NotSupportedException();
    public Task<T?> PatchAsync<T>(string endpoint, object? body = null) => throw new NotSupportedException();
    public Task<bool> DeleteAsync(string endpoint) => throw new NotSupportedException();
    public Task<byte[]?> GetBytesAsync(string endpoint) => throw new NotSupportedException();
    public Task<T?> PostFileAsync<T>(string endpoint, Stream content, string fileName, string? contentType = null) =>
        throw new NotSupportedException();
    /// <summary>
    /// Subscribing does nothing, and the event is never raised.
    /// </summary>
    public event EventHandler? SessionExpired { add { } remove { } }

    /// <summary>A push answer with one result in the list the item went into.</summary>
    public static SyncPushResponse Answer(SyncOutcome outcome, int? serverId = null, string? message = null)
    {
        // The result carries Guid.Empty, not the pushed item's id.
        IReadOnlyList<SyncItemResult> one = [new SyncItemResult(Guid.Empty, outcome, serverId, message)];
        // The same single result fills every result list, so it is found whichever kind of item
        // was pushed.
        return new SyncPushResponse(one, one, one, 0, DateTime.UtcNow, one, one, one);
    }
}
