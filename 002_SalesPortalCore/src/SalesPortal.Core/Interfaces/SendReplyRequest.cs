/*
 * Holds an outgoing reply's To, Cc and Bcc addresses, subject, body and optional attachments.
 */
namespace SalesPortal.Core.Interfaces;

/// <summary>
/// File content travels base64-encoded, alongside its file name and content type.
/// </summary>
public record ReplyAttachment(
    string FileName,
    string ContentType,
    string ContentBase64);

public record SendReplyRequest(
    string To,
    string Cc,
    string Bcc,
    string Subject,
    string Body,
    IReadOnlyList<ReplyAttachment>? Attachments = null);
