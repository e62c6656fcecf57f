/*
 * Builds the manager board page, bound to the admin staff view model, and holds a code-built item
 * template for one board row. The template's factory lays out a bordered card of labels, each
 * bound by property name to a BoardRow. Some labels show or hide through boolean row flags; the
 * bill number and failure reason hide when their text is null or empty. The amount labels are
 * formatted to two decimals.
 */
using CommunityToolkit.Maui.Converters;
using SalesPortal.Core.Models;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ManagerBoardPage : ContentPage
{
    public ManagerBoardPage(AdminStaffViewModel vm)
    {
        // InitializeComponent creates the XAML-declared elements first, so setting BindingContext
        // afterwards lets their bindings resolve against the view model.
        InitializeComponent();
        BindingContext = vm;
    }

    private static DataTemplate CreateBoardRowTemplate()
    {
        // The factory runs for each realized item, so every row gets its own labels; their
        // bindings resolve against that item's BindingContext, a BoardRow.
        return new DataTemplate(() =>
        {
            // Shared by the bill number and failure reason bindings of this row, it turns null or
            // "" into false so the label hides.
            var notEmpty = new IsStringNotNullOrEmptyConverter();

            var shopName = new Label { FontAttributes = FontAttributes.Bold };
            shopName.SetBinding(Label.TextProperty, nameof(BoardRow.ShopName));

            // Thickness(8, 2) pads 8 left and right and 2 top and bottom; the background comes
            // from StatusColor.
            var status = new Label { Padding = new Thickness(8, 2), TextColor = Colors.White };
            status.SetBinding(Label.TextProperty, nameof(BoardRow.StatusLabel));
            status.SetBinding(VisualElement.BackgroundColorProperty, nameof(BoardRow.StatusColor));

            var billNumber = new Label();
            billNumber.SetBinding(Label.TextProperty, nameof(BoardRow.BillNumber));
            billNumber.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(BoardRow.BillNumber), converter: notEmpty));

            // The caption's text is fixed, so it takes the same HasAssignment binding as the
            // assignment label, and the pair hides together.
            var assignmentCaption = new Label { Text = "Assigned to" };
            assignmentCaption.SetBinding(VisualElement.IsVisibleProperty, nameof(BoardRow.HasAssignment));

            var assignment = new Label();
            assignment.SetBinding(Label.TextProperty, nameof(BoardRow.Assignment));
            assignment.SetBinding(VisualElement.IsVisibleProperty, nameof(BoardRow.HasAssignment));

            var failureReason = new Label { TextColor = Colors.Red };
            failureReason.SetBinding(Label.TextProperty, nameof(BoardRow.FailureReason));
            failureReason.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(nameof(BoardRow.FailureReason), converter: notEmpty));

            var returned = new Label();
            returned.SetBinding(Label.TextProperty, nameof(BoardRow.ReturnedLabel));
            returned.SetBinding(VisualElement.IsVisibleProperty, nameof(BoardRow.HasReturns));

            var pendingReturn = new Label();
            pendingReturn.SetBinding(Label.TextProperty, nameof(BoardRow.PendingReturnLabel));
            pendingReturn.SetBinding(VisualElement.IsVisibleProperty, nameof(BoardRow.HasPendingReturns));

            var office = new Label();
            office.SetBinding(Label.TextProperty, nameof(BoardRow.OfficeLabel));
            office.SetBinding(VisualElement.IsVisibleProperty, nameof(BoardRow.HasOfficeCollection));

            var outstanding = new Label();
            // N2 gives grouping and two decimals, for example 1234.5 renders as 1,234.50 under an
            // en-US culture.
            outstanding.SetBinding(Label.TextProperty,
                new Binding(nameof(BoardRow.Outstanding), stringFormat: "{0:N2}"));

            var totalCollected = new Label();
            totalCollected.SetBinding(Label.TextProperty,
                new Binding(nameof(BoardRow.TotalCollected), stringFormat: "{0:N2}"));

            // Child order sets the card's top-to-bottom order, and hidden labels take no space in
            // the stack.
            return new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(0, 4),
                Content = new VerticalStackLayout
                {
                    Spacing = 4,
                    Children =
                    {
                        new HorizontalStackLayout { Spacing = 8, Children = { shopName, status } },
                        billNumber,
                        new HorizontalStackLayout { Spacing = 4, Children = { assignmentCaption, assignment } },
                        failureReason,
                        returned,
                        pendingReturn,
                        office,
                        new HorizontalStackLayout { Spacing = 12, Children = { outstanding, totalCollected } }
                    }
                }
            };
        });
    }
}
