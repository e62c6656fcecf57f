/*
 * Turns staff types and attendance statuses into display labels and theme colours, and wraps one
 * attendance DTO for binding. Every AttendanceRow display property is derived from its single Row
 * property, so assigning a new DTO refreshes the row in place instead of rebuilding it. Detail
 * combines how the day was marked, the field check-in time and the note, with times converted
 * through Ist.ToIst.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Labels and colours for staff types and attendance statuses.</summary>
public static class StaffTypes
{
    /// <summary>
    /// The types a new staff member can be created as. <see cref="StaffType.Admin"/>
    /// is deliberately absent.
    /// </summary>
    public static readonly IReadOnlyList<(StaffType Type, string Label)> Assignable = new[]
    {
        (StaffType.Labour, "Labour"),
        (StaffType.SalesPerson, "Sales person"),
        (StaffType.DeliveryPerson, "Delivery person"),
        (StaffType.Accountant, "Accountant"),
        (StaffType.Other, "Other"),
    };

    /// <summary>
    /// Manager and Admin get labels here even though Assignable leaves them out; any value not
    /// listed falls through to "Other".
    /// </summary>
    public static string LabelFor(StaffType type) => type switch
    {
        StaffType.SalesPerson => "Sales person",
        StaffType.DeliveryPerson => "Delivery person",
        StaffType.Labour => "Labour",
        StaffType.Accountant => "Accountant",
        StaffType.Manager => "Manager",
        StaffType.Admin => "Admin",
        _ => "Other",
    };

    /// <summary>
    /// A null status means the day has not been marked yet.
    /// </summary>
    public static string StatusLabel(AttendanceStatus? status) => status switch
    {
        AttendanceStatus.Present => "Present",
        AttendanceStatus.Absent => "Absent",
        AttendanceStatus.HalfDay => "Half day",
        AttendanceStatus.Leave => "Leave",
        _ => "Not marked",
    };

    /// <summary>
    /// Half day and leave share the warning colour, and every branch uses the same fallback when
    /// its theme key is missing.
    /// </summary>
    public static Color StatusColor(AttendanceStatus? status) => status switch
    {
        AttendanceStatus.Present => ThemeColors.Get("Success", "#0F172A"),
        AttendanceStatus.Absent => ThemeColors.Get("Danger", "#0F172A"),
        AttendanceStatus.HalfDay or AttendanceStatus.Leave => ThemeColors.Get("Warning", "#0F172A"),
        _ => ThemeColors.Get("TextSubtle", "#0F172A"),
    };
}

public partial class AttendanceRow : ObservableObject
{
    /// <summary>
    /// When Row is replaced, only the listed properties raise change notifications; Name, Initials,
    /// TypeLabel and HasDetail do not.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusLabel), nameof(StatusColor), nameof(Detail),
        nameof(IsPresent), nameof(IsAbsent), nameof(IsHalfDay), nameof(IsLeave))]
    private AttendanceDayRowDto _row;

    public AttendanceRow(AttendanceDayRowDto row) => _row = row;

    public int StaffMemberId => Row.StaffMemberId;
    public string Name => Row.Name;
    /// <summary>The first letters of the first two words of the name, for the row's badge.</summary>
    public string Initials => string.Concat(Name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));
    /// <summary>
    /// A Labour member without a login reads "Labour · no login".
    /// </summary>
    public string TypeLabel => StaffTypes.LabelFor(Row.StaffType) + (Row.HasLogin ? "" : " · no login");
    public string StatusLabel => StaffTypes.StatusLabel(Row.Status);
    public Color StatusColor => StaffTypes.StatusColor(Row.Status);
    public bool IsPresent => Row.Status is AttendanceStatus.Present;
    public bool IsAbsent => Row.Status is AttendanceStatus.Absent;
    public bool IsHalfDay => Row.Status is AttendanceStatus.HalfDay;
    public bool IsLeave => Row.Status is AttendanceStatus.Leave;

    /// <summary>"Marked self at 08:24 AM, 42 m from office".</summary>
    public string Detail
    {
        get
        {
            // For a self-marked row with DistanceMetres 42.4, the first part reads "…, 42 m from
            // office". A null MarkedAt leaves only "Marked self at ". Any other source reads
            // "Marked by admin", and an unmarked row contributes null.
            var parts = new[]
            {
                Row.Status is null ? null
                    : Row.Source == AttendanceSource.Self
                        ? $"Marked self at {(Row.MarkedAt is { } marked ? Ist.ToIst(marked).ToString("hh:mm tt") : null)}" +
                          (Row.DistanceMetres is { } m ? $", {m:0} m from office" : "")
                        : "Marked by admin",
                Row.CheckedInAt is { } at ? $"Field check-in {Ist.ToIst(at):hh:mm tt}" : null,
                Row.Note,
            };
            // Null and blank parts are dropped before joining, so a row with nothing to show
            // yields an empty string.
            return string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }

    /// <summary>
    /// This rebuilds the whole Detail string on every read.
    /// </summary>
    public bool HasDetail => Detail.Length > 0;
}
