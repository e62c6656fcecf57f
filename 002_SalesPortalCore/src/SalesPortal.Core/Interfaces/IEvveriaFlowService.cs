using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// The Flow half — list the connection's forms, and send one to a WhatsApp number.
/// </summary>
public interface IEvveriaFlowService
{
    /// <summary>Every form the project has, with the fields each one sends.</summary>
    Task<IReadOnlyList<FlowSummaryDto>> ListFlowsAsync(int tenantId, CancellationToken ct = default);

    /// <summary>
    /// Sends the form of the given kind to <paramref name="toWaId"/>.
    /// </summary>
    Task<string> SendFlowAsync(int tenantId, string toWaId, FlowKind kind, CancellationToken ct = default);

    /// <summary>
    /// Confirms one submission processed. A failure returns <c>false</c> and leaves the portal status authoritative.
    /// </summary>
    Task<bool> AckProcessedAsync(int tenantId, Guid evveriaSubmissionId, FlowSubmissionStatus status, CancellationToken ct = default);
}
