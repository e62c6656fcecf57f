using SalesPortal.Core.Enums;

namespace SalesPortal.MAUI.ViewModels;

// A detail view's audit-trail line, shaped for display.
public class ShopOrderAuditRow
{
    private readonly ShopOrderDetailViewModel.ShopOrderAuditDto _dto;

    public ShopOrderAuditRow(ShopOrderDetailViewModel.ShopOrderAuditDto dto)
    {
        _dto = dto;
    }

    public string Who => string.IsNullOrWhiteSpace(_dto.ChangedByName) ? "Unknown user" : _dto.ChangedByName!;

    public string When => SalesPortal.Core.Time.Ist.ToIst(_dto.ChangedAt).ToString("dd MMM yyyy, HH:mm");

    // The action together with the order's state at the time of this change.
    public string Context => _dto.Action + " while " + _dto.StatusAtEdit switch
    {
        FieldOrderStatus.Placed => "placed",
        FieldOrderStatus.Approved => "approved",
        FieldOrderStatus.OutForDelivery => "out for delivery",
        FieldOrderStatus.Delivered => "delivered",
        FieldOrderStatus.Cancelled => "cancelled",
        _ => _dto.StatusAtEdit.ToString().ToLowerInvariant(),
    };

    public string Summary => _dto.ChangeSummary;

    public bool HasSummary => !string.IsNullOrWhiteSpace(_dto.ChangeSummary);

    public string? ReasonLabel => string.IsNullOrWhiteSpace(_dto.Reason) ? null : $"“{_dto.Reason}”";

    public bool HasReason => !string.IsNullOrWhiteSpace(_dto.Reason);

    // Surfaces any ledger impact of this change right next to the text summary.
    public string? LedgerLabel => _dto.LedgerAdjustmentAmount switch
    {
        > 0m => $"Shop billed {_dto.LedgerAdjustmentAmount:N2} more",
        < 0m => $"Shop credited {-_dto.LedgerAdjustmentAmount:N2}",
        _ => null,
    };

    public bool HasLedger => LedgerLabel is not null;
}
