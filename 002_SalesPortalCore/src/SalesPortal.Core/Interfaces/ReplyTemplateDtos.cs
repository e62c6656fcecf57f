/*
 * Template read model, plus a create-or-update request that carries no Id.
 */
namespace SalesPortal.Core.Interfaces;

public record ReplyTemplateDto(int Id, string Name, string Subject, string BodyText, bool IsActive);
public record UpsertReplyTemplateRequest(string Name, string Subject, string BodyText, bool IsActive);
