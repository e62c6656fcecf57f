using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Networking;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Records the outcome of one drop: what came back off the van, what was collected, and —
/// when it could not be made — why.
/// <para>
/// Payment and the outcome go in together so there is no window for the two to disagree.
/// </para>
/// </summary>
[QueryProperty(nameof(DeliveryId), nameof(DeliveryId))]
public partial class DeliveryDetailViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IDeliveryCaptureService _deliveries;
    private readonly IUpiQrService _upi;
    private readonly IFeatureStateService _features;

    [ObservableProperty]
    private int _deliveryId;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _shopName;

    [ObservableProperty]
    private string? _shopPhone;

    [ObservableProperty]
    private string? _shopAddress;

    [ObservableProperty]
    private string? _billNumber;

    [ObservableProperty]
    private decimal _amountDue;

    [ObservableProperty]
    private decimal _amountCollected;

    [ObservableProperty]
    private bool _isFailing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOtherFailureReason))]
    private string? _selectedFailureReason;

    [ObservableProperty]
    private string? _otherFailureReason;

    [ObservableProperty]
    private bool _hasReturnableLines;

    [ObservableProperty]
    private decimal _cashAmount;

    [ObservableProperty]
    private decimal _upiAmount;

    [ObservableProperty]
    private decimal _onlineAmount;

    [ObservableProperty]
    private decimal _creditAmount;

    [ObservableProperty]
    private string? _onlineReference;

    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private bool _isUpiAvailable;

    [ObservableProperty]
    private ImageSource? _upiQrImage;

    [ObservableProperty]
    private string? _upiHint;

    private Guid _returnClientRefId;

    public DeliveryDetailViewModel(
        IApiService api,
        IDeliveryCaptureService deliveries,
        IUpiQrService upi,
        IFeatureStateService features)
    {
        _api = api;
        _deliveries = deliveries;
        _upi = upi;
        _features = features;

        _shopName = "";
        Lines = [];
        _returnClientRefId = Guid.NewGuid();
    }

    public bool CanCollectPayment => FeatureGate.Can(_features, "payment_collect");

    public IReadOnlyList<string> FailureReasons => DeliveryFailureReasons.All;

    /// <summary>What "Other" is capped at.</summary>
    public int OtherFailureReasonMaxLength => DeliveryFailureReasons.OtherMaxLength;

    /// <summary>True when the picked reason is the catch-all.</summary>
    public bool IsOtherFailureReason => SelectedFailureReason == DeliveryFailureReasons.Other;

    public ObservableCollection<DeliveryLineRow> Lines { get; }

    /// <summary>Value of the goods coming back, at the prices they left at.</summary>
    public decimal ReturnedValue => Lines.Sum(l => l.ReturnedValue);

    /// <summary>
    /// BilledNow is clamped at zero, so returns worth more than the bill never leave a negative
    /// invoice.
    /// </summary>
    public bool HasReturns => ReturnedValue > 0;

    /// <summary>What the shop is to be invoiced for: the full bill less what came back off the van.</summary>
    public decimal BilledNow => Math.Max(0m, AmountDue - ReturnedValue);

    public decimal CollectedNow => CashAmount + UpiAmount + OnlineAmount;

    /// <summary>
    /// Credit counts here but not in CollectedNow. With 500 billed and 500 on credit, Unaccounted
    /// is 0 and Outstanding is 500. The drop can complete with the shop still owing.
    /// </summary>
    public decimal EnteredTotal => CollectedNow + CreditAmount;

    /// <summary>Left owing on the account.</summary>
    public decimal Outstanding => BilledNow - AmountCollected - CollectedNow;

    /// <summary>Left against the invoice, unresolved — credit is a resolution, so it is not here.</summary>
    public decimal Unaccounted => BilledNow - AmountCollected - EnteredTotal;

    /// <summary>
    /// The totals are computed, so every one of them has to be raised whenever an input changes.
    /// </summary>
    private void RaiseTotals()
    {
        OnPropertyChanged(nameof(ReturnedValue));
        OnPropertyChanged(nameof(HasReturns));
        OnPropertyChanged(nameof(BilledNow));
        OnPropertyChanged(nameof(CollectedNow));
        OnPropertyChanged(nameof(EnteredTotal));
        OnPropertyChanged(nameof(Outstanding));
        OnPropertyChanged(nameof(Unaccounted));
    }

    /// <summary>
    /// The load is not awaited. LoadAsync catches its own errors and reports them through Message.
    /// </summary>
    partial void OnDeliveryIdChanged(int value) => _ = LoadAsync();

    partial void OnCashAmountChanged(decimal value) => RaiseTotals();

    partial void OnUpiAmountChanged(decimal value) => RaiseTotals();

    partial void OnOnlineAmountChanged(decimal value) => RaiseTotals();

    partial void OnCreditAmountChanged(decimal value) => RaiseTotals();

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Zero means no delivery has been passed in yet.
        if (DeliveryId == 0) return;
        IsBusy = true;
        try
        {
            // Deliberately network-only: a delivery that has not synced cannot be completed
            // anyway, so there is no detail to offer offline.
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                Message = "This needs a connection. Move to where you have signal and try again.";
                return;
            }

            var detail = await _api.GetAsync<CompletedDropDetailDto>($"field/my-deliveries/{DeliveryId}");
            if (detail is null)
            {
                Message = "That drop could not be loaded.";
                return;
            }

            // A null reason list becomes an empty one, so the lines still load.
            IReadOnlyList<CachedReturnReason> reasons = (await _api
                    .GetAsync<List<ReturnReasonDto>>("field/return-reasons")
                    ?? [])
                .Select(r => new CachedReturnReason
                {
                    Id = r.Id,
                    Name = r.Name,
                    IsResaleableByDefault = r.IsResaleableByDefault,
                })
                .ToList();

            ShopName = detail.ShopName;
            ShopAddress = detail.ShopAddress;
            BillNumber = detail.BillNumber;
            AmountDue = detail.Billed;
            AmountCollected = detail.Collected;

            // Old rows are unhooked before clearing, so rows from an earlier load can no longer
            // fire OnLineChanged.
            foreach (var old in Lines)
                old.PropertyChanged -= OnLineChanged;
            Lines.Clear();
            foreach (var line in detail.Lines)
            {
                var row = new DeliveryLineRow(
                    new SyncDeliveryLineDto(
                        line.ProductName,
                        null,
                        line.Quantity,
                        line.LineTotal,
                        line.FieldOrderItemId,
                        null,
                        line.VariantLabel),
                    reasons);
                row.PropertyChanged += OnLineChanged;
                Lines.Add(row);
            }

            HasReturnableLines = Lines.Any(l => l.CanReturn);
            // One reference is used per load. Every retry of completion from this screen sends the
            // same value, and reloading starts a new one.
            _returnClientRefId = Guid.NewGuid();

            // Line rows have just been rebuilt, so the suggestion is the bill less what was
            // already collected. For example, 1000 due with 200 collected puts 800 in cash, or in
            // credit when payment collection is not allowed.
            _lastSuggestion = Math.Max(0m, AmountDue - AmountCollected);
            if (CanCollectPayment) CashAmount = _lastSuggestion;
            else CreditAmount = _lastSuggestion;

            // The UPI service is only asked when payment collection is allowed.
            IsUpiAvailable = CanCollectPayment && await _upi.IsAvailableAsync();

            Message = null;
            RaiseTotals();
        }
        catch (Exception ex)
        {
            Message = "Could not load the drop: " + ex.Message;
        }
        finally { IsBusy = false; }
    }

    /// <summary>The amount the "pay it all off now" cash suggestion tracks.</summary>
    private decimal _lastSuggestion;

    /// <summary>
    /// Lets the cash draft follow a return made after the screen is open, but only while it is
    /// still a suggestion — if the collector has typed their own amount, that wins. The suggestion also
    /// never goes below zero: a return cannot push the cash they hold into a negative.
    /// </summary>
    private void OnLineChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(DeliveryLineRow.ReturnedText)) return;

        // Returns are taken off here, unlike at load. For example, a 1000 bill with 150 returned
        // and 200 already collected suggests 650.
        var suggested = Math.Max(0m, BilledNow - AmountCollected);
        if (CanCollectPayment)
        {
            // Cash only follows the new figure while it still equals the last suggestion. Any
            // other value means the collector typed it, and it is left alone.
            if (CashAmount == _lastSuggestion) CashAmount = suggested;
        }
        else if (CreditAmount == _lastSuggestion)
        {
            CreditAmount = suggested;
        }
        // This is recorded even when the collector's own amount was kept, so later returns compare
        // against the latest suggestion.
        _lastSuggestion = suggested;
        RaiseTotals();
    }

    [RelayCommand]
    private async Task ShowUpiQrAsync()
    {
        // Uses the typed UPI amount when there is one, otherwise whatever is still owed; cash still at the
        // amount filled in for the collector is only a suggestion, and the QR takes its place.
        if (UpiAmount <= 0 && CashAmount == _lastSuggestion) CashAmount = 0m;
        // For example, with 1000 billed, 200 collected and the suggested cash cleared, the QR asks
        // for 800. A negative remainder becomes a zero amount.
        var amount = UpiAmount > 0 ? UpiAmount : Math.Max(0m, Unaccounted);

        UpiQr? qr = await _upi.CreateAsync(amount, BillNumber is null ? null : "Bill " + BillNumber);
        if (qr is null)
        {
            UpiHint = "UPI is not configured for this company.";
            UpiQrImage = null;
            return;
        }

        // Each call of the stream factory gets a fresh MemoryStream over the same bytes, so the
        // image can be read more than once.
        var bytes = qr.PngBytes;
        UpiQrImage = ImageSource.FromStream(() => new MemoryStream(bytes));
        // The field takes the QR's own amount, so the recorded UPI payment matches what the
        // shopkeeper was shown.
        UpiAmount = qr.Amount;
        UpiHint = $"Ask the shopkeeper to scan and pay {qr.Amount:N2}. Then confirm below — this QR does not tell us whether they paid.";
        RaiseTotals();
    }

    [RelayCommand]
    private async Task MarkDeliveredAsync()
    {
        var returning = Lines.Where(l => l.IsReturning).ToList();

        if (await ReturnLineRules.RefuseAsync(Lines, returning))
            return;

        if (returning.Count > 0)
        {
            var confirm = await Shell.Current.DisplayAlert(
                "Items coming back",
                $"{returning.Count} item(s) coming back, {ReturnedValue:N2} off the " +
                $"bill. The shop is billed {BilledNow:N2}.",
                "Continue", "Go back");
            if (!confirm) return;
        }

        // The check is skipped when nothing is billed, for example when everything came back.
        if (EnteredTotal <= 0 && BilledNow > 0)
        {
            var confirm = await Shell.Current.DisplayAlert(
                "No payment recorded",
                $"Mark this delivery complete with nothing collected?", "Yes", "Go back");
            if (!confirm) return;
        }

        // Partly delivered only when something came back or is left unaccounted for; everything
        // else on this screen is part of the delivery, not a deviation from it.
        var status = returning.Count > 0 || Unaccounted > 0
            ? DeliveryStatus.PartlyDelivered
            : DeliveryStatus.Completed;
        await CompleteAsync(status, reason: null, returning);
    }

    [RelayCommand]
    private void StartFailure() => IsFailing = true;

    [RelayCommand]
    private async Task ConfirmFailureAsync()
    {
        if (SelectedFailureReason is not { } picked)
        {
            await Shell.Current.DisplayAlert("Reason needed", "Pick why the delivery could not be made.", "OK");
            return;
        }

        if (picked == DeliveryFailureReasons.Other)
        {
            var problem = DeliveryFailureReasons.OtherProblem(OtherFailureReason);
            if (problem is not null)
            {
                await Shell.Current.DisplayAlert("Reason needed", problem, "OK");
                return;
            }
        }

        var reason = DeliveryFailureReasons.Compose(picked, OtherFailureReason);
        await CompleteAsync(DeliveryStatus.Failed, reason, returning: null);
    }

    private async Task CompleteAsync(
        DeliveryStatus status,
        string? reason,
        IReadOnlyList<DeliveryLineRow>? returning)
    {
        IsBusy = true;
        try
        {
            // One entry per mode actually used.
            var payments = new List<PaymentEntry>();
            if (CashAmount > 0) payments.Add(new PaymentEntry(PaymentMode.Cash, CashAmount, null));
            if (UpiAmount > 0) payments.Add(new PaymentEntry(PaymentMode.Upi, UpiAmount, OnlineReference));
            if (OnlineAmount > 0) payments.Add(new PaymentEntry(PaymentMode.BankTransfer, OnlineAmount, OnlineReference));
            if (CreditAmount > 0) payments.Add(new PaymentEntry(PaymentMode.Credit, CreditAmount, null));
            // A failed drop records no payment, whatever was typed in the amount fields.
            if (status == DeliveryStatus.Failed) payments.Clear();

            // The one-time identifier sent below means a retried upload cannot return the same
            // goods twice.
            var returnedLines = ReturnLineRules.ToDto(returning ?? []);

            CaptureResult result = await _deliveries.CompleteAsync(
                DeliveryId,
                status,
                payments,
                reason,
                returnedLines,
                _returnClientRefId);

            // On failure the screen stays open with the same return reference, so trying again
            // does not count the returns twice.
            if (!result.IsSafe)
            {
                await Shell.Current.DisplayAlert("Not saved", result.Message, "OK");
                return;
            }

            await Shell.Current.DisplayAlert(
                status == DeliveryStatus.Failed ? "Not delivered" : status == DeliveryStatus.PartlyDelivered ? "Part delivered" : "Delivered",
                DescribeOutcome(status, returnedLines.Count),
                "OK");

            await Shell.Current.GoToAsync("..");
        }
        finally { IsBusy = false; }
    }

    private string DescribeOutcome(DeliveryStatus status, int returnedLineCount)
    {
        if (status == DeliveryStatus.Failed)
            return $"{ShopName}\n\nRecorded as not delivered. Everything stays on the van and nothing is billed.";

        var parts = new List<string>();
        if (returnedLineCount > 0)
            parts.Add($"{returnedLineCount} item(s) came back — {ReturnedValue:N2} off the bill.");
        parts.Add($"Billed {BilledNow:N2}.");
        if (CollectedNow > 0)
            parts.Add($"Collected {CollectedNow:N2}.");
        // The 0.005 threshold skips residues that N2 would show as 0.00.
        if (Outstanding > 0.005m)
            parts.Add($"{Outstanding:N2} still owed by the shop.");

        return $"{ShopName}\n\n" + string.Join("\n", parts);
    }
}
