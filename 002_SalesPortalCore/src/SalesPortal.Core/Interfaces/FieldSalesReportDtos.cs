namespace SalesPortal.Core.Interfaces;

/// <summary>One bucket of the report — a manager's roster, a salesman, or a day.</summary>
public record CountByLabel(string Label, int New, int Processed, int Rejected);

/// <summary>
/// One shape for the three status counts, shared by the report totals and the queue counts that
/// CountsAsync returns.
/// </summary>
public record FlowQueueCountsDto(int New, int Processed, int Rejected);

/// <summary>
/// Each list splits the same counts by a different grouping.
/// </summary>
public record FieldSalesReportDto(
    FlowQueueCountsDto Totals,
    IReadOnlyList<CountByLabel> ByManager,
    IReadOnlyList<CountByLabel> BySalesman,
    IReadOnlyList<CountByLabel> ByDay);

/// <summary>Request to approve or reject one submission.</summary>
public record ProcessSubmissionRequest(
    bool Approve,
    IReadOnlyDictionary<string, string>? Fields,
    string? Notes);
