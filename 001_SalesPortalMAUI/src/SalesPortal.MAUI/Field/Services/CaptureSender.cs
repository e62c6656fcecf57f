using System.Net;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Sends one captured thing to the server now, through the sync push, and says plainly what became of it.
/// Nothing is queued: what is not taken is reported, and the person decides what to do.
/// </summary>
public class CaptureSender : ICaptureSender
{
    /// <summary>
    /// All five kinds of item go to this one endpoint; which list carries the item tells the server
    /// what it is.
    /// </summary>
    private const string PushEndpoint = "field/sync/push";

    private readonly IApiService _api;

    public CaptureSender(IApiService api)
    {
        _api = api;
    }

    /// <summary>
    /// Only full internet access counts. Any other NetworkAccess value blocks sending.
    /// </summary>
    public string? BlockedReason() =>
        Connectivity.Current.NetworkAccess != NetworkAccess.Internet
            ? "This phone has no internet connection. Connect to mobile data or Wi-Fi and try again."
            : null;

    public Task<CaptureResult> SendOrderAsync(SyncOrderDto order, string whatItIs, CancellationToken ct = default) =>
        PushAsync(Push(orders: [order]), r => r.Orders, whatItIs, ct);

    public Task<CaptureResult> SendShopAsync(SyncShopDto shop, string whatItIs, CancellationToken ct = default) =>
        PushAsync(Push(shops: [shop]), r => r.Shops, whatItIs, ct);

    public Task<CaptureResult> SendShopLocationAsync(SyncShopLocationDto location, string whatItIs,
        CancellationToken ct = default) =>
        PushAsync(Push(shopLocations: [location]), r => r.ShopLocations, whatItIs, ct);

    public Task<CaptureResult> SendDeliveryAsync(SyncDeliveryUpdateDto delivery, string whatItIs,
        CancellationToken ct = default) =>
        PushAsync(Push(deliveries: [delivery]), r => r.Deliveries, whatItIs, ct);

    public Task<CaptureResult> SendVisitAsync(SyncVisitDto visit, string whatItIs, CancellationToken ct = default) =>
        PushAsync(Push(visits: [visit]), r => r.Visits, whatItIs, ct);

    /// <summary>A push carrying just the one item; the lists it does not use go empty rather than null.</summary>
    private static SyncPushRequest Push(
        IReadOnlyList<SyncOrderDto>? orders = null, IReadOnlyList<SyncShopDto>? shops = null,
        IReadOnlyList<SyncDeliveryUpdateDto>? deliveries = null, IReadOnlyList<SyncShopLocationDto>? shopLocations = null,
        IReadOnlyList<SyncVisitDto>? visits = null) =>
        new(orders ?? [], shops ?? [], deliveries ?? [], [], ShopLocations: shopLocations, Visits: visits);

    private async Task<CaptureResult> PushAsync(SyncPushRequest push,
        Func<SyncPushResponse, IReadOnlyList<SyncItemResult>?> resultsFor, string whatItIs, CancellationToken ct)
    {
        // Checked again here so a caller that never asked BlockedReason still gets NotSent without
        // a request being made.
        if (BlockedReason() is { } blocked)
            return new CaptureResult(CaptureDispatch.NotSent, blocked);

        SyncPushResponse? response;
        try
        {
            // IApiService takes no token, so a cancel stops the wait, not the request already on its way.
            response = await _api.PostAsync<SyncPushResponse>(PushEndpoint, push).WaitAsync(ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only a cancel through our own token is rethrown. Any other cancellation, such as a
            // request timeout, falls to Failed and comes back Unconfirmed.
            throw;
        }
        catch (Exception ex)
        {
            // In Failed the 401 arm must stay above the under-500 arm. Otherwise an expired
            // session would be reported as the server refusing the item.
            return Failed(ex, whatItIs);
        }

        // One item went, so one result comes back for it.
        var item = response is null ? null : resultsFor(response)?.FirstOrDefault();
        // A null response or a missing result list reads as Unconfirmed. Duplicate counts as Sent
        // because the server already holds the item.
        return item?.Outcome switch
        {
            SyncOutcome.Created or SyncOutcome.Updated =>
                new CaptureResult(CaptureDispatch.Sent, $"{Capitalised(whatItIs)} reached the office.", item.ServerId),
            SyncOutcome.Duplicate =>
                new CaptureResult(CaptureDispatch.Sent, $"{Capitalised(whatItIs)} was already with the office.", item.ServerId),
            SyncOutcome.Rejected or SyncOutcome.Conflict =>
                new CaptureResult(CaptureDispatch.Refused,
                    string.IsNullOrWhiteSpace(item.Message) ? $"The office did not accept {whatItIs}." : item.Message),
            // An answer that does not speak for the item cannot be read as taken or as refused.
            _ => Unconfirmed(whatItIs),
        };
    }

    /// <summary>
    /// What a failed call means for the thing sent. A server that answered with a reason refused it; one that
    /// could not even be reached never got it; a server error or a dropped or timed-out call may have taken it.
    /// </summary>
    private static CaptureResult Failed(Exception ex, string whatItIs) => ex switch
    {
        HttpRequestException { StatusCode: HttpStatusCode.Unauthorized } =>
            new CaptureResult(CaptureDispatch.NotSent, ServerFailure.Describe(ex, "")),
        HttpRequestException { StatusCode: HttpStatusCode s } when (int)s < 500 =>
            new CaptureResult(CaptureDispatch.Refused, ex.Message),
        HttpRequestException { StatusCode: null, HttpRequestError: HttpRequestError.NameResolutionError
            or HttpRequestError.ConnectionError or HttpRequestError.SecureConnectionError } =>
            new CaptureResult(CaptureDispatch.NotSent,
                $"The server could not be reached, so {whatItIs} was not sent. Try again in a moment."),
        _ => Unconfirmed(whatItIs),
    };

    /// <summary>
    /// The message asks the person to check first because resending something that did arrive could
    /// put it on the books twice.
    /// </summary>
    private static CaptureResult Unconfirmed(string whatItIs) =>
        new(CaptureDispatch.Unconfirmed,
            $"The server did not confirm {whatItIs}, so it may or may not have reached the office. " +
            "Check before sending it again.");

    /// <summary>
    /// Empty text comes back unchanged; "the delivery" becomes "The delivery".
    /// </summary>
    private static string Capitalised(string text) =>
        text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];
}
