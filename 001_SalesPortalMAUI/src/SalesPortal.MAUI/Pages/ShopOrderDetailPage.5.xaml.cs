/*
 * Loads an order's detail into a shared view model: the first navigation query runs the load
 * command, and any later query carrying IsFromBranch pops this page.
 */
using SalesPortal.Core.Models;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage, IQueryAttributable
{
    private readonly AdminStaffViewModel _viewModel;
    /// <summary>
    /// Set by the first query so that later queries never reload the order.
    /// </summary>
    private bool _loaded;

    public ShopOrderDetailPage(AdminStaffViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        _viewModel = viewModel;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (!_loaded)
        {
            _loaded = true;
            if (query.TryGetValue("OrderId", out var val))
            {
                // Only the key's presence counts, so any value, even false, sets the flag.
                bool isFromBranch = query.ContainsKey("IsFromBranch");
                Dispatcher.DispatchAsync(() => _viewModel.ViewOrderDetailCommand.ExecuteAsync(((string)val, isFromBranch)));
            }

            return;
        }

        // Later queries only close the page.
        if (query.TryGetValue("IsFromBranch", out _))
        {
            _ = Navigation.PopAsync();
        }
    }
}
