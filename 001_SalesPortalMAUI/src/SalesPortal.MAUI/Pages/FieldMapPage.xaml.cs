using SalesPortal.MAUI.ViewModels;
using Microsoft.Maui.ApplicationModel;

namespace SalesPortal.MAUI.Pages;

public partial class FieldMapPage : ContentPage
{
    private readonly FieldMapViewModel _vm;
    private bool _mapReady;

    public FieldMapPage(FieldMapViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Removing before adding keeps one subscription when the page appears repeatedly.
        _vm.ScriptRequested -= OnScriptRequested;
        _vm.ScriptRequested += OnScriptRequested;
        await _vm.LocateAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _vm.ScriptRequested -= OnScriptRequested;
    }

    private void OnScriptRequested(string script)
    {
        if (!_mapReady) return;   // the ready handler reapplies the current state afterwards
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try { await MapView.EvaluateJavaScriptAsync(script); }
            catch { }
        });
    }

    private void OnMapNavigating(object? sender, WebNavigatingEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Url) || !e.Url.StartsWith("app://", StringComparison.OrdinalIgnoreCase))
            return;
        e.Cancel = true;
        _vm.HandleMapUrl(e.Url);
    }

    private void OnMapNavigated(object? sender, WebNavigatedEventArgs e)
    {
        if (e.Result != WebNavigationResult.Success) return;
        // After this, OnScriptRequested stops dropping scripts.
        _mapReady = true;
        _vm.ReapplyState();
    }
}
