namespace SalesPortal.Core.DTOs;

/// <summary>The outcome of an offline batch push (IOfflineSyncService).</summary>
public record OfflineSyncResultDto;
