/*
 * Immutable records that carry flow data: a synced flow's summary, and one captured customer
 * submission with its field values and source.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record FlowSummaryDto(
    string FlowId,
    string Name,
    string Status,
    DateTime SyncedAt);

/// <summary>
/// The trailing parameters default to null, so callers may leave out the message, delivery and
/// response details.
/// </summary>
public record CapturedSubmission(
    string CustomerWaId,
    string? CustomerName,
    IReadOnlyDictionary<string, string> Fields,
    DateTime SubmittedAt,
    FlowSubmissionSource Source,
    string? Wamid = null,
    Guid? EvveriaSubmissionId = null,
    string? DeliveryId = null,
    string? FlowName = null,
    string? ResponseJson = null);
