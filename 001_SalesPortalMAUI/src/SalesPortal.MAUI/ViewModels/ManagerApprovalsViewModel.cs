/*
 * Loads returns with status 1 from the API, turns them into display rows, and lets a manager
 * approve or reject each one, reloading the list after every successful post. Loads are serialised
 * through a semaphore, so a refresh and a post-action reload never interleave their clear-and-fill
 * of Pending. Approve asks for confirmation and reject asks for a reason before anything is
 * posted. Errors are reported through Message rather than thrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Services;
using System.Collections.ObjectModel;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The manager's list of returns awaiting approval. <c>RaisedAtDelivery</c> returns were already
/// taken off the bill at the door, so approving them credits nothing more.
/// </summary>
public partial class ManagerApprovalsViewModel : ObservableObject
{
    private readonly IApiService _api;
    /// <summary>
    /// Single-slot gate taken by LoadAsync and released in its finally block, so a failed load
    /// cannot leave later loads waiting forever.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;

    public ManagerApprovalsViewModel(IApiService api)
    {
        _api = api;
        Pending = new ObservableCollection<ApprovalRow>();
    }

    public ObservableCollection<ApprovalRow> Pending { get; }

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            // A null response becomes an empty list, so Pending is cleared rather than left
            // showing stale rows.
            var returns = await _api.GetAsync<List<ReturnDto>>("field/returns?status=1") ?? [];
            // The reason label uses the server's name first, then the enum's label, then fixed
            // text. For example, a line of 3 at 40 prints "Rice × 3 @ ₹40.00", because 0.## drops
            // trailing zeros.
            var items = returns.Select(r => new ApprovalRow
            {
                Id = r.Id,
                ShopName = r.ShopName,
                ReasonLabel = r.ReasonName ?? (r.Reason.HasValue ? ReturnReasonLabels.For(r.Reason.Value) : "No reason given"),
                RaisedAtDelivery = r.RaisedAtDelivery,
                TotalAmount = r.TotalAmount,
                ReturnedAt = r.ReturnedAt,
                Notes = r.Notes,
                Lines = r.Items.Select(i => string.IsNullOrEmpty(i.ReasonName)
                    ? $"{i.ProductName} × {i.Quantity:0.##} @ ₹{i.UnitPrice:N2}"
                    : $"{i.ProductName} × {i.Quantity:0.##} @ ₹{i.UnitPrice:N2} — {i.ReasonName}").ToList()
            }).ToList();

            // Rows are built first and Pending is touched only on the main thread, since the
            // collection raises change events to the bound UI.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Pending.Clear();
                foreach (var row in items) Pending.Add(row);
            });
        }
        catch (Exception ex) { Message = "Could not load returns: " + ex.Message; }
        finally { IsBusy = false; IsRefreshing = false; _gate.Release(); }
    }

    [RelayCommand]
    private async Task ApproveAsync(ApprovalRow? row)
    {
        // With no shell to show the dialog, nothing can be confirmed, so nothing is posted.
        if (row is null || Shell.Current is null) return;
        var confirm = await Shell.Current.DisplayAlert(
            "Approve return",
            row.RaisedAtDelivery
                // The line left the bill when the van driver entered it — confirming a second time would be theatre.
                ? "Approve the return from " + row.ShopName + "? It was already taken off the bill at the door, so nothing more is credited."
                : $"Credit ₹{row.TotalAmount:N2} to {row.ShopName}?",
            "Approve", "Cancel");
        if (!confirm) return;
        IsBusy = true;
        try
        {
            // The request is the same for both kinds of return; RaisedAtDelivery changes only the
            // wording.
            await _api.PostAsync<object>($"field/returns/{row.Id}/approve", new { });
            Message = row.RaisedAtDelivery
                ? $"Return #{row.Id} approved."
                : $"Return #{row.Id} approved — ₹{row.TotalAmount:N2} credited.";
            // Reloading afterwards lets the list reflect the server's current set of pending
            // returns.
            await LoadAsync();
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task RejectAsync(ApprovalRow? row)
    {
        if (row is null || Shell.Current is null) return;
        var reason = await Shell.Current.DisplayPromptAsync(
            "Reject return", $"Why is return #{row.Id} being rejected?",
            "Reject", "Cancel", "Reason");
        // Cancel and blank input both stop here, so a rejection is never sent without a reason.
        if (string.IsNullOrWhiteSpace(reason)) return;
        IsBusy = true;
        try
        {
            await _api.PostAsync<object>($"field/returns/{row.Id}/reject", new { Reason = reason });
            Message = $"Return #{row.Id} rejected.";
            await LoadAsync();
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Shape of the returns payload. ReasonName defaults to null and RaisedAtDelivery defaults to
    /// false.
    /// </summary>
    public record ReturnDto(int Id, string ShopName, ReturnReason? Reason, decimal TotalAmount,
        DateTime ReturnedAt, string? Notes, List<ReturnLineDto> Items,
        string? ReasonName = null, bool RaisedAtDelivery = false);
    public record ReturnLineDto(string ProductName, decimal Quantity, decimal UnitPrice, string? ReasonName = null);
}

/// <summary>
/// A flattened, display-ready return whose item lines are already formatted as strings.
/// </summary>
public class ApprovalRow
{
    public int Id { get; init; }
    public string ShopName { get; init; } = "";
    public string ReasonLabel { get; init; } = "";
    public bool RaisedAtDelivery { get; init; }
    public decimal TotalAmount { get; init; }
    public DateTime ReturnedAt { get; init; }
    public string? Notes { get; init; }
    public List<string> Lines { get; init; } = [];

    /// <summary>
    /// Example: label "Damaged", total 1234.5 and raised at the door gives "Damaged · ₹1,234.50 ·
    /// at the door" in a culture that groups thousands with commas.
    /// </summary>
    public string Summary => RaisedAtDelivery
        ? $"{ReasonLabel} · ₹{TotalAmount:N2} · at the door"
        : $"{ReasonLabel} · ₹{TotalAmount:N2}";
    public string LinesText => string.Join("\n", Lines);
}
