using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Features;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The admin's single page for deciding who is watched, and at what interval.
///
/// <para>It is deliberately not the per-user permission editor reused with a label mapped.
/// These are the two settings a company actually decides rather than reads — whether
/// tracking runs at all, and how often a phone pings — and a toggle buried in a list of
/// permissions is how a feature gets switched on without anyone noticing it is
/// recording.</para>
/// </summary>
[QueryProperty(nameof(RoleName), "role")]
public partial class AdminTrackingViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private string? _message;
    [ObservableProperty] private bool _loadFailed;
    [ObservableProperty] private string? _roleName;

    /// <summary>
    /// The company-wide switch. Off means every phone stops, whatever a person's own switch
    /// reads and whatever they open — so it is the one setting that has to be able to say
    /// "nobody is being watched right now".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MasterSummary), nameof(MasterSummaryColor))]
    private bool _trackingEnabled;

    /// <summary>
    /// How often a phone records a position, taken in minutes. Seconds on the wire, because
    /// the server validates it into a band and a whole number of seconds is the natural
    /// unit for a loop interval — minutes only on this screen, because nobody reasons in
    /// seconds about somebody's afternoon.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IntervalSummary))]
    private string? _intervalMinutes;

    /// <summary>
    /// How many days of positions are kept before the nightly cleanup deletes them. A trail
    /// is a record of where somebody was, so there is a ceiling and no "forever".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RetentionSummary))]
    private string? _retentionDays;

    [ObservableProperty] private bool _hasUnsavedChanges;

    private FieldSettingsDto? _loadedSettings;

    public ObservableCollection<TrackedStaffRow> Staff { get; } = [];

    // One load at a time, whatever the platform already promises. Refresh arrives on a
    // pull-to-refresh gesture, and a second walk raising two lists for the same person is
    // how a page once raced two responses against each other.

    private readonly SemaphoreSlim _gate = new(initialCount: 1, maxCount: 1);

    // A hard ceiling on the interval. Not a judgement about what is useful — 15 minutes is
    // plenty for a head-office view — but the server rejects anything past an hour, and a
    // box that cannot be filled in has nowhere to say why.
    private const int MaxMinutes = 60;

    /// <summary>The longest the server accepts.</summary>
    private const int MaxRetentionDays = 180;

    // Each person's overrides, kept as loaded, so a save can replace exactly one bit of one
    // person's row without clobbering anything posted beside it. A PUT to /features/user/{id}
    // replaces that person's whole row, which is what makes "clear" mean what it says — so
    // carrying the other flags through unchanged matters, or this screen's one Save becomes
    // other switches being flipped by accident.
    private readonly Dictionary<int, Dictionary<string, bool>> _overridesByUser = [];

    public AdminTrackingViewModel(IApiService api)
    {
        _api = api;
        _intervalMinutes = "";
        _retentionDays = "";
    }

    /// <summary>
    /// What the master switch means, in words an admin can act on. The switch is a safety
    /// net — with it off, nobody is recorded whatever anyone else has said.
    /// </summary>
    public string MasterSummary => TrackingEnabled
        ? "Tracking is on. The people switched on below are recorded while they are signed in."
        : "Tracking is off for the whole company. Nobody is recorded, whatever the switches below say.";

    /// <summary>The warning colour while tracking is off, because that is the state that can be news.</summary>
    public Color MasterSummaryColor => ThemeColors.Get(
        TrackingEnabled ? "Success" : "Warning", "#0F172A");

    /// <summary>
    /// The interval in words. Showing "2" against a box and making the reader work out
    /// that that is minutes is a guess nobody should have to make.
    /// </summary>
    public string IntervalSummary
    {
        get
        {
            if (!int.TryParse(IntervalMinutes?.Trim(), out var minutes) || minutes <= 0)
                return "Enter a whole number of minutes.";
            if (minutes > MaxMinutes)
                return $"The longest gap is {MaxMinutes} minutes.";
            return minutes == 1
                ? "A position every minute — the tightest setting, and the one that draws a trail you can follow down a street."
                : $"A position every {minutes} minutes.";
        }
    }

    /// <summary>How many people are switched on, out of how many there are.</summary>
    public string TrackedSummary
    {
        get
        {
            var tracked = Staff.Count(s => s.IsTracked);
            if (Staff.Count == 0) return "";
            return tracked == 0 ? "Nobody selected" : tracked == Staff.Count ? $"All {tracked} selected" : $"{tracked} of {Staff.Count} selected";
        }
    }

    /// <summary>The retention window, in words an admin can act on.</summary>
    public string RetentionSummary
    {
        get
        {
            if (!int.TryParse(RetentionDays?.Trim(), out var days) || days <= 0)
                return "Enter a whole number of days.";
            if (days > MaxRetentionDays)
                return $"The longest is {MaxRetentionDays} days.";
            if (days == 1) return "Yesterday's trail is deleted tonight.";
            if (days < 14) return $"Trails older than {days} days are deleted overnight. Short, which is the safe direction.";
            if (days <= 45) return $"Trails older than {days} days are deleted overnight.";
            return $"Trails older than {days} days are deleted overnight. That is a long time to keep a record of where somebody was — keep it only if you can say why.";
        }
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        await _gate.WaitAsync();
        IsBusy = true;
        LoadFailed = false;

        try
        {
            var settings = await _api.GetAsync<FieldSettingsDto>("field/admin/settings");
            if (settings is null)
            {
                LoadFailed = true;
                Message = "Could not read the tracking settings.";
                return;
            }

            _loadedSettings = settings;
            TrackingEnabled = settings.TrackingEnabled;
            IntervalMinutes = Math.Max(1, settings.PingIntervalSeconds / 60).ToString(CultureInfo.InvariantCulture);
            RetentionDays = settings.LocationPingRetentionDays.ToString(CultureInfo.InvariantCulture);

            var rows = await LoadStaffAsync();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Staff.Clear();
                foreach (var row in rows)
                {
                    row.PropertyChanged += OnRowChanged;
                    Staff.Add(row);
                }

                // Loading is not editing. Clear the flag the rows have just raised, or the
                // summary opens already saying there is something to save before an admin
                // has touched a thing.
                HasUnsavedChanges = false;
                OnPropertyChanged(nameof(TrackedSummary));
                Message = rows.Count == 0
                    ? "No field staff yet. Add a salesperson or delivery person under Staff and they will appear here."
                    : null;
            });
        }
        catch (Exception ex)
        {
            LoadFailed = true;
            Message = "Could not load: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
            _gate.Release();
        }
    }

    private async Task<List<TrackedStaffRow>> LoadStaffAsync()
    {
        // The people who can be watched: active staff in a role whose features can be
        // configured. The same definition the staff list uses.
        var people = (await _api.GetAsync<List<AdminActivityViewModel.FieldStaffDto>>("field/admin/staff")
                      ?? [])
            .Where(s => s.IsActive && FeatureCatalog.IsConfigurableRole(s.Role))
            .OrderBy(s => s.Role)
            .ThenBy(s => s.FullName)
            .ToList();

        // One request per person for their overrides.
        var rows = await Task.WhenAll(people.Select(async person =>
        {
            var features = await _api.GetAsync<List<AdminUserPermissionsViewModel.UserFeatureDto>>(
                    $"features/user/{person.UserId}")
                ?? [];

            // The whole map, not just this switch. The save rewrites the row wholesale, so
            // whatever is not carried through here is cleared — which would be another
            // switch being flipped by opening the page.
            _overridesByUser[person.UserId] = features
                .Where(f => f.Override is not null)
                .ToDictionary(f => f.Key, f => f.Override!.Value);

            var tracking = features.FirstOrDefault(f => f.Key == "location_tracking");
            return new TrackedStaffRow(
                person.UserId,
                person.FullName,
                person.Role,
                roleDefault: tracking?.RoleDefault ?? false,
                own: tracking?.Override);
        }));

        return rows.ToList();
    }

    private void OnRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(TrackedStaffRow.IsTracked)) return;
        HasUnsavedChanges = true;
        OnPropertyChanged(nameof(TrackedSummary));
    }

    partial void OnTrackingEnabledChanged(bool value) => HasUnsavedChanges = true;

    partial void OnIntervalMinutesChanged(string? value) => HasUnsavedChanges = true;

    partial void OnRetentionDaysChanged(string? value) => HasUnsavedChanges = true;

    [RelayCommand]
    private void SelectAll()
    {
        foreach (var row in Staff) row.IsTracked = true;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (var row in Staff) row.IsTracked = false;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (!int.TryParse(IntervalMinutes?.Trim(), out var minutes) || minutes < 1 || minutes > MaxMinutes)
        {
            Message = $"The interval must be between 1 and {MaxMinutes} minutes.";
            return;
        }

        if (!int.TryParse(RetentionDays?.Trim(), out var retention) || retention < 1 || retention > MaxRetentionDays)
        {
            Message = $"Keep trails for between 1 and {MaxRetentionDays} days.";
            return;
        }

        // Shortening the window deletes what is out of it, the next time the cleanup runs.
        // Say so before that, because the trail for a rep-day yesterday would otherwise
        // simply stop being there with no record of any choice being made.
        if (retention < (_loadedSettings?.LocationPingRetentionDays ?? retention)
            && Shell.Current is not null
            && !await Shell.Current.DisplayAlert(
                "Delete older trails?",
                $"Anything older than {retention} day(s) will be deleted overnight and cannot be " +
                "recovered. Maps for those days will be empty.",
                "Save anyway", "Cancel"))
        {
            return;
        }

        // Turning the master switch on has to be a deliberate act rather than the
        // side effect of seeing a list they have worked through.
        if (TrackingEnabled
            && !(_loadedSettings?.TrackingEnabled ?? false)
            && Shell.Current is not null
            && !await Shell.Current.DisplayAlert(
                "Start recording movement?",
                "The people switched on below will have their location recorded while they are signed in, " +
                "including when the app is in the background. You are responsible for telling them, and " +
                "for having a lawful reason to do it.",
                "Turn on", "Cancel"))
        {
            return;
        }

        IsBusy = true;

        try
        {
            // Mirrors what was loaded, because this endpoint takes the whole row and nothing
            // else on this page changes the radii.
            var saved = await _api.PostAsync<FieldSettingsDto>("field/admin/settings", new
            {
                OrderGeofenceRadiusMetres = _loadedSettings?.OrderGeofenceRadiusMetres ?? 100,
                ShopMatchRadiusMetres = _loadedSettings?.ShopMatchRadiusMetres ?? 150,
                PingIntervalSeconds = minutes * 60,
                TrackingEnabled,
                LocationPingRetentionDays = retention
            });

            var changed = Staff.Where(s => s.HasChanged).ToList();
            foreach (var row in changed)
                await SaveOverrideAsync(row);

            if (saved is not null)
            {
                _loadedSettings = saved;
                TrackingEnabled = saved.TrackingEnabled;
                IntervalMinutes = Math.Max(1, saved.PingIntervalSeconds / 60).ToString(CultureInfo.InvariantCulture);
                RetentionDays = saved.LocationPingRetentionDays.ToString(CultureInfo.InvariantCulture);
            }

            HasUnsavedChanges = false;
            Message = Describe(changed.Count, minutes);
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

    private async Task SaveOverrideAsync(TrackedStaffRow row)
    {
        // The row's whole override map, with this switch set — never just the flag this
        // screen owns, because the endpoint replaces the row and whatever is not sent is
        // cleared. Removing the entry means going back to the role's own default.
        var overrides = _overridesByUser.TryGetValue(row.UserId, out var existing)
            ? new Dictionary<string, bool>(existing)
            : new Dictionary<string, bool>();

        if (row.DesiredOverride is { } enabled)
            overrides["location_tracking"] = enabled;
        else
            overrides.Remove("location_tracking");

        await _api.PutAsync<object>($"features/user/{row.UserId}", new { overrides });
        _overridesByUser[row.UserId] = overrides;
    }

    private string Describe(int changed, int minutes)
    {
        var cadence = minutes == 1 ? "every minute" : $"every {minutes} minutes";

        if (!TrackingEnabled)
            return "Saved. Tracking is off for the whole company, so nobody is being recorded.";

        var switchedOn = Staff.Count(s => s.IsTracked);
        var who = switchedOn switch
        {
            0 => "Nobody is selected, so nothing will be recorded.",
            1 => $"1 person will be recorded {cadence}.",
            _ => $"{switchedOn} people will be recorded {cadence}."
        };

        var effect = changed == 0
            ? "Phones pick this up on their next refresh."
            : "Phones pick this up on their next refresh; the server stops accepting positions from anyone switched off straight away.";

        return $"Saved. {who} {effect}";
    }

    [RelayCommand]
    private async Task OpenMapAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("adminstafftrail");
    }

    /// <summary>
    /// The settings endpoint's row, which this page reads and writes whole.
    /// </summary>
    public record FieldSettingsDto(
        int OrderGeofenceRadiusMetres,
        int ShopMatchRadiusMetres,
        int PingIntervalSeconds,
        bool TrackingEnabled,
        int LocationPingRetentionDays);
}
