/*
 * Shows a shop's outstanding balance and its receipts, records a new payment, and reverses earlier
 * receipts. Navigation sets ShopId, which starts LoadAsync. LoadAsync fetches the balance and
 * receipts, then updates the bound properties on the main thread, and a semaphore lets only one
 * load run at a time. SaveAsync posts a payment, clears the form, reloads and builds a message.
 * ReverseAsync asks for a reason, posts a void and reloads. DeliveryId decides whether a payment
 * is tied to one delivery or to the shop's whole account.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Money received from a shop, against its ledger. <see cref="ShopId"/>, <see cref="ShopName"/> and
/// <see cref="DeliveryId"/> are filled in by navigation's query parameters.</summary>
[QueryProperty(nameof(ShopId), "shopId")]
[QueryProperty(nameof(ShopName), "shopName")]
[QueryProperty(nameof(DeliveryId), "deliveryId")]
public partial class ShopPaymentViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private int _shopId;

    [ObservableProperty]
    private string _shopName;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private decimal _outstanding;

    [ObservableProperty]
    private bool _hasNoReceipts;

    [ObservableProperty]
    private int _deliveryId;

    /// <summary>
    /// Reset to zero after a save; LoadAsync fills it with the outstanding balance only while it is
    /// zero, so a typed amount is never overwritten.
    /// </summary>
    [ObservableProperty]
    private decimal _amount;

    /// <summary>
    /// Position in both ModeNames and Modes; SaveAsync maps it to the enum value.
    /// </summary>
    [ObservableProperty]
    private int _selectedModeIndex;

    [ObservableProperty]
    private DateTime _receivedOn;

    [ObservableProperty]
    private string? _referenceNumber;

    [ObservableProperty]
    private string? _notes;

    // Indices into the Picker, not the enum — adding a mode is then a one-line change.
    private static readonly PaymentMode[] Modes =
        [PaymentMode.Cash, PaymentMode.Upi, PaymentMode.BankTransfer, PaymentMode.Cheque];

    public ShopPaymentViewModel(IApiService api)
    {
        _api = api;
        _shopName = "";
        // Starts true so the empty state shows until the first load reports receipts.
        _hasNoReceipts = true;
        _receivedOn = Ist.Today;
        // Order must match Modes, because SelectedModeIndex indexes both: index 1 shows UPI and
        // sends PaymentMode.Upi.
        ModeNames = ["Cash", "UPI", "Bank / online", "Cheque"];
        Receipts = [];
    }

    public ObservableCollection<string> ModeNames { get; }
    public ObservableCollection<ReceiptRow> Receipts { get; }

    /// <summary>The latest date the picker allows, so no receipt is dated in the future.</summary>
    public DateTime MaximumDate => Ist.Today;

    /// <summary>
    /// Zero or a negative value means the payment applies to the shop's account rather than to one
    /// delivery.
    /// </summary>
    public bool IsAgainstDelivery => DeliveryId > 0;

    public string ScopeLabel => IsAgainstDelivery
        ? "Recorded against this delivery"
        : "Recorded against the shop's account. It settles the oldest bills first.";

    public bool HasOutstanding => Outstanding > 0;
    public string OutstandingLabel => $"{Outstanding:N2} outstanding on the account";

    // Loads must not interleave.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// The load is not awaited; LoadAsync catches its own errors into Message and returns at once
    /// for an id of zero or less.
    /// </summary>
    partial void OnShopIdChanged(int value) => _ = LoadAsync();

    /// <summary>
    /// Computed properties raise no change notice of their own, so bindings on them are refreshed
    /// here.
    /// </summary>
    partial void OnOutstandingChanged(decimal value)
    {
        OnPropertyChanged(nameof(HasOutstanding));
        OnPropertyChanged(nameof(OutstandingLabel));
    }

    partial void OnDeliveryIdChanged(int value)
    {
        OnPropertyChanged(nameof(IsAgainstDelivery));
        OnPropertyChanged(nameof(ScopeLabel));
    }

    /// <summary>Loads the shop's balance and receipts. Also runs whenever the shop id arrives.</summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        // Checked before taking the gate, so an unset shop never waits on or holds it.
        if (ShopId <= 0)
        {
            return;
        }

        // A second call waits until the first finishes, so two loads never clear and refill
        // Receipts at the same time.
        await _gate.WaitAsync();
        IsBusy = true;
        try
        {
            var balance = await _api.GetAsync<BalanceDto>($"field/ledger/shops/{ShopId}");
            // A null response is treated as no receipts.
            var receipts = await _api.GetAsync<List<ReceiptDto>>($"field/ledger/shops/{ShopId}/payments") ?? [];
            var rows = receipts.Select(r => new ReceiptRow
            {
                Id = r.Id,
                Mode = r.Mode,
                Amount = r.Amount,
                ReceivedAt = r.ReceivedAt,
                ReferenceNumber = r.ReferenceNumber,
                BillNumber = r.BillNumber,
                Notes = r.Notes,
                ReceivedByName = r.ReceivedByName,
                IsVoided = r.IsVoided,
                VoidedByName = r.VoidedByName,
                VoidReason = r.VoidReason
            }).ToList();

            // The collection and bound properties are changed on the UI thread, because the awaits
            // above may resume on another thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // A name passed in by navigation is kept; the server's name fills it only when it
                // is blank.
                if (string.IsNullOrWhiteSpace(ShopName) && balance is not null)
                {
                    ShopName = balance.ShopName;
                }

                // A missing balance shows as zero outstanding.
                Outstanding = balance?.Outstanding ?? 0m;
                Receipts.Clear();
                foreach (var r in rows)
                {
                    Receipts.Add(r);
                }
                HasNoReceipts = Receipts.Count == 0;

                // Pre-fill the amount with what is owed, because that is what is usually received.
                if (Amount == 0m && Outstanding > 0m)
                {
                    Amount = Outstanding;
                }
            });
        }
        catch (Exception ex)
        {
            Message = "Could not load the account: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            // Released in finally, so a failed load does not block later loads.
            _gate.Release();
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (ShopId <= 0)
        {
            return;
        }
        if (Amount <= 0m)
        {
            Message = "Enter what was received.";
            return;
        }

        // An index outside 0 to 3, such as -1 with nothing picked, falls back to Cash; index 2
        // sends BankTransfer.
        var mode = SelectedModeIndex is >= 0 and < 4 ? Modes[SelectedModeIndex] : PaymentMode.Cash;

        IsBusy = true;
        Message = null;
        try
        {
            // Only the date of ReceivedOn is sent. A blank reference or blank notes go as null,
            // others are trimmed, and deliveryId goes as null when it is zero or less.
            await _api.PostAsync<object>("field/ledger/payments", new
            {
                shopId = ShopId,
                mode,
                amount = Amount,
                receivedAt = ReceivedOn.Date,
                referenceNumber = string.IsNullOrWhiteSpace(ReferenceNumber) ? null : ReferenceNumber.Trim(),
                deliveryId = DeliveryId > 0 ? DeliveryId : (int?)null,
                notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim()
            });

            // Captured before Amount is cleared, so the message can still show it.
            var recorded = Amount;
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Amount = 0m;
                ReferenceNumber = null;
                Notes = null;
            });
            // Amount is now zero, so this reload pre-fills it with the new outstanding balance.
            await LoadAsync();
            // Message was cleared before the post, so a non-null value here is a load error, which
            // is kept after the note. For example, if 500 is recorded and the reload reports 700,
            // it reads "Recorded 500.00. The shop's balance is now 700.00."
            Message = Message is null
                ? $"Recorded {recorded:N2}. The shop's balance is now {Outstanding:N2}."
                : $"Recorded {recorded:N2}. {Message}";
        }
        catch (Exception ex)
        {
            // This method does not take the load gate, so a failed post only sets the message and
            // clears IsBusy.
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ReverseAsync(ReceiptRow? row)
    {
        // A receipt that is already voided is never reversed again, and the prompt needs Shell.
        if (row is null || Shell.Current is null || row.IsVoided)
        {
            return;
        }

        var reason = await Shell.Current.DisplayPromptAsync(
            "Reverse this receipt",
            $"{row.ModeLabel} {row.AmountLabel} on {Ist.ToIst(row.ReceivedAt):dd MMM yyyy}. Why is it being reversed?",
            "Reverse", "Keep it", maxLength: 500);
        // Cancelling returns null and a blank answer is rejected, so in both cases nothing is
        // posted.
        if (string.IsNullOrWhiteSpace(reason))
        {
            return;
        }

        IsBusy = true;
        try
        {
            await _api.PostAsync<object>($"field/ledger/payments/{row.Id}/void", new { reason = reason.Trim() });
            await LoadAsync();
            Message = "Receipt reversed. Both entries stay on the shop's statement.";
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

    /// <summary>What a receipt looks like.</summary>
    private record ReceiptDto(
        int Id, int ShopId, string ShopName, PaymentMode Mode, decimal Amount, DateTime ReceivedAt,
        string? ReferenceNumber, int? DeliveryId, string? BillNumber, string? Notes, string? ReceivedByName,
        bool IsVoided, DateTime? VoidedAt, string? VoidedByName, string? VoidReason);

    /// <summary>
    /// Only ShopName and Outstanding are read from it here.
    /// </summary>
    private record BalanceDto(
        int ShopId, string ShopName, string? OwnerName, string? Phone,
        decimal Outstanding, decimal? CreditLimit, bool IsOverCreditLimit, DateTime? OldestUnpaidDate);
}
