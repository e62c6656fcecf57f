/*
 * Shapes activity entries into display rows grouped by day. Each ActivityRow exposes labels and a
 * colour derived from its raw fields, and converts its stored time through Ist before showing the
 * clock. Each ActivityDay pairs a caller-supplied date with its rows and builds a relative header;
 * neither class does the grouping itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>One row of activity inside a day section.</summary>
public partial class ActivityRow
{
    public string Kind { get; init; } = "";
    public string Title { get; init; } = "";
    public string  Detail { get; init; } = "";
    public DateTime At { get; init; }
    public decimal? Amount { get; init; }
    public double? Latitude { get; init; }
    public double? Longitude { get; init; }

    /// <summary>Local-IST clock so the list reads in the rep's wall time, not UTC.</summary>
    public DateTime AtLocal => Ist.ToIst(At);

    public string TimeLabel => AtLocal.ToString("HH:mm", CultureInfo.CurrentCulture);
    /// <summary>
    /// Kinds other than the four listed get TextSubtle. Every branch passes the same second
    /// argument to ThemeColors.Get.
    /// </summary>
    public Color KindColor => Kind switch
    {
        "Order" => ThemeColors.Get("Success", "#0F172A"),
        "Delivery" => ThemeColors.Get("Accent", "#0F172A"),
        "Shop" => ThemeColors.Get("Brand", "#0F172A"),
        "Return" => ThemeColors.Get("Warning", "#0F172A"),
        _ => ThemeColors.Get("TextSubtle", "#0F172A"),
    };
    /// <summary>
    /// A null amount gives an empty label. N0 rounds to whole units with culture group separators,
    /// so 12345.6 shows as "12,346" under en-US.
    /// </summary>
    public string AmountLabel => Amount is null ? "" : Amount.Value.ToString("N0", CultureInfo.CurrentCulture);
    public bool HasPosition => Latitude.HasValue && Longitude.HasValue;
    public string PositionLabel => HasPosition ? "" : "No location recorded";
}

/// <summary>One grouped section — date header + the activities that happened that day.</summary>
public class ActivityDay
{
    public ActivityDay(DateTime date, IReadOnlyList<ActivityRow> items)
    {
        Date = date;
        Items = items;
    }

    public DateTime Date { get; }
    public IReadOnlyList<ActivityRow> Items { get; }

    public string Header
    {
        get
        {
            // Equality compares whole DateTime values, so Date must match Ist.Today exactly, time
            // part included, to read as Today or Yesterday.
            if (Date == Ist.Today) return "Today";
            if (Date == Ist.Today.AddDays(-1)) return "Yesterday";
            return Date.ToString("ddd d MMM", CultureInfo.CurrentCulture);
        }
    }

    public string Count => Items.Count == 1 ? "1 entry" : $"{Items.Count} entries";
}
