using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Backs the "latitude / longitude" panel in admin Settings — the
/// handful of numbers that decide how strict the phone app is about
/// being near a shop or about sharing its GPS.
///
/// These are server-wide, not per-manager, which is why the call is
/// on the <c>/field/admin/settings</c> endpoint rather than the
/// per-user one. The API hands back the saved values, so a number
/// the admin typed that the server refuses to accept can't show as
/// saved.
///
/// The refresh interval is a variable — the server has been sending
/// it for a while and the phone has been honouring it, but until
/// now there was no screen that could change it. Sixty seconds is a
/// real cost in battery and mobile data for something that cannot
/// show any more than a live location can within that window, so it
/// being tunable is the point.
///
/// Geofence enforcement stays off until the numbers have been set
/// against a field walk. The screen says so; the radii still save.
/// </summary>
public partial class AdminFieldSettingsViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly SalesPortal.MAUI.Field.IReferenceData _reference;

    public AdminFieldSettingsViewModel(IApiService api, SalesPortal.MAUI.Field.IReferenceData reference)
    {
        _api = api;
        _reference = reference;
    }

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private bool _loadFailed;

    [ObservableProperty]
    private bool _trackingEnabled;

    [ObservableProperty]
    private string _orderGeofenceRadiusMetres = "";

    [ObservableProperty]
    private string _shopMatchRadiusMetres = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IntervalSummary))]
    private string _pingIntervalSeconds = "";

    /// Plain-English reading of the number above it — "every 30
    /// minutes" reads better than 1800, and the loss-floor has to
    /// carry the same meaning as the server's.
    public string IntervalSummary
    {
        get
        {
            if (!int.TryParse(PingIntervalSeconds?.Trim(), out var s) || s <= 0)
                return "";
            if (s < 60)
                return "Below the 60-second floor — this will be saved as every minute.";
            if (s == 60)
                return "Every minute.";
            if (s % 60 == 0)
                return $"Every {s / 60} minutes.";
            return $"About every {s / 60} minutes {s % 60} seconds.";
        }
    }

    // What the server last replied with, so a failed number field
    // falls back to the real value rather than overwriting it.
    private FieldSettingsDto? _loaded;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var dto = await _api.GetAsync<FieldSettingsDto>("field/admin/settings");

            if (dto is null)
            {
                LoadFailed = true;
                Message = "Could not read the field settings.";
                return;
            }

            _loaded = dto;
            Apply(dto);
            LoadFailed = false;
            Message = null;
        }
        catch (Exception ex)
        {
            LoadFailed = true;
            Message = "Could not read the field settings: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    private void Apply(FieldSettingsDto dto)
    {
        TrackingEnabled = dto.TrackingEnabled;
        OrderGeofenceRadiusMetres = dto.OrderGeofenceRadiusMetres.ToString();
        ShopMatchRadiusMetres = dto.ShopMatchRadiusMetres.ToString();
        PingIntervalSeconds = dto.PingIntervalSeconds.ToString();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        IsBusy = true;

        try
        {
            var body = new
            {
                orderGeofenceRadiusMetres = Number(OrderGeofenceRadiusMetres, _loaded?.OrderGeofenceRadiusMetres ?? 100),
                shopMatchRadiusMetres = Number(ShopMatchRadiusMetres, _loaded?.ShopMatchRadiusMetres ?? 150),
                pingIntervalSeconds = Number(PingIntervalSeconds, _loaded?.PingIntervalSeconds ?? 300),
                trackingEnabled = TrackingEnabled,
            };

            var dto = await _api.PostAsync<FieldSettingsDto>("field/admin/settings", body);

            if (dto is not null)
            {
                _loaded = dto;
                Apply(dto);
                ApplyLocally();
            }

            Message = "Saved. Phones will pick this up on their next refresh.";
        }
        catch (Exception ex)
        {
            Message = "Could not save: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ApplyLocally()
    {
        _reference.Invalidate();
    }

    [RelayCommand]
    private static async Task CloseAsync()
    {
        // Pop refuses while the shell is in another tab. One step
        // back is exactly what the user came through, and it resets
        // the bar, so there is nothing here that needs opting out.
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }

    // What the servers reply before it holds settings at all is all
    // zeroes — better to send what the user sees than to send nothing
    // and have the server fall back to its own defaults behind their
    // back.
    private static int Number(string? text, int fallback)
    {
        if (!int.TryParse(text?.Trim(), out var n) || n <= 0)
            return fallback;

        return n;
    }

    public record FieldSettingsDto(
        int OrderGeofenceRadiusMetres,
        int ShopMatchRadiusMetres,
        int PingIntervalSeconds,
        bool TrackingEnabled);
}

/// <summary>
/// One line in the mandatory-SKU list. Built here rather than
/// in the page, so the scope-as-plain-language and the
/// validity-window line exist once, the same shape
/// TargetPeriodView and the quote cards take.
/// </summary>
public class MandatorySkuRow
{
    public int Id { get; init; }
    public int ProductId { get; init; }
    public string ProductName { get; init; } = "";
    public decimal MinQuantity { get; init; }
    public string? Message { get; init; }
    public Core.Enums.RuleAppliesTo AppliesTo { get; init; }
    public string? AppliesToValue { get; init; }
    public Core.Enums.MandatorySkuMode Mode { get; init; }
    public DateTime? ValidFrom { get; init; }
    public DateTime? ValidTo { get; init; }
    public bool IsActive { get; init; }

    public string ScopeLabel => AppliesTo switch
    {
        Core.Enums.RuleAppliesTo.Company => "Every shop",
        Core.Enums.RuleAppliesTo.ShopCategory => "Shops of category “" + AppliesToValue + "”",
        Core.Enums.RuleAppliesTo.BeatPlan => "Beat #" + AppliesToValue,
        _ => "Unknown scope",
    };

    public string QuantityLabel => $"At least {MinQuantity:0.##}";

    public string ModeLabel => Mode == Core.Enums.MandatorySkuMode.Warn
        ? "Warn — asks them to confirm"
        : "Advisory — reminder only";

    /// <summary>
    /// Two dates can bracket a promotion; either can be open.
    /// Shown in IST because the server evaluates in UTC and a
    /// date-only rule created in Mumbai will read a day off to
    /// anyone looking at it in UTC — the same one-IST audit
    /// every other admin screen runs.
    /// </summary>
    public string WindowLabel
    {
        get
        {
            if (ValidFrom is null && ValidTo is null)
                return "Always on";

            var from = ValidFrom is { } f
                ? Core.Time.Ist.ToIst(f).ToString("d MMM yyyy")
                : "any time";
            var to = ValidTo is { } t
                ? Core.Time.Ist.ToIst(t).ToString("d MMM yyyy")
                : "no end";

            return from + " → " + to;
        }
    }

    // A date compare in IST — a rule dated today is live until
    // midnight IST.
    public bool HasExpired => ValidTo is { } t && Core.Time.Ist.ToIst(t).Date < Core.Time.Ist.Today;

    public string StatusLabel =>
        IsActive
            ? HasExpired ? "Expired" : "Live"
            : "Off";

    public Color StatusColor =>
        IsActive
            ? HasExpired ? ThemeColors.Get("Warning", "#0F172A") : ThemeColors.Get("Success", "#0F172A")
            : ThemeColors.Get("TextMuted", "#0F172A");
}
