/*
 * Builds the page in code: a CollectionView whose item template stacks two labels showing each
 * CollectorRow's subtitle and total text.
 */
namespace SalesPortal.MAUI.Pages;

using SalesPortal.MAUI.ViewModels;

public partial class CollectionsPage : ContentPage
{
    public CollectionsPage()
    {
        Content = new CollectionView
        {
            ItemTemplate = new DataTemplate(() =>
            {
                var subtitle = new Label();
                subtitle.SetBinding(Label.TextProperty, static (CollectorRow row) => row.Subtitle);

                var total = new Label();
                total.SetBinding(Label.TextProperty, static (CollectorRow row) => row.TotalLabel);

                return new VerticalStackLayout { Children = { subtitle, total } };
            })
        };
    }
}
