/*
 * Immutable records shape inbox messages for callers: a summary row for lists and a detail view.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record InboxMessageDto(
    int Id, string FromName, string FromAddress, string Subject, DateTime ReceivedAt, string Snippet,
    InboxMessageStatus Status, int? SourceUserId, int? RepliedByUserId, DateTime? RepliedAt);

/// <summary>
/// Holds the full body text and any sent reply body where the summary row has only a snippet.
/// </summary>
public record InboxMessageDetailDto(
    int Id, string FromName, string FromAddress, string Subject, DateTime ReceivedAt, string BodyText,
    InboxMessageStatus Status, string? SentReplyBody, DateTime? RepliedAt);
