namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Per-tenant accounting-hub settings — which provider they run and
/// which import/export formats the UI should default to.
/// </summary>
public interface IAccountingConfigService
{
    Task<AccountingConfigDto> GetAsync(int tenantId);
    Task UpdateAsync(int tenantId, UpdateAccountingConfigRequest request);
}
