/*
 * Carries a drafted reply: subject, body, an AI-generated flag and an optional note.
 */
namespace SalesPortal.Core.Interfaces;

public record ReplyDraftDto(string Subject, string Body, bool AiGenerated, string? Note);
