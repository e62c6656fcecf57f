/*
 * Declares tenant administration: create, update, branding and WhatsApp settings, suspend and
 * activate. Creation, suspension and activation also take the acting super-admin's id, and no
 * method takes a CancellationToken.
 */
using SalesPortal.Core.Entities;

namespace SalesPortal.Core.Interfaces;

public interface ITenantService
{
    Task<Tenant> CreateTenantAsync(CreateTenantRequest request, int superAdminId);
    Task<Tenant> UpdateTenantAsync(int tenantId, UpdateTenantRequest request);
    Task UpdateBrandingAsync(int tenantId, UpdateBrandingRequest request);
    Task UpdateWhatsAppConfigAsync(int tenantId, UpdateWhatsAppConfigRequest request);
    Task SuspendTenantAsync(int tenantId, int superAdminId);
    Task ActivateTenantAsync(int tenantId, int superAdminId);
}
