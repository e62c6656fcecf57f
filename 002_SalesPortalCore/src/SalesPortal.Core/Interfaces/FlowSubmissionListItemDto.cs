/*
 * Immutable, condensed form of a flow submission: a Summary string replaces the Fields map, and
 * source and processing details are left out.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record FlowSubmissionListItemDto(
    int Id,
    FlowKind Kind,
    string FlowName,
    string CustomerWaId,
    string? CustomerName,
    string SalesmanName,
    string Summary,
    FlowSubmissionStatus Status,
    DateTime SubmittedAt,
    int? AssignedUserId,
    string? AssignedUserName);
