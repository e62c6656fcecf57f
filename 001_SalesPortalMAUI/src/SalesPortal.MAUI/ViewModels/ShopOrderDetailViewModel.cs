/*
 * Backs the screen for one shop order: LoadAsync fetches the order, maps its lines, decides from
 * the user's role whether the delivery controls appear, and then chains into the audit trail and
 * the completed drop's outcome. On the main thread it fills the bound collections, and
 * ApplyDelivery turns the booking into the plain fields _deliveryId and _isSchedulable. Every
 * derived flag that reads those fields is raised by hand, because no generated setter covers them.
 * The commands that save the schedule or cancel the order post to the API and then call LoadAsync
 * again, so the screen shows what the server holds. The commands for returns, payments, edits and
 * a completed drop only navigate through Shell.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// What back office sees when it opens one shop order — and the place
/// it slots the drop into a day's run.
/// </summary>
[QueryProperty(nameof(OrderId), "orderId")]
[QueryProperty(nameof(ShopId), "shopId")]
[QueryProperty(nameof(JustSaved), "justSaved")]
public partial class ShopOrderDetailViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;
    /// <summary>
    /// Read only by CanRaiseReturn, which checks it before looking at the order's status.
    /// </summary>
    private readonly IFeatureStateService _features;

    public ShopOrderDetailViewModel(
        IApiService api,
        IAuthStateService auth,
        IFeatureStateService features)
    {
        _api = api;
        _auth = auth;
        _features = features;
    }

    /// <summary>
    /// Raise returns against a delivered drop.
    /// </summary>
    public bool CanRaiseReturn
    {
        get
        {
            if (!FeatureGate.Can(_features, "returns_raise")) return false;
            // With no order loaded, a null status is not Cancelled, so this returns true;
            // ReturnItemsAsync checks for a null Order separately.
            return Order?.Status != FieldOrderStatus.Cancelled;
        }
    }

    /// <summary>Edit stays available on the detail screen even when the
    /// delivery has been scheduled — see <see cref="CanEdit"/> — so the
    /// button's visibility follows edit permission, not field state.</summary>
    public bool ShowEditButton => CanEdit && Order?.Status != FieldOrderStatus.Cancelled;

    /// <summary>
    /// Filled by LoadAsync, then each line's delivered and returned quantities are patched by
    /// LoadDoorOutcomeAsync, matched on FieldOrderItemId.
    /// </summary>
    public ObservableCollection<ShopOrderLine> Items { get; } = new();
    public ObservableCollection<ShopOrderAuditRow> History { get; } = new();

    public bool HasOrder => Order is not null;

    /// <summary>Whether this order went out as a credit sale.</summary>
    public bool HasDoorCredit => Door?.CreditBooked > 0m;
    /// <summary>
    /// These read Door, so OnDoorChanged is what raises their change notifications.
    /// </summary>
    public bool HasOfficeReceipts => Door?.OfficeCollected > 0m;
    public bool HasCreditedReturns => Door?.CreditedReturns > 0m;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFailureReason))]
    private string? _failureReason;
    public bool HasFailureReason => !string.IsNullOrWhiteSpace(FailureReason);
    /// <summary>
    /// Kept parallel to _driverIds: position i here names the driver whose id sits at position i
    /// there. Slot 0 is always "Not assigned", paired with null.
    /// </summary>
    public ObservableCollection<string> DriverNames { get; } = new() { "Not assigned" };

    /// <summary>
    /// Seeded with the null for "Not assigned" so the two lists line up even before any drivers are
    /// loaded.
    /// </summary>
    private readonly List<int?> _driverIds = new() { null };
    /// <summary>
    /// Null until ApplyDelivery sees a booking; it drives ScheduleActionLabel and CanCancel, and
    /// the deliveryId passed to the payment page.
    /// </summary>
    private int? _deliveryId;
    /// <summary>
    /// Cleared by ApplyDelivery for Delivered, PartiallyDelivered and Cancelled bookings. It is a
    /// plain field, so CanEditSchedule is raised by hand.
    /// </summary>
    private bool _isSchedulable = true;

    /// <summary>
    /// May the office move this drop? A drop that is finished stays where it is.
    /// </summary>
    public bool CanEditSchedule => CanSchedule && _isSchedulable;

    /// <summary>The save button is honest about what it will do: an order
    /// with a drop already is being *moved*, one without is being scheduled.</summary>
    public string ScheduleActionLabel => _deliveryId is null
        ? "Schedule delivery"
        : "Update delivery";
    public bool HasExistingNote => !string.IsNullOrWhiteSpace(ExistingNoteLabel);

    [RelayCommand]
    public async Task LoadAsync()
    {
        // OrderId comes from the "orderId" query; zero or negative returns at once without
        // touching IsBusy.
        if (OrderId <= 0) return;
        IsBusy = true;
        try
        {
            var detail = await _api.GetAsync<ShopOrderDetailDto>($"field/shops/orders/{OrderId}");
            // A null body ends the load here, and the finally block still clears IsBusy.
            if (detail is null)
            {
                Message = "That order could not be found.";
                return;
            }

            // Lines are mapped before the main-thread hop; ProductId from the DTO is not carried
            // over.
            var lines = detail.Items.Select(i => new ShopOrderLine
            {
                FieldOrderItemId = i.FieldOrderItemId,
                ProductName = i.ProductName,
                VariantLabel = i.VariantLabel,
                Sku = i.Sku,
                Unit = i.Unit,
                Quantity = i.Quantity,
                SellingPrice = i.SellingPrice,
                DiscountPercent = i.DiscountPercent,
                GstPercent = i.GstPercent,
                LineTotal = i.LineTotal,
                MandatorySkuFlagged = i.MandatorySkuFlagged,
            }).ToList();

            // A field role needs to see the order; only the office roles get
            // to re-schedule it. The backend enforces this independently —
            // hiding the control is ergonomics, not authorization.
            var role = (await _auth.GetCurrentUserAsync())?.Role;
            // Example: Manager gives true and DeliveryExecutive gives false; with no current user
            // the role is null, which also gives false.
            var canSchedule = role is UserRole.Admin or UserRole.Manager or UserRole.Accountant;
            if (canSchedule)
            {
                // Must finish before ApplyDelivery, which looks up the booked driver in
                // _driverIds; without the list that lookup falls back to index 0, "Not assigned".
                await LoadDriversAsync();
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Order is set before ApplyDelivery, whose fallback date reads Order.DeliveryDate.
                Order = ShopOrdersViewModel.Map(detail.Order);
                Items.Clear();
                foreach (var line in lines) Items.Add(line);
                CanSchedule = canSchedule;
                // A shopId passed in the query stays unless the server returns a positive one.
                if (detail.ShopId is > 0) ShopId = detail.ShopId.Value;
                ShopName = detail.ShopName ?? "";
                ShopAddress = detail.ShopAddress;
                ShopGstNumber = detail.ShopGstNumber;
                ShopPhone = detail.ShopPhone;
                ApplyDelivery(detail.Delivery);
                Message = null;
            });

            // CanCancel is raised again because the generated setter only notifies when CanEdit's
            // value changes, while CanCancel also depends on Order and _deliveryId, which may just
            // have changed.
            CanEdit = await OrderEditViewModel.CanEditAsync(_auth, detail.Order.PlacedByUserId);
            OnPropertyChanged(nameof(CanCancel));

            // Errors in the history and door loads are swallowed inside, so they never reach the
            // catch below.
            await LoadHistoryAsync();
        }
        catch (Exception ex)
        {
            // The collections and properties keep whatever the previous successful load put in
            // them.
            Message = $"Could not load the order: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadDriversAsync()
    {
        // A null response becomes an empty list, which leaves only "Not assigned" to pick.
        var staff = await _api.GetAsync<List<AdminRoutesViewModel.FieldStaffDto>>("field/admin/staff")
                    ?? new List<AdminRoutesViewModel.FieldStaffDto>();
        // Only active delivery executives, sorted by full name.
        var drivers = staff
            .Where(s => s.IsActive && s.Role == UserRole.DeliveryExecutive)
            .OrderBy(s => s.FullName)
            .ToList();

        // Both lists are cleared and reseeded together, so their positions still pair up after
        // every reload.
        DriverNames.Clear();
        _driverIds.Clear();
        DriverNames.Add("Not assigned");
        _driverIds.Add(null);
        foreach (var d in drivers)
        {
            DriverNames.Add(d.FullName);
            _driverIds.Add(d.UserId);
        }
    }

    private void ApplyDelivery(OrderDeliveryDto? delivery)
    {
        // A null booking clears both the id and the failure reason.
        _deliveryId = delivery?.DeliveryId;
        FailureReason = delivery?.FailureReason;
        if (delivery is null)
        {
            _isSchedulable = true;
            // With no booking, the date picker starts on the order's own delivery date, or
            // Ist.Today if that is missing.
            ScheduledDate = Order?.DeliveryDate?.Date ?? Ist.Today;
            SelectedDriverIndex = 0;
            DeliveryStatusLabel = "Not scheduled yet.";
            ExistingNoteLabel = null;
        }
        else
        {
            // Example: a Delivered booking gives false, which locks the controls and switches the
            // status label to the "finished" wording.
            _isSchedulable = delivery.Status is not (DeliveryStatus.Delivered or DeliveryStatus.PartiallyDelivered or DeliveryStatus.Cancelled);
            ScheduledDate = delivery.ScheduledDate.Date;
            // A null DeliveryPersonUserId matches the null in slot 0. A driver missing from the
            // list (inactive, or never loaded for field roles) gives -1, which falls back to 0.
            var driverIdx = _driverIds.IndexOf(delivery.DeliveryPersonUserId);
            SelectedDriverIndex = driverIdx >= 0 ? driverIdx : 0;
            DeliveryStatusLabel = _isSchedulable
                ? $"{delivery.Status} · {delivery.ScheduledDate:dd MMM yyyy}"
                : $"{delivery.Status} — this drop is finished and can no longer be moved.";
            // A missing author shows as "unknown". A missing timestamp formats as an empty string
            // after the comma.
            ExistingNoteLabel = string.IsNullOrWhiteSpace(delivery.ScheduleNote)
                ? null
                : $"Last change: {delivery.ScheduleNote} — {delivery.ScheduleNoteByName ?? "unknown"}, {(delivery.ScheduleNoteAt is { } noteAt ? Ist.ToIst(noteAt) : default(DateTime?)):dd MMM HH:mm}";
        }

        // The note box is emptied after every load, so a note that was already sent is not posted
        // again with the next save.
        ScheduleNote = null;
        // These read plain fields, so nothing else would raise their notifications.
        OnPropertyChanged(nameof(CanEditSchedule));
        OnPropertyChanged(nameof(ScheduleActionLabel));
        OnPropertyChanged(nameof(HasExistingNote));
        OnPropertyChanged(nameof(CanCancel));
    }

    [RelayCommand]
    private async Task SaveScheduleAsync()
    {
        if (Order is null || !CanEditSchedule) return;
        IsBusy = true;
        try
        {
            // Captured before the reload, because LoadAsync replaces _deliveryId and the message
            // wording depends on the state before the save.
            var wasScheduled = _deliveryId is not null;
            // An out-of-range index, such as -1 from a cleared picker, sends a null driver, the
            // same as "Not assigned".
            int? driverId = SelectedDriverIndex >= 0 && SelectedDriverIndex < _driverIds.Count
                ? _driverIds[SelectedDriverIndex] : null;
            // Only this order is sent, with no vehicle, and a blank note goes as null rather than
            // an empty string.
            var result = await _api.PostAsync<ScheduleResultDto>(
                "field/deliveries/schedule",
                new
                {
                    fieldOrderIds = new[] { Order.Id },
                    scheduledDate = ScheduledDate.Date,
                    deliveryPersonUserId = driverId,
                    vehicleId = (int?)null,
                    note = string.IsNullOrWhiteSpace(ScheduleNote) ? null : ScheduleNote.Trim(),
                });

            // The server answers 200 with `Refused` filled in when it will not
            // take the booking — that is the protocol, and serving it as success
            // would say "moved" and quietly reload the drop exactly where it was.
            if (result?.Refused is { Count: > 0 } refused)
            {
                // Only the first refusal is shown. The form keeps the values the user entered
                // because no reload happens.
                Message = refused[0];
                return;
            }

            // Reload from the server rather than trusting the form: the point of
            // this page is that the office sees what the board will show.
            await LoadAsync();
            // Set after the reload, because LoadAsync clears Message. ScheduledDate now holds the
            // date the server returned.
            Message = !wasScheduled
                ? $"Delivery scheduled for {ScheduledDate:dd MMM yyyy}."
                : $"Delivery moved to {ScheduledDate:dd MMM yyyy}.";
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

    [RelayCommand]
    private async Task ReturnItemsAsync()
    {
        // CanRaiseReturn already covers the feature gate and the cancelled status.
        if (Order is null || Shell.Current is null || !CanRaiseReturn) return;

        if (Order.Status == FieldOrderStatus.Cancelled)
        {
            Message = "This order was cancelled, so there is nothing to return against it.";
            return;
        }

        // The return page gets both ids through the query string.
        await Shell.Current.GoToAsync($"orderreturn?orderId={Order.Id}&shopId={ShopId}");
    }

    public bool HasShopName => !string.IsNullOrWhiteSpace(ShopName);
    public bool HasShopAddress => !string.IsNullOrWhiteSpace(ShopAddress);
    public bool HasShopGstNumber => !string.IsNullOrWhiteSpace(ShopGstNumber);
    public bool HasShopPhone => !string.IsNullOrWhiteSpace(ShopPhone);
    /// <summary>
    /// True when any one of the four bill-to fields has text.
    /// </summary>
    public bool HasBillTo => HasShopName || HasShopAddress || HasShopGstNumber || HasShopPhone;

    [RelayCommand]
    private async Task RecordPaymentAsync()
    {
        // Payments are recorded only by the office roles, which is what CanSchedule reflects, and
        // only for a known shop.
        if (Order is null || ShopId <= 0 || !CanSchedule) return;
        if (Shell.Current is null) return;
        // The shop name is escaped so spaces or '&' in it don't split the query string.
        var nav = $"shoppayment?shopId={ShopId}&shopName={Uri.EscapeDataString(ShopName)}";
        // The delivery is passed only when one is booked.
        if (_deliveryId is { } id) nav += $"&deliveryId={id}";
        await Shell.Current.GoToAsync(nav);
    }

    /// <summary>
    /// JustSaved arrives through the "justSaved" query, and OnJustSavedChanged raises this banner.
    /// </summary>
    public string? JustSavedBanner => JustSaved
        ? "Saved. Read this back to the shopkeeper before you leave."
        : null;

    [RelayCommand]
    private async Task EditOrderAsync()
    {
        if (Order is null || !CanEdit) return;
        if (Shell.Current is null) return;
        await Shell.Current.GoToAsync($"orderedit?orderId={Order.Id}");
    }

    /// <summary>
    /// May the order still be pulled back entirely: edit permission, no delivery
    /// booked, and neither delivered nor already cancelled.
    /// </summary>
    public bool CanCancel
    {
        get
        {
            // Example: an editable order with a booked drop returns false, whatever its status.
            if (!CanEdit || _deliveryId.HasValue) return false;
            return Order is not null && Order.Status is not (SalesPortal.Core.Enums.FieldOrderStatus.Cancelled or SalesPortal.Core.Enums.FieldOrderStatus.Delivered);
        }
    }

    [RelayCommand]
    private async Task CancelOrderAsync()
    {
        if (Order is null || !CanCancel || Shell.Current is null) return;

        // With no order number the label falls back to the id, e.g. "#42".
        var label = string.IsNullOrWhiteSpace(Order.OrderNumber) ? $"#{Order.Id}" : Order.OrderNumber!;
        var reason = await Shell.Current.DisplayPromptAsync(
            $"Cancel {label}?",
            "The shopkeeper has this order number and will ask why. The order stays on the book, marked cancelled, with your reason on it.",
            accept: "Cancel the order",
            cancel: "Keep it",
            placeholder: "Shopkeeper withdrew it / entered twice",
            maxLength: 500);

        // DisplayPromptAsync returns null when the user presses "Keep it", so nothing is sent.
        if (reason is null) return;
        // An empty or whitespace reason is refused on this side before any call.
        if (string.IsNullOrWhiteSpace(reason))
        {
            Message = "The order was not cancelled — a reason is needed.";
            return;
        }

        IsBusy = true;
        try
        {
            var cancelled = await _api.PostAsync<CancelResultDto>(
                $"field/orders/{Order.Id}/cancel",
                new { reason = reason.Trim() });
            // Only an explicit Success of false stops here; a null response is treated as done and
            // the order is reloaded.
            if (cancelled is { Success: false })
            {
                Message = cancelled.Message ?? "The order was not cancelled.";
                return;
            }
            await LoadAsync();
            // Set after LoadAsync, which would otherwise clear it; label was captured before the
            // reload.
            Message = $"{label} cancelled.";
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
    /// Raised from LoadHistoryAsync after History is refilled.
    /// </summary>
    public bool HasHistory => History.Count > 0;

    /// <summary>
    /// Quiet if this fails — the trail is history about orders whose *current*
    /// state is already on the screen above it, and losing it must not stop
    /// anyone from seeing the order itself.
    /// </summary>
    private async Task LoadHistoryAsync()
    {
        try
        {
            // Keyed on OrderId, the value from the query, rather than on the loaded Order.
            var rows = await _api.GetAsync<List<ShopOrderAuditDto>>($"field/orders/{OrderId}/audit")
                       ?? new List<ShopOrderAuditDto>();

            // On failure the catch leaves History and HasHistory as they were.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                History.Clear();
                foreach (var row in rows) History.Add(new ShopOrderAuditRow(row));
                OnPropertyChanged(nameof(HasHistory));
            });
        }
        catch
        {
        }

        // Independent of the audit trail: losing one must not take the other down with it.
        await LoadDoorOutcomeAsync();
    }

    /// <summary>
    /// Text rows built by LoadDoorOutcomeAsync; a failed load leaves the previous rows in place.
    /// </summary>
    public ObservableCollection<string> DoorReturnedLines { get; } = new();
    public ObservableCollection<string> DoorPaymentLines { get; } = new();
    public bool HasDoor => Door is not null;
    public bool HasDoorReturns => DoorReturnedLines.Count > 0;
    /// <summary>
    /// Tells "drop recorded, nothing came back" apart from having no drop data at all.
    /// </summary>
    public bool HasNoDoorReturns => Door is not null && DoorReturnedLines.Count == 0;
    public bool HasDoorPayments => DoorPaymentLines.Count > 0;

    [ObservableProperty]
    private CompletedDropDetailDto? _door;

    /// <summary>
    /// Every property listed reads Door, so each must be raised when it is replaced.
    /// </summary>
    partial void OnDoorChanged(CompletedDropDetailDto? value)
    {
        OnPropertyChanged(nameof(HasDoor));
        OnPropertyChanged(nameof(HasNoDoorReturns));
        OnPropertyChanged(nameof(HasDoorCredit));
        OnPropertyChanged(nameof(HasOfficeReceipts));
        OnPropertyChanged(nameof(HasCreditedReturns));
        OnPropertyChanged(nameof(CanCorrectDoor));
        OnPropertyChanged(nameof(DoorDeliveredLabel));
    }

    private async Task LoadDoorOutcomeAsync()
    {
        try
        {
            var door = await _api.GetAsync<CompletedDropDetailDto>(
                $"field/orders/{OrderId}/delivery");

            // Example: 2.5 returned of 10 with no reason gives "Soap · 500 g: 2.5 of 10 came back
            // — no reason recorded"; the "0.##" format drops trailing zeros.
            var returned = door?.Lines
                .Where(l => l.ReturnedQuantity > 0m)
                .Select(l =>
                {
                    var product = string.IsNullOrWhiteSpace(l.VariantLabel) ? l.ProductName : $"{l.ProductName} · {l.VariantLabel}";
                    return $"{product}: {l.ReturnedQuantity:0.##} of {l.Quantity:0.##} came back — {l.ReasonName ?? "no reason recorded"}";
                })
                .ToList() ?? new List<string>();
            // Credit entries are left out, so this list shows only money actually taken. Modes
            // with no case here print their enum name.
            var paid = door?.Payments
                .Where(p => p.Mode != SalesPortal.Core.Enums.PaymentMode.Credit)
                .Select(p =>
                {
                    var mode = p.Mode switch
                    {
                        SalesPortal.Core.Enums.PaymentMode.Cash => "Cash",
                        SalesPortal.Core.Enums.PaymentMode.UpiGateway => "UPI",
                        SalesPortal.Core.Enums.PaymentMode.BankOnline => "Bank / online",
                        SalesPortal.Core.Enums.PaymentMode.Cheque => "Cheque",
                        _ => p.Mode.ToString()
                    };
                    return !string.IsNullOrWhiteSpace(p.ReferenceNumber)
                        ? $"{mode} {p.Amount:N2} · ref {p.ReferenceNumber}"
                        : $"{mode} {p.Amount:N2}";
                })
                .ToList() ?? new List<string>();

            // Marshal onto the main thread before touching anything bound.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Two door lines with the same FieldOrderItemId make ToDictionary throw; the catch
                // below swallows it and the screen stays as it was.
                var byItem = door?.Lines.ToDictionary(l => l.FieldOrderItemId) ?? new();
                foreach (var line in Items)
                {
                    // Lines with no item id, or with no matching door line, are reset so figures
                    // from an earlier load do not linger.
                    if (line.FieldOrderItemId is not { } itemId || !byItem.TryGetValue(itemId, out var d))
                    {
                        line.DeliveredQuantity = null;
                        line.ReturnedQuantity = 0m;
                        line.ReturnReason = null;
                        continue;
                    }

                    // Example: 10 sent and 3 returned gives 7 delivered; a return above the
                    // quantity is clamped to 0.
                    line.DeliveredQuantity = Math.Max(0m, d.Quantity - d.ReturnedQuantity);
                    line.ReturnedQuantity = d.ReturnedQuantity;
                    line.ReturnReason = d.ReasonName;
                }

                DoorReturnedLines.Clear();
                foreach (var line in returned) DoorReturnedLines.Add(line);
                DoorPaymentLines.Clear();
                foreach (var line in paid) DoorPaymentLines.Add(line);

                // Door is assigned after the collections, so the notifications OnDoorChanged
                // raises see the new counts.
                Door = door;
                OnPropertyChanged(nameof(HasDoorReturns));
                OnPropertyChanged(nameof(HasNoDoorReturns));
                OnPropertyChanged(nameof(HasDoorPayments));
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// False while no drop is loaded.
    /// </summary>
    public bool CanCorrectDoor => Door?.CanCorrect ?? false;

    [RelayCommand]
    private async Task OpenDoorAsync()
    {
        if (Door is null || !CanCorrectDoor || Shell.Current is null) return;
        // DeliveryId goes as a navigation parameter object rather than in the query string.
        await Shell.Current.GoToAsync("delivereddrop",
            new Dictionary<string, object> { ["DeliveryId"] = Door.DeliveryId });
    }

    public string? DoorDeliveredLabel
    {
        get
        {
            if (Door is null) return null;
            // Example: a delivered drop with no time or driver gives just "Delivered"; blank parts
            // are dropped before the join.
            var parts = new[]
            {
                Door.Status == DeliveryStatus.PartDelivered ? "Part delivered" : "Delivered",
                Door.DeliveredAt is { } at ? Ist.ToIst(at).ToString("dd MMM yyyy, HH:mm") : null,
                string.IsNullOrWhiteSpace(Door.DeliveryPersonName) ? null : "by " + Door.DeliveryPersonName,
            }.Where(s => !string.IsNullOrWhiteSpace(s));
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Set from the "orderId" query before LoadAsync runs.
    /// </summary>
    [ObservableProperty]
    private int _orderId;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private ShopOrderRow? _order;

    [ObservableProperty]
    private bool _canSchedule;

    /// <summary>
    /// Replaced by ApplyDelivery on every load.
    /// </summary>
    [ObservableProperty]
    private DateTime _scheduledDate = Ist.Today;

    /// <summary>
    /// Index into <see cref="DriverNames"/>; 0 is "Not assigned".
    /// </summary>
    [ObservableProperty]
    private int _selectedDriverIndex;

    [ObservableProperty]
    private string? _scheduleNote;

    /// <summary>What the order's booking says right now (status + date),
    /// or that it is unscheduled — laid above the controls so the office
    /// is editing a known thing rather than blank boxes.</summary>
    [ObservableProperty]
    private string? _deliveryStatusLabel;

    /// <summary>
    /// The note standing on the booking, with whoever wrote it and when.
    /// </summary>
    [ObservableProperty]
    private string? _existingNoteLabel;

    /// <summary>
    /// These flags all read Order, which has no other notification path.
    /// </summary>
    partial void OnOrderChanged(ShopOrderRow? value)
    {
        OnPropertyChanged(nameof(HasOrder));
        OnPropertyChanged(nameof(CanCancel));
        OnPropertyChanged(nameof(CanRaiseReturn));
        OnPropertyChanged(nameof(ShowEditButton));
    }

    /// <summary>
    /// CanEditSchedule combines this with _isSchedulable, which ApplyDelivery raises itself.
    /// </summary>
    partial void OnCanScheduleChanged(bool value) =>
        OnPropertyChanged(nameof(CanEditSchedule));

    /// <summary>
    /// Comes from the "shopId" query, and LoadAsync may overwrite it with the server's value.
    /// </summary>
    [ObservableProperty]
    private int _shopId;

    [ObservableProperty]
    private string _shopName = "";

    [ObservableProperty]
    private string? _shopAddress;

    [ObservableProperty]
    private string? _shopGstNumber;

    [ObservableProperty]
    private string? _shopPhone;

    /// <summary>
    /// Set once per load from OrderEditViewModel.CanEditAsync, using who placed the order.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowEditButton))]
    private bool _canEdit;

    [ObservableProperty]
    private bool _justSaved;

    partial void OnExistingNoteLabelChanged(string? value) =>
        OnPropertyChanged(nameof(HasExistingNote));

    partial void OnShopNameChanged(string value)
    {
        OnPropertyChanged(nameof(HasShopName));
        OnPropertyChanged(nameof(HasBillTo));
    }

    partial void OnShopAddressChanged(string? value)
    {
        OnPropertyChanged(nameof(HasShopAddress));
        OnPropertyChanged(nameof(HasBillTo));
    }

    partial void OnShopGstNumberChanged(string? value)
    {
        OnPropertyChanged(nameof(HasShopGstNumber));
        OnPropertyChanged(nameof(HasBillTo));
    }

    partial void OnShopPhoneChanged(string? value)
    {
        OnPropertyChanged(nameof(HasShopPhone));
        OnPropertyChanged(nameof(HasBillTo));
    }

    /// <summary>
    /// CanCancel depends on edit permission, so it must follow this value.
    /// </summary>
    partial void OnCanEditChanged(bool value) => OnPropertyChanged(nameof(CanCancel));

    partial void OnJustSavedChanged(bool value) => OnPropertyChanged(nameof(JustSavedBanner));

    /// <summary>
    /// Success false with a Message is how the cancel endpoint says no.
    /// </summary>
    private record CancelResultDto(bool Success, string? Message);

    /// <summary>
    /// One row of the order's paper trail.
    /// </summary>
    public record ShopOrderAuditDto(
        int Id,
        DateTime ChangedAt,
        string Action,
        string? ChangedByName,
        SalesPortal.Core.Enums.FieldOrderStatus StatusAtEdit,
        decimal? OldTotalAmount,
        decimal? NewTotalAmount,
        string? ChangeSummary,
        string? Reason,
        decimal? LedgerAdjustmentAmount);

    /// <summary>
    /// A non-empty Refused list means the booking was declined, even though the call succeeded.
    /// </summary>
    public record ScheduleResultDto(int Created, int Updated, IReadOnlyList<string> Refused);

    /// <summary>
    /// FailureReason defaults to null when the server leaves it out.
    /// </summary>
    public record OrderDeliveryDto(
        int DeliveryId,
        DateTime ScheduledDate,
        DeliveryStatus Status,
        int? DeliveryPersonUserId,
        string? DeliveryPersonName,
        string? VehicleRegistration,
        string? ScheduleNote,
        DateTime? ScheduleNoteAt,
        string? ScheduleNoteByName,
        string? FailureReason = null);

    /// <summary>
    /// FieldOrderItemId is what matches a line to its door outcome; without it the line shows no
    /// delivered figures.
    /// </summary>
    public record ShopOrderLineDto(
        int? ProductId,
        string ProductName,
        string? VariantLabel,
        string? Sku,
        string? Unit,
        decimal Quantity,
        decimal SellingPrice,
        decimal DiscountPercent,
        decimal GstPercent,
        decimal LineTotal,
        bool MandatorySkuFlagged,
        int? FieldOrderItemId = null);

    /// <summary>
    /// The shop fields are optional; when ShopId is missing or not positive, the query's shopId is
    /// kept.
    /// </summary>
    public record ShopOrderDetailDto(
        ShopOrdersViewModel.ShopOrderItemDto Order,
        IReadOnlyList<ShopOrderLineDto> Items,
        OrderDeliveryDto? Delivery,
        int? ShopId = null,
        string? ShopName = null,
        string? ShopPhone = null,
        string? ShopAddress = null,
        string? ShopGstNumber = null);
}
