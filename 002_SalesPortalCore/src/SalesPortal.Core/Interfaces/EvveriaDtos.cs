namespace SalesPortal.Core.Interfaces;

/// <summary>
/// No API key or secret — HasApiKey/HasSecret flag presence instead.
/// </summary>
public record EvveriaConfigDto(
    Guid? ApiClientId,
    bool HasApiKey,
    bool HasSecret,
    string? ShopRegistrationFlowId,
    string? OrderTakingFlowId,
    string? RegisterKeyword,
    string? OrderKeyword,
    DateTime? LastPulledAt,
    string? NudgeTemplateName,
    string? NudgeLanguage,
    int? SlaMinutes);

/// <summary>
/// ApiKey/InboundForwardSecret are not part of the DTO above.
/// </summary>
public record UpdateEvveriaConfigRequest(
    Guid? ApiClientId,
    string? ApiKey,
    string? InboundForwardSecret,
    string? ShopRegistrationFlowId,
    string? OrderTakingFlowId,
    string? RegisterKeyword,
    string? OrderKeyword,
    string? NudgeTemplateName,
    string? NudgeLanguage);

public record UpdateFieldSalesSlaRequest(int? SlaMinutes);
