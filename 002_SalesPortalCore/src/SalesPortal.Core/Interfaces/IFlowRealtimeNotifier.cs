namespace SalesPortal.Core.Interfaces;

public interface IFlowRealtimeNotifier
{
    Task NotifyNewSubmissionAsync(int tenantId, FlowSubmissionListItemDto submission);
    /// <summary>
    /// Sends only the submission id and its new status, not the full list item that
    /// NotifyNewSubmissionAsync carries.
    /// </summary>
    Task NotifySubmissionProcessedAsync(int tenantId, int submissionId, SalesPortal.Core.Enums.FlowSubmissionStatus status);

    /// <summary>A field-sales event another open session needs — <c>ShopVerified</c>, <c>CartOrderCaptured</c>, or a
    /// location update. The payload goes out as-is; <c>eventName</c> is both the frontend code constant and the envelope.</summary>
    Task NotifyFieldEventAsync(int tenantId, string eventName, object payload);
}
