/*
 * Request record carrying AI settings: enabled flag, API key and model name.
 */
namespace SalesPortal.Core.Interfaces;

public record UpdateAiConfigRequest(bool IsEnabled, string ApiKey, string Model);
