/*
 * Loads one shop's balance, open invoices and write-off history from the API and lets the user
 * write off the whole balance or one invoice, reverse a write-off, or go on to record a payment.
 * Navigation sets ShopId and ShopName through ApplyQueryAttributes, and LoadAsync does nothing
 * until ShopId is positive. Both settle commands go through SettleAsync, which prompts for an
 * amount and a reason, posts, then reloads; ReverseAsync also reloads after posting. The computed
 * properties have no storage, so their change notifications are raised by hand from the partial
 * change hooks and RaiseListProperties.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One shop's account: the balance, every invoice still open, and what has been written off before.
/// Offers writing off the whole balance or a single invoice, reversing a write-off, and recording
/// a payment for the shop.
/// </summary>
public partial class ShopSettleViewModel : ObservableObject, IQueryAttributable
{
    /// <summary>
    /// Every read and write in this view model goes through this service.
    /// </summary>
    private readonly IApiService _api;

    /// <summary>
    /// Stays 0 until navigation supplies a parseable id, and both LoadAsync and RecordPaymentAsync
    /// return early while it is 0 or below.
    /// </summary>
    [ObservableProperty] private int _shopId;
    [ObservableProperty] private string _shopName = "";
    [ObservableProperty] private bool _isBusy;
    /// <summary>
    /// Cleared by a successful load; otherwise holds the last error or the server's result text.
    /// </summary>
    [ObservableProperty] private string? _message;

    /// <summary>What the shop still owes.</summary>
    [ObservableProperty] private decimal _outstanding;

    [ObservableProperty] private decimal? _creditLimit;
    /// <summary>
    /// Copied from the server's balance rather than computed from Outstanding and CreditLimit here.
    /// </summary>
    [ObservableProperty] private bool _isOverCreditLimit;

    public ShopSettleViewModel(IApiService api)
    {
        _api = api;
    }

    public ObservableCollection<OpenInvoiceRow> OpenInvoices { get; } = new();
    public ObservableCollection<WriteOffRow> WriteOffs { get; } = new();

    public bool HasOutstanding => Outstanding > 0;
    /// <summary>
    /// Formatted with the current culture, for example 1234.5 shows as ₹1,234.50 where commas group
    /// thousands.
    /// </summary>
    public string OutstandingLabel => $"₹{Outstanding:N2}";
    /// <summary>
    /// ObservableCollection changes do not notify this property, so RaiseListProperties raises it
    /// after each reload.
    /// </summary>
    public bool HasOpenInvoices => OpenInvoices.Count > 0;

    public bool HasWriteOffs => WriteOffs.Count > 0;

    /// <summary>
    /// What has been written off against this shop and not reversed.
    /// </summary>
    public decimal AlreadyWrittenOff => WriteOffs.Where(w => !w.IsReversed).Sum(w => w.Amount);

    /// <summary>
    /// AlreadyWrittenOff is recomputed on every read: write-offs of 500 and 200, with the 200
    /// reversed, give 500.
    /// </summary>
    public bool HasAlreadyWrittenOff => AlreadyWrittenOff > 0;
    public string AlreadyWrittenOffLabel => $"₹{AlreadyWrittenOff:N2} has already been written off here";

    /// <summary>
    /// N0 rounds to whole rupees, and a null limit gives an empty label.
    /// </summary>
    public string CreditLimitLabel => CreditLimit is { } l ? $"Credit limit ₹{l:N0}" : "";
    public bool HasCreditLimit => CreditLimit is not null;

    /// <summary>
    /// Runs only when the Outstanding setter sees a different value, so both dependent properties
    /// refresh together.
    /// </summary>
    partial void OnOutstandingChanged(decimal value)
    {
        OnPropertyChanged(nameof(HasOutstanding));
        OnPropertyChanged(nameof(OutstandingLabel));
    }

    /// <summary>
    /// HasCreditLimit depends on CreditLimit as well, so it is refreshed here too.
    /// </summary>
    partial void OnCreditLimitChanged(decimal? value)
    {
        OnPropertyChanged(nameof(CreditLimitLabel));
        OnPropertyChanged("HasCreditLimit");
    }

    /// <summary>Shop Ledger passes shopId/shopName.</summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The value is parsed from its string form, so a string or a boxed int both work; anything
        // unparseable leaves ShopId unchanged.
        if (query.TryGetValue("shopId", out var id) && int.TryParse(id?.ToString(), out var i))
            ShopId = i;
        // The name is unescaped because it arrives percent-encoded in the query, the same way
        // RecordPaymentAsync encodes it.
        if (query.TryGetValue("shopName", out var n))
            ShopName = Uri.UnescapeDataString(n?.ToString() ?? "");
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        if (ShopId <= 0) return;
        IsBusy = true;
        try
        {
            // The three requests run one after another, and a failure in any of them skips the UI
            // update, so the previous data stays on screen.
            var balance = await _api.GetAsync<BalanceDto>($"field/ledger/shops/{ShopId}");
            // A null list from the API is treated as empty, so the collections are still cleared.
            var invoices = await _api.GetAsync<List<OpenInvoiceDto>>($"field/ledger/shops/{ShopId}/open-invoices")
                           ?? new List<OpenInvoiceDto>();
            var offs = await _api.GetAsync<List<WriteOffDto>>($"field/ledger/write-offs?shopId={ShopId}")
                       ?? new List<WriteOffDto>();

            // Collection changes and bound properties drive the UI, so they are applied on the
            // main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (balance is not null)
                {
                    Outstanding = balance.Outstanding;
                    CreditLimit = balance.CreditLimit;
                    IsOverCreditLimit = balance.IsOverCreditLimit;
                    // A name passed in by navigation is kept; the server's name only fills in a
                    // blank one.
                    if (string.IsNullOrWhiteSpace(ShopName)) ShopName = balance.ShopName;
                }

                OpenInvoices.Clear();
                foreach (var i in invoices)
                    OpenInvoices.Add(new OpenInvoiceRow
                    {
                        LedgerEntryId = i.LedgerEntryId, EntryDate = i.EntryDate,
                        InvoicedAmount = i.InvoicedAmount, Outstanding = i.Outstanding, AgeDays = i.AgeDays,
                        DeliveryId = i.DeliveryId, BillNumber = i.BillNumber, OrderNumber = i.OrderNumber,
                    });

                WriteOffs.Clear();
                foreach (var w in offs)
                    WriteOffs.Add(new WriteOffRow
                    {
                        Id = w.Id, Amount = w.Amount, WrittenOffAt = w.WrittenOffAt, Reason = w.Reason,
                        DeliveryId = w.DeliveryId, BillNumber = w.BillNumber,
                        WrittenOffByName = w.WrittenOffByName,
                        IsReversed = w.IsReversed, ReversedAt = w.ReversedAt,
                        ReversedByName = w.ReversedByName, ReversalReason = w.ReversalReason,
                    });

                // Raised after both lists are rebuilt, because AlreadyWrittenOff and its label
                // read the new WriteOffs.
                RaiseListProperties();
                Message = null;
            });
        }
        catch (Exception ex)
        {
            Message = "Could not load the account: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void RaiseListProperties()
    {
        OnPropertyChanged(nameof(HasOpenInvoices));
        OnPropertyChanged(nameof(HasWriteOffs));
        OnPropertyChanged(nameof(AlreadyWrittenOff));
        OnPropertyChanged(nameof(HasAlreadyWrittenOff));
        OnPropertyChanged(nameof(AlreadyWrittenOffLabel));
    }

    /// <summary>
    /// Writes the shop's whole remaining balance off.
    /// </summary>
    [RelayCommand]
    private async Task SettleBalanceAsync()
    {
        if (Outstanding <= 0) { Message = "There is nothing outstanding to write off."; return; }
        // A null delivery id marks the write-off as covering the balance rather than one invoice.
        await SettleAsync(Outstanding, null,
            $"Write off ₹{Outstanding:N2}?",
            $"{ShopName}'s whole balance stops showing. It stays on the statement and can be reversed, but nobody will be chasing it.");
    }

    /// <summary>Settles one invoice, for when only part of the outstanding is written off.</summary>
    [RelayCommand]
    private async Task SettleInvoiceAsync(OpenInvoiceRow row)
    {
        // A null row, or one that cannot be settled on its own, is ignored without a message.
        if (row is null || !row.CanSettleAlone) return;
        await SettleAsync(row.Outstanding, row.DeliveryId,
            $"Write off ₹{row.Outstanding:N2} on {row.Label}?",
            $"Invoiced ₹{row.InvoicedAmount:N2}, received ₹{row.Received:N2}. The difference "
            + "stops showing against this shop.");
    }

    /// <summary>
    /// The suggested amount is both the prefilled value and the upper limit for what may be written
    /// off.
    /// </summary>
    private async Task SettleAsync(decimal suggested, int? deliveryId, string title, string body)
    {
        if (Shell.Current is null) return;

        var entered = await Shell.Current.DisplayPromptAsync(
            title,
            body + "\n\nHow much is being written off?",
            "Next", "Cancel",
            maxLength: 14,
            keyboard: Keyboard.Numeric, initialValue: suggested.ToString("0.00"));
        // Cancel returns null, which ends the flow without a message.
        if (entered is null) return;

        // Parsing uses the current culture, and zero or negative amounts are rejected.
        if (!decimal.TryParse(entered, out var amount) || amount <= 0)
        {
            Message = "That is not an amount that can be written off.";
            return;
        }
        // With 1200 suggested, 1500 is refused but 800 goes through as a partial write-off.
        if (amount > suggested)
        {
            Message = $"Only ₹{suggested:N2} is available to write off here.";
            return;
        }

        // The reason has no default and cannot be empty.
        var reason = await Shell.Current.DisplayPromptAsync(
            "Why?",
            "A forgiven balance with no reason on it cannot be told apart from a mistake when somebody "
            + "reviews it.",
            "Write it off", "Cancel",
            placeholder: "Short payment accepted / shop closed / rounding",
            maxLength: 500);
        // Cancel exits quietly, but a blank or whitespace reason shows a message instead.
        if (reason is null) return;
        if (string.IsNullOrWhiteSpace(reason)) { Message = "Nothing was written off — a reason is needed."; return; }

        IsBusy = true;
        try
        {
            // The anonymous object's property names form the request body, and the reason is
            // trimmed before it is sent.
            var result = await _api.PostAsync<SettleResultDto>("field/ledger/write-offs", new
            {
                shopId = ShopId,
                amount,
                reason = reason.Trim(),
                deliveryId,
            });

            // The reload comes before Message is set, because a successful LoadAsync clears
            // Message.
            await LoadAsync();
            Message = result?.Message ?? "Written off.";
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Puts a write-off back, for example when a shop pays an amount that was already forgiven.
    /// </summary>
    [RelayCommand]
    private async Task ReverseAsync(WriteOffRow row)
    {
        // Only rows that allow reversal proceed, and nothing happens without a Shell to prompt
        // from.
        if (row is null || !row.CanReverse || Shell.Current is null) return;

        var reason = await Shell.Current.DisplayPromptAsync(
            $"Put {row.AmountLabel} back?",
            "The reversal appears on the shop's statement next to the write-off it undoes, and "
            + "\"why is there a write-off and an equal reversal on my account\" is the first thing a "
            + "shopkeeper asks about it.",
            "Put the debt back", "Leave it",
            placeholder: "Shopkeeper paid after all",
            maxLength: 500);
        if (reason is null) return;
        if (string.IsNullOrWhiteSpace(reason)) { Message = "Nothing was reversed — a reason is needed."; return; }

        IsBusy = true;
        try
        {
            var result = await _api.PostAsync<SettleResultDto>(
                $"field/ledger/write-offs/{row.Id}/reverse",
                new { reason = reason.Trim() });
            // The reload comes first for the same reason as in SettleAsync, so the result message
            // survives it.
            await LoadAsync();
            Message = result?.Message ?? "Write-off reversed.";
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Opens Record Payment with this shop already set.
    /// </summary>
    [RelayCommand]
    private async Task RecordPaymentAsync()
    {
        if (ShopId <= 0 || Shell.Current is null) return;
        // The name is escaped so that spaces or an ampersand in it cannot break the query string.
        await Shell.Current.GoToAsync(
            $"shoppayment?shopId={ShopId}&shopName={Uri.EscapeDataString(ShopName)}");
    }

    // ---------------------------------------------------------------------------------------------
    // Wire shapes.
    // ---------------------------------------------------------------------------------------------

    private record BalanceDto(
        int ShopId, string ShopName, string? OwnerName, string? Phone,
        decimal Outstanding, decimal? CreditLimit, bool IsOverCreditLimit,
        DateTime? OldestUnpaidDate, object? Ageing);

    /// <summary>
    /// Notes is received but not copied into OpenInvoiceRow.
    /// </summary>
    private record OpenInvoiceDto(
        int LedgerEntryId, DateTime EntryDate, decimal InvoicedAmount, decimal Outstanding,
        int AgeDays, int? DeliveryId, string? BillNumber, string? OrderNumber, string? Notes);

    private record WriteOffDto(
        int Id, int ShopId, string ShopName, decimal Amount, DateTime WrittenOffAt, string Reason,
        int? DeliveryId, string? BillNumber, string? WrittenOffByName,
        bool IsReversed, DateTime? ReversedAt, string? ReversedByName, string? ReversalReason);

    /// <summary>
    /// Only Message is read from this result.
    /// </summary>
    private record SettleResultDto(
        bool Success, string Message, WriteOffOutcomeDto Outcome,
        int? WriteOffId, decimal? OutstandingAfter);

    /// <summary>
    /// None of these values are checked here; failures reach the user only through the result
    /// Message or an exception.
    /// </summary>
    private enum WriteOffOutcomeDto
    { Ok, NotFound, InvalidAmount, ExceedsOutstanding, ReasonRequired, InvoiceNotFound, AlreadyReversed }
}
