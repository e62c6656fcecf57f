using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The accounting-hub pipeline: preview/commit for inbound imports,
/// export for outbound files.
/// </summary>
public interface IAccountingImportExportService
{
    Task<ImportPreviewDto> PreviewImportAsync(int tenantId, AccountingEntityType entityType, Stream file, string fileName);
    Task<ImportCommitResult> CommitImportAsync(int tenantId, int userId, string token);
    Task<AccountingExportFile> ExportAsync(int tenantId, AccountingEntityType entityType, AccountingFileFormat format, bool changedOnly);
}
