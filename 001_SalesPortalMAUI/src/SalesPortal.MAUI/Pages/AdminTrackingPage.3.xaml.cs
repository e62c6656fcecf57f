/*
 * Shows staff from ApiClient.Instance.GetTrackedStaffAsync in a bindable Rows collection, fetched
 * when the page appears and sorted for display; any load error is shown in an alert.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminTrackingPage : ContentPage
{
    public ObservableCollection<TrackedStaffRow> Rows { get; } = new();
    public AdminTrackingPage() { InitializeComponent(); BindingContext = this; }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Fetches only while Rows is empty, so coming back keeps the current list, while an empty
        // or failed load retries on the next appearance.
        if (Rows.Count == 0) await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var list = await ApiClient.Instance.GetTrackedStaffAsync();
            Rows.Clear();
            // A null result leaves Rows cleared; otherwise tracked staff come first, then by role,
            // then by name ignoring case.
            if (list != null)
                foreach (var r in list.OrderByDescending(x => x.IsTracked).ThenBy(x => x.Role)
                                      .ThenBy(x => x.FullName, StringComparer.OrdinalIgnoreCase))
                    Rows.Add(r);
        }
        catch (Exception ex) { await DisplayAlert("Could not load staff", ex.Message, "OK"); }
    }
}
