/*
 * Builds the returns list page: the constructor loads the page's markup, and a static helper
 * creates, in code, a data template for one return row. Each row becomes a vertical stack of
 * labels and a nested layout, all bound to properties of a ReturnRow item.
 */
using System.Runtime.CompilerServices;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ReturnsListPage : ContentPage
{
    public ReturnsListPage()
    {
        InitializeComponent();
    }

    private static DataTemplate CreateReturnRowTemplate()
    {
        // The factory lambda runs for each item shown, so every row gets its own set of controls,
        // bound to that item.
        return new DataTemplate(() =>
        {
            var shopName = new Label { FontAttributes = FontAttributes.Bold };
            shopName.SetBinding(Label.TextProperty, static (ReturnRow row) => row.ShopName);

            var status = new Label();
            status.SetBinding(Label.TextProperty, static (ReturnRow row) => row.StatusLabel);
            // The status text and its colour both come from the same row, so they change together.
            status.SetBinding(Label.TextColorProperty, static (ReturnRow row) => row.StatusColor);

            var subtitle = new Label();
            subtitle.SetBinding(Label.TextProperty, static (ReturnRow row) => row.Subtitle);

            var reason = new Label();
            reason.SetBinding(Label.TextProperty, static (ReturnRow row) => row.ReasonLabel);

            var lines = new VerticalStackLayout();
            // The row's Items collection fills this stack through the BindableLayout attached
            // property.
            lines.SetBinding(BindableLayout.ItemsSourceProperty, static (ReturnRow row) => row.Items);

            var notes = new Label();
            notes.SetBinding(Label.TextProperty, static (ReturnRow row) => row.Notes);
            // When HasNotes is false, the notes label is hidden, so it takes no space.
            notes.SetBinding(VisualElement.IsVisibleProperty, static (ReturnRow row) => row.HasNotes);

            var itemCount = new Label();
            itemCount.SetBinding(Label.TextProperty, static (ReturnRow row) => row.ItemCountLabel);

            var total = new Label { FontAttributes = FontAttributes.Bold };
            total.SetBinding(Label.TextProperty, static (ReturnRow row) => row.TotalAmount);

            var outcome = new Label();
            outcome.SetBinding(Label.TextProperty, static (ReturnRow row) => row.OutcomeLabel);
            outcome.SetBinding(VisualElement.IsVisibleProperty, static (ReturnRow row) => row.HasOutcome);

            // Children are stacked top to bottom in the order listed here.
            return new VerticalStackLayout
            {
                Children =
                {
                    shopName,
                    status,
                    subtitle,
                    reason,
                    lines,
                    notes,
                    itemCount,
                    total,
                    outcome
                }
            };
        });
    }
}
