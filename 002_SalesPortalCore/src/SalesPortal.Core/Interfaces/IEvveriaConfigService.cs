namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Reads/writes the per-tenant Evveria (<c>evveria_configurations</c>) connection — the base URL, API key,
/// and project id the Evveria mobile-login session, the Flow templates, and the submission pull all read.
/// <para><c>sla_minutes</c> is written by <see cref="UpdateSlaAsync"/>, not by <see cref="UpdateAsync"/>; it belongs
/// with the other field settings (<c>IFieldAdminService.GetFieldSettingsAsync</c>).</para>
/// </summary>
public interface IEvveriaConfigService
{
    /// <summary>The tenant's singular connection.</summary>
    Task<EvveriaConfigDto> GetAsync(int tenantId);

    /// <summary>Upserts the tenant's connection.</summary>
    Task UpdateAsync(int tenantId, UpdateEvveriaConfigRequest request);

    /// <summary>Writes only <c>sla_minutes</c> — a positive integer, or <c>NULL</c> to disable the clock.</summary>
    Task UpdateSlaAsync(int tenantId, int? slaMinutes);
}
