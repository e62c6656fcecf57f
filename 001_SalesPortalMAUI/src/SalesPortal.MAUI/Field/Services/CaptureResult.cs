using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// What happened to the action just taken, as reported by <see cref="ICaptureSender"/>, in the terms the person is looking at.</summary>
public enum CaptureDispatch
{
    /// <summary>Reached the server and was taken.</summary>
    Sent = 1,

    /// <summary>Reached the server and was refused, so it is not on the company's books.
    /// Do not offer to resend: the server said no, not that it missed.</summary>
    Refused = 2,

    /// <summary>Not sent at all; the message says why.</summary>
    NotSent = 3,

    /// <summary>
    /// The server may have taken it and the answer just never came back — the connection dropped mid-request. Cannot be claimed either way. </summary>
    Unconfirmed = 4
}

/// <summary>The outcome of one send, worded for the person who made it.</summary>
/// <param name="Message">What to tell them: why it was not sent, what the server said, or that it arrived.</param>
/// <param name="ServerId">The record's id on the server once it is there, so a screen can open it.</param>
public record CaptureResult(CaptureDispatch Dispatch, string Message, int? ServerId = null)
{
    /// <summary>Only a send the server took may be reported as saved; an unconfirmed one cannot be claimed either way.</summary>
    public bool IsSafe => Dispatch == CaptureDispatch.Sent;
}

/// <summary>
/// Each call sends at most one item and never queues it. What became of it is in the result's
/// Dispatch; a cancel through the token is thrown, not reported.
/// </summary>
public interface ICaptureSender
{
    /// <summary>Why nothing can be sent right now, or null when sending is allowed.</summary>
    string? BlockedReason();

    /// <summary>Try to send an order now. See <see cref="CaptureDispatch"/>.</summary>
    Task<CaptureResult> SendOrderAsync(SyncOrderDto order, string whatItIs, CancellationToken ct = default);

    /// <summary>Try to send a new shop the phone has just registered. <seealso cref="SendOrderAsync"/></summary>
    Task<CaptureResult> SendShopAsync(SyncShopDto shop, string whatItIs, CancellationToken ct = default);

    /// <summary>
    /// Sends a shop's newly captured coordinates. The outcomes mean the same as for SendOrderAsync.
    /// </summary>
    Task<CaptureResult> SendShopLocationAsync(SyncShopLocationDto location, string whatItIs, CancellationToken ct = default);

    /// <summary>
    /// Try to record a delivery's outcome now.
    /// <seealso cref="SendOrderAsync"/>
    /// </summary>
    Task<CaptureResult> SendDeliveryAsync(SyncDeliveryUpdateDto delivery, string whatItIs, CancellationToken ct = default);

    /// <summary>Try to record a visit's outcome now. <seealso cref="SendOrderAsync"/></summary>
    Task<CaptureResult> SendVisitAsync(SyncVisitDto visit, string whatItIs, CancellationToken ct = default);
}
