using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// One order of one shop. The page's XAML is not in the repository (ShopOrderDetailPage.cs holds the compiled
/// bindings it once produced); this lays out the pieces that survive: the order's lines
/// (CreateOrderLineTemplate), its amounts and actions (CreateOrderAmountsAndActions) and its history
/// (CreateAuditRowTemplate), under the shop and order heading.
/// </summary>
public partial class ShopOrderDetailPage
{
    public ShopOrderDetailPage(ShopOrderDetailViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>The order is read each time the page shows, so an edit made meanwhile is on it.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await ((ShopOrderDetailViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    private void InitializeComponent()
    {
        Title = "Order";
        SetDynamicResource(BackgroundColorProperty, "PageBg");
        var stringToBool = (IValueConverter)Application.Current!.Resources["StringToBool"];

        var shop = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        shop.SetBinding(Label.TextProperty, nameof(ShopOrderDetailViewModel.ShopName));
        var reference = new Label { FontSize = 13 };
        reference.SetBinding(Label.TextProperty, $"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.Reference)}");
        var status = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
        status.SetBinding(Label.TextProperty, $"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.StatusLabel)}");
        status.SetBinding(Label.TextColorProperty, $"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.StatusColor)}");

        var saved = new Label { FontSize = 13 };
        saved.SetBinding(Label.TextProperty, nameof(ShopOrderDetailViewModel.JustSavedBanner));
        saved.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.JustSaved));
        saved.SetDynamicResource(Label.TextColorProperty, "Success");
        var message = new Label { FontSize = 13 };
        message.SetBinding(Label.TextProperty, nameof(ShopOrderDetailViewModel.Message));
        message.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShopOrderDetailViewModel.Message), converter: stringToBool));
        message.SetDynamicResource(Label.TextColorProperty, "Warning");

        var lines = new VerticalStackLayout();
        lines.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ShopOrderDetailViewModel.Items));
        BindableLayout.SetItemTemplate(lines, CreateOrderLineTemplate());

        var history = new VerticalStackLayout { Spacing = 8 };
        history.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.HasHistory));
        history.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ShopOrderDetailViewModel.History));
        BindableLayout.SetItemTemplate(history, CreateAuditRowTemplate());

        var refresh = new RefreshView
        {
            Content = new ScrollView
            {
                Content = new VerticalStackLayout
                {
                    Padding = new Thickness(12),
                    Spacing = 8,
                    Children = { shop, reference, status, saved, message, lines, CreateOrderAmountsAndActions(), history },
                },
            },
        };
        refresh.SetBinding(RefreshView.CommandProperty, nameof(ShopOrderDetailViewModel.LoadCommand));
        Content = refresh;
    }
}
