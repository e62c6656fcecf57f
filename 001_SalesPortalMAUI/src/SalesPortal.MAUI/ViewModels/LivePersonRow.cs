/*
 * Builds a display row for one staff member's last reported position from a position record, a
 * reference time and a ping interval. The constructor does all the work once. It copies the raw
 * fields, then takes one of two paths. With no usable fix, it marks the row as never reported and
 * fills placeholder labels. Otherwise it grades freshness by age against the clamped interval and
 * formats the age, place and last-fix labels. SortOrder and StateColor are then read from
 * Freshness.
 */
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>One person's current position, shaped for the live-staff screen.</summary>
public class LivePersonRow
{
    public LivePersonRow(LiveStaffMapViewModel.LivePositionDto dto, DateTime asOf, int pingIntervalSeconds)
    {
        UserId = dto.UserId;
        FullName = string.IsNullOrWhiteSpace(dto.FullName) ? "Unnamed" : dto.FullName.Trim();
        RoleLabel = StaffRoles.LabelFor(dto.Role);
        Latitude = dto.Latitude.GetValueOrDefault();
        Longitude = dto.Longitude.GetValueOrDefault();
        AccuracyMetres = dto.AccuracyMetres;
        BatteryPercent = dto.BatteryPercent;

        // Latitude, longitude and recorded time must all be present. A record missing any one
        // counts as no position, and the coordinates then stay at zero.
        HasPosition = dto is { Latitude: not null, Longitude: not null, RecordedAt: not null };
        if (!HasPosition)
        {
            Freshness = PositionFreshness.Never;
            AgeLabel = "No position yet";
            PlaceLabel = "Nowhere to show";
            RecordedAtLabel = "This handset has never reported one.";
            return;
        }

        var recordedAt = dto.RecordedAt!.Value;
        var age = asOf - recordedAt;
        // A recorded time later than asOf is treated as zero age, so the labels never show a
        // negative span.
        if (age < TimeSpan.Zero) age = TimeSpan.Zero;
        // Freshness is always measured against the configured interval, kept between one minute and one hour.
        var ping = TimeSpan.FromSeconds(Math.Clamp(pingIntervalSeconds, 60, 3600));

        // With a 300-second interval, a 9-minute-old fix is Fresh (limit 10), a 25-minute-old fix
        // is Late (limit 30) and a 40-minute-old fix is Stale. A 30-second interval is raised to
        // 60, so Fresh ends at 2 minutes.
        Freshness = age <= ping * 2 ? PositionFreshness.Fresh
            : age <= ping * 6 ? PositionFreshness.Late
            : PositionFreshness.Stale;

        AgeLabel = DescribeAge(age);
        PlaceLabel = string.IsNullOrWhiteSpace(dto.PlaceName)
            ? $"{Latitude:F4}, {Longitude:F4}"
            : dto.PlaceName.Trim();
        // Accuracy is appended only when it is above zero, so a null or zero value is dropped.
        // Battery is appended whenever present, including 0%.
        RecordedAtLabel = $"Last fix {Ist.ToIst(recordedAt):HH:mm}"
            + (AccuracyMetres is > 0 ? $" · ±{AccuracyMetres:N0} m" : "")
            + (BatteryPercent is not null ? $" · battery {BatteryPercent}%" : "");
    }

    public int UserId { get; }
    public string FullName { get; }
    public string RoleLabel { get; }
    public double Latitude { get; }
    public double Longitude { get; }
    public double? AccuracyMetres { get; }
    public int? BatteryPercent { get; }

    public bool HasPosition { get; }
    public PositionFreshness Freshness { get; }
    public string AgeLabel { get; }
    public string RecordedAtLabel { get; }
    /// <summary>Bad news first, in order: never reported, going stale, late, fine.</summary>
    public int SortOrder => Freshness switch
    {
        PositionFreshness.Never => 0,
        PositionFreshness.Stale => 1,
        PositionFreshness.Late => 2,
        _ => 3,
    };
    public Color StateColor => ThemeColors.Get(Freshness switch
    {
        PositionFreshness.Fresh => "Success",
        PositionFreshness.Late => "Warning",
        PositionFreshness.Stale => "Danger",
        _ => "TextSubtle",
    });

    public string PlaceLabel { get; } = "";

    /// <summary>
    /// Turns a timespan into something a person can say — "4 min ago" rather than "0.066666 h".
    /// </summary>
    private static string DescribeAge(TimeSpan age)
    {
        if (age < TimeSpan.FromMinutes(1)) return "Just now";
        if (age < TimeSpan.FromHours(1))
        {
            var minutes = (int)age.TotalMinutes;
            return minutes == 1 ? "1 min ago" : $"{minutes} min ago";
        }
        if (age < TimeSpan.FromHours(24))
        {
            var hours = (int)age.TotalHours;
            // Minutes are the remainder past whole hours: 150 minutes gives "2h 30m ago", while
            // exactly 120 gives "2 hours ago".
            var minutes = (int)(age.TotalMinutes - hours * 60);
            if (minutes == 0) return hours == 1 ? "1 hour ago" : $"{hours} hours ago";
            return $"{hours}h {minutes}m ago";
        }
        // Days are truncated, so a 47-hour-old fix reads "Yesterday".
        var days = (int)age.TotalDays;
        return days == 1 ? "Yesterday" : $"{days} days ago";
    }
}
