/*
 * Immutable record of AI settings, where the API key appears only as a presence flag.
 */
namespace SalesPortal.Core.Interfaces;

public record AiConfigDto(bool IsEnabled, bool HasApiKey, string Model);
