/*
 * Checks how a field capture classifies each server reply: sent, refused, unconfirmed, or not
 * sent. It also checks the wording that the screens reuse. The sender is built over a PushApi
 * whose answer function returns a reply or throws, so each test pins one server behaviour. The
 * delivery tests add DeliveryCaptureService on top of the same sender and a HeldReference. That
 * shows how a drop is turned into one push and when the cached round is dropped.
 */
using System.Net;
using Maui.StandIn;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.Tests;

/// <summary>What a field capture reports once it has tried the server: the screens word their alerts on it.</summary>
public class CaptureTests
{
    /// <summary>
    /// One shop DTO shared by every Send call; only the reply function changes from case to case.
    /// </summary>
    static readonly SyncShopDto Shop = new(Guid.NewGuid(), "Sai Stores", null, null, "Grocery", null, null, null, null, DateTime.UtcNow);

    /// <summary>
    /// A fresh PushApi and CaptureSender per call, so no recorded posts or state carry from one
    /// case to the next.
    /// </summary>
    static Task<CaptureResult> Send(Func<object, object?> answer) =>
        new CaptureSender(new PushApi(answer)).SendShopAsync(Shop, "the shop");

    [Fact]
    public async Task Taken_and_duplicate_pushes_are_sent_and_carry_the_server_id()
    {
        var created = await Send(_ => PushApi.Answer(SyncOutcome.Created, 41));
        var duplicate = await Send(_ => PushApi.Answer(SyncOutcome.Duplicate, 41));

        // A created push and a duplicate both count as Sent and carry the server's id, 41 here, so
        // a retried push reads the same as the first.
        Assert.Equal((CaptureDispatch.Sent, 41, true), (created.Dispatch, created.ServerId, created.IsSafe));
        Assert.Equal((CaptureDispatch.Sent, 41), (duplicate.Dispatch, duplicate.ServerId));
    }

    [Fact]
    public async Task A_refusal_is_shown_in_the_servers_words_and_is_not_safe()
    {
        var rejected = await Send(_ => PushApi.Answer(SyncOutcome.Rejected, message: "That shop is already registered."));
        // A 400 reply is a refusal too, and its text comes from the exception message rather than
        // a message field.
        var badRequest = await Send(_ => throw new HttpRequestException("Phone number is invalid.", null, HttpStatusCode.BadRequest));

        Assert.Equal((CaptureDispatch.Refused, "That shop is already registered.", false), (rejected.Dispatch, rejected.Message, rejected.IsSafe));
        Assert.Equal((CaptureDispatch.Refused, "Phone number is invalid."), (badRequest.Dispatch, badRequest.Message));
    }

    [Fact]
    public async Task A_call_that_may_have_landed_is_unconfirmed_and_one_that_never_left_is_not_sent()
    {
        var serverError = await Send(_ => throw new HttpRequestException("boom", null, HttpStatusCode.InternalServerError));
        var timedOut = await Send(_ => throw new TaskCanceledException());
        var noAnswerForItem = await Send(_ => new SyncPushResponse([], [], [], 0, DateTime.UtcNow));
        var unreachable = await Send(_ => throw new HttpRequestException(HttpRequestError.ConnectionError));
        var signedOut = await Send(_ => throw new HttpRequestException("Unauthorized", null, HttpStatusCode.Unauthorized));

        // A 500, a timeout (TaskCanceledException) and a reply with no outcome for the item all
        // leave it unknown whether the push landed.
        Assert.All([serverError, timedOut, noAnswerForItem], r => Assert.Equal(CaptureDispatch.Unconfirmed, r.Dispatch));
        Assert.Equal(CaptureDispatch.NotSent, unreachable.Dispatch);
        // A 401 never counts as sent, and its raw "Unauthorized" text is replaced by a sign-in
        // prompt.
        Assert.Equal((CaptureDispatch.NotSent, "You are signed out. Sign in again to continue."), (signedOut.Dispatch, signedOut.Message));
    }

