/*
 * Immutable records for inbox mail settings: a read view, an update request, a connection-test
 * request and its result.
 */
using SalesPortal.Core.Models;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The password shows only as HasPassword, and Keywords defaults to Constants.DefaultInboxKeywords.
/// </summary>
public record InboxConfigDto(
    bool IsEnabled, string Host, int Port, bool UseSsl,
    string Username, bool HasPassword, string MailboxFolder,
    int PollIntervalMinutes, DateTime? LastSyncedAt,
    string Keywords = Constants.DefaultInboxKeywords,
    int RetentionDays = 0);

/// <summary>
/// Unlike the read view, Host, Username, Password and Keywords may be null here.
/// </summary>
public record UpdateInboxConfigRequest(
    bool IsEnabled, string? Host, int Port, bool UseSsl,
    string? Username, string? Password, string MailboxFolder, int PollIntervalMinutes,
    string? Keywords = null, int RetentionDays = 0);

public record TestInboxConnectionRequest(
    string Host, int Port, bool UseSsl, string Username, string Password, string MailboxFolder);

public record InboxTestResultDto(bool Success, string? Message);
