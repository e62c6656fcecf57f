/*
 * Drives the reports menu: a fixed list of four report kinds, each with a title and blurb, and a
 * command that opens the chosen report. Selecting a row runs OpenAsync, which navigates the
 * current Shell to the "reportview" route, passing the kind in the query string. Nothing else is
 * held as state.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.MAUI.ViewModels;

public class ReportMenuRow
{
    public ReportKind Kind { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Blurb { get; init; } = string.Empty;
}

public partial class ReportsHubViewModel : ObservableObject
{
    public ObservableCollection<ReportMenuRow> Reports { get; } = new()
    {
        new ReportMenuRow { Kind = ReportKind.Orders, Title = "Orders", Blurb = "Every line sold, with shop, salesperson and status." },
        new ReportMenuRow { Kind = ReportKind.OrdersAndCollections, Title = "Collections & payments", Blurb = "Money in, by date, mode and who took it." },
        new ReportMenuRow { Kind = ReportKind.Visits, Title = "Visits & no-sale calls", Blurb = "Calls made, orders produced, and why the rest produced none." },
        new ReportMenuRow { Kind = ReportKind.Products, Title = "Product / SKU movement", Blurb = "What moved, in what quantity, by pack." },
    };

    /// <summary>
    /// The toolkit generates an OpenCommand property from this method, dropping the Async suffix,
    /// for the view to bind to.
    /// </summary>
    [RelayCommand]
    private static async Task OpenAsync(ReportMenuRow? row)
    {
        // A null row or a missing Shell makes the command a silent no-op instead of throwing.
        if (row is null || Shell.Current is null) return;
        // The enum is interpolated by name, for example "reportview?kind=Visits", so the target
        // page receives a name string rather than a number.
        await Shell.Current.GoToAsync($"reportview?kind={row.Kind}");
    }
}