    [Fact]
    public async Task Offline_nothing_is_sent()
    {
        var api = new PushApi(_ => PushApi.Answer(SyncOutcome.Created, 1));
        // Headless.Online is static; the finally puts it back so later tests do not run offline.
        Headless.Online = false;
        try
        {
            var result = await new CaptureSender(api).SendShopAsync(Shop, "the shop");
            Assert.Equal(CaptureDispatch.NotSent, result.Dispatch);
            // Offline, the sender returns without posting anything at all.
            Assert.Empty(api.Posted);
        }
        finally { Headless.Online = true; }
    }

    [Fact]
    public async Task A_drop_goes_as_one_update_with_a_payment_per_mode_and_refreshes_the_round()
    {
        var reference = new HeldReference();
        var api = new PushApi(_ => PushApi.Answer(SyncOutcome.Updated, 7));
        var service = new DeliveryCaptureService(reference, new CaptureSender(api));
        var returnRef = Guid.NewGuid();

        // PartlyDelivered goes up as PartiallyDelivered; the two entries (300 cash, 120 bank
        // transfer) must become two payments on one delivery update.
        var result = await service.CompleteAsync(7, DeliveryStatus.PartlyDelivered,
            [new PaymentEntry(PaymentMode.Cash, 300m, null), new PaymentEntry(PaymentMode.BankTransfer, 120m, "UTR9")],
            null, [new SyncDeliveryReturnLineDto(11, 2m, 3, true)], returnRef);

        var update = Assert.Single(((SyncPushRequest)Assert.Single(api.Posted)).Deliveries);
        Assert.True(result.IsSafe);
        // A successful update invalidates the held reference exactly once, so the round is
        // re-read.
        Assert.Equal(1, reference.Invalidated);
        Assert.Equal((7, DeliveryStatus.PartiallyDelivered, returnRef), (update.DeliveryId, update.Status, update.ReturnClientRefId));
        Assert.NotNull(update.DeliveredAt);
        // BankTransfer is sent as Online, and the transfer keeps its reference.
        Assert.Equal([(PaymentMode.Cash, 300m, null), (PaymentMode.Online, 120m, "UTR9")],
            update.Payments.Select(p => (p.Mode, p.Amount, p.ReferenceNumber)));
        Assert.Equal(11, Assert.Single(update.ReturnedLines!).FieldOrderItemId);
    }

    [Fact]
    public async Task A_failed_drop_has_no_delivery_time_and_a_refused_one_leaves_the_round_alone()
    {
        var reference = new HeldReference();
        var api = new PushApi(_ => PushApi.Answer(SyncOutcome.Rejected, message: "This drop is already closed."));

        var result = await new DeliveryCaptureService(reference, new CaptureSender(api))
            .CompleteAsync(7, DeliveryStatus.Failed, [], "Shop closed");

        var update = Assert.Single(((SyncPushRequest)Assert.Single(api.Posted)).Deliveries);
        Assert.Equal((CaptureDispatch.Refused, "This drop is already closed."), (result.Dispatch, result.Message));
        // A failed drop carries no delivery time, and its reason travels as FailureReason.
        Assert.Null(update.DeliveredAt);
        Assert.Equal("Shop closed", update.FailureReason);
        // A refused update leaves the cached round as it was.
        Assert.Equal(0, reference.Invalidated);
    }

    [Fact]
    public async Task The_round_is_the_days_drops()
    {
        var reference = new HeldReference();
        reference.Deliveries.AddRange([
            new CachedDelivery { Id = 1, ScheduledDate = new DateTime(2026, 4, 2, 0, 0, 0) },
            new CachedDelivery { Id = 2, ScheduledDate = new DateTime(2026, 4, 3, 0, 0, 0) }]);

        // The reply function returns null: reading the round must not depend on the push API.
        var round = await new DeliveryCaptureService(reference, new CaptureSender(new PushApi(_ => null)))
            .GetForDateAsync(new DateTime(2026, 4, 2));

        // Of the two cached drops on consecutive days, only the one on the asked date comes back.
        Assert.Equal([1], round.Select(d => d.Id));
    }
}
