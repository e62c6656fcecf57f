/*
 * Immutable record holding one flow submission in full, including its read-only string-to-string
 * Fields map, status, source and timestamps. Its processing and assignment members are nullable,
 * so each may be absent.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record FlowSubmissionDto(
    int Id,
    FlowKind Kind,
    string FlowName,
    string CustomerWaId,
    string? CustomerName,
    string SalesmanName,
    IReadOnlyDictionary<string, string> Fields,
    FlowSubmissionStatus Status,
    FlowSubmissionSource Source,
    DateTime SubmittedAt,
    int? ProcessedByUserId,
    DateTime? ProcessedAt,
    string? ProcessingNotes,
    int? AssignedUserId,
    string? AssignedUserName);
