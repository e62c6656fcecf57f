using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopSettlePage : ContentPage
{
    public ShopSettlePage(ShopSettleViewModel vm)
    {
        InitializeComponent();
        // Each row template gets this page as root before BindingContext is set, so the cards can
        // reach the page's write-off list.
        WriteOffList.ItemTemplate = new DataTemplate(new WriteOffRowTemplate { root = this }.LoadDataTemplate);
        BindingContext = vm;
    }

    /// <summary>The account is read each time the page shows, so a payment recorded meanwhile is on it.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast assumes BindingContext is still the view model from the constructor.
        await ((ShopSettleViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    /// <summary>The write-off card (ShopSettlePage.WriteOffRowTemplate.cs) binds Reverse through the page's write-off list.</summary>
    private sealed partial class WriteOffRowTemplate
    {
        internal ShopSettlePage root = null!;
    }
}
