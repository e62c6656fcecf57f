/*
 * Builds, in code, the card shown for each board row: a tappable frame that stacks labels bound to
 * BoardRow properties. LoadDataTemplate creates a new visual tree on each call, so every row gets
 * its own controls, and each binding resolves against whatever row becomes the card's binding
 * context. Colors come from named theme resources. Visibility bindings that need converters get
 * them through FindConverter, which looks first in the resources of root and then in the
 * application's resources.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ManagerBoardPage : ContentPage
{
    private sealed partial class BoardRowTemplate
    {
        internal object LoadDataTemplate()
        {
            var card = new Frame
            {
                Margin = new Thickness(12, 8, 12, 0),
                Padding = new Thickness(14),
                CornerRadius = 12f,
                HasShadow = false
            };
            // Dynamic resources re-read the "Surface" and "Border" entries whenever those resource
            // values change, so the card follows a runtime theme change without being rebuilt.
            card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
            card.SetDynamicResource(Frame.BorderColorProperty, "Border");

            var tap = new TapGestureRecognizer();
            // The command comes from the nearest ancestor whose binding context is a
            // ManagerBoardViewModel, not from the row, because the card's own context is the
            // BoardRow.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                "OpenRowCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ManagerBoardViewModel))));
            // The "." path passes the whole row object as the parameter, so the view model's
            // command receives the tapped BoardRow.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            card.GestureRecognizers.Add(tap);

            var body = new VerticalStackLayout { Spacing = 3 };

            // The star column takes the remaining width for the shop name. The auto column is
            // sized to the status text, which keeps the status at the right edge.
            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };

            var shopName = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(shopName, 0);
            shopName.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.ShopName)));
            shopName.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
            header.Children.Add(shopName);

            var statusLabel = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.StatusLabel)));
            statusLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(BoardRow.StatusColor)));
            header.Children.Add(statusLabel);

            body.Children.Add(header);

            var billLabel = new Label { FontSize = 12 };
            billLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.BillNumber), stringFormat: "Bill {0}"));
            billLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            // Visibility depends on the converter stored under "StringToBool". If FindConverter
            // finds no such converter, this binding runs with no converter.
            billLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.BillNumber), converter: FindConverter("StringToBool")));
            body.Children.Add(billLabel);

            var assignmentLabel = new Label { FontSize = 12 };
            assignmentLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.Assignment)));
            assignmentLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
            // This label and the "Unassigned" label below both depend on HasAssignment. The second
            // one reads it through the converter stored under "InvertBoolConverter".
            assignmentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.HasAssignment)));
            body.Children.Add(assignmentLabel);

            var unassignedLabel = new Label { Text = "Unassigned", FontSize = 12 };
            unassignedLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
            unassignedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.HasAssignment), converter: FindConverter("InvertBoolConverter")));
            body.Children.Add(unassignedLabel);

            var failureLabel = new Label { FontSize = 12 };
            failureLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.FailureReason)));
            failureLabel.SetDynamicResource(Label.TextColorProperty, "Danger");
            failureLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.FailureReason), converter: FindConverter("StringToBool")));
            body.Children.Add(failureLabel);

            var returnsLabel = new Label { FontSize = 12 };
            returnsLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.ReturnedLabel)));
            returnsLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
            returnsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.HasReturns)));
            body.Children.Add(returnsLabel);

            var pendingReturnsLabel = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold };
            pendingReturnsLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.PendingReturnLabel)));
            pendingReturnsLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
            pendingReturnsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.HasPendingReturns)));
            body.Children.Add(pendingReturnsLabel);

            var officeLabel = new Label { FontSize = 12 };
            officeLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.OfficeLabel)));
            officeLabel.SetDynamicResource(Label.TextColorProperty, "Success");
            officeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(BoardRow.HasOfficeCollection)));
            body.Children.Add(officeLabel);

            // Two equal star columns split the width in half between the amount owed and the
            // amount collected.
            var numRow = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(0, 4, 0, 0)
            };

            var outstandingLabel = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(outstandingLabel, 0);
            // N2 gives two decimals with group separators in the current culture. Under an English
            // culture, 1234.5 is shown as "Owed 1,234.50".
            outstandingLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.Outstanding), stringFormat: "Owed {0:N2}"));
            outstandingLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
            numRow.Children.Add(outstandingLabel);

            var collectedLabel = new Label { FontSize = 13 };
            Grid.SetColumn(collectedLabel, 1);
            collectedLabel.SetBinding(Label.TextProperty, new Binding(nameof(BoardRow.TotalCollected), stringFormat: "Collected {0:N2}"));
            collectedLabel.SetDynamicResource(Label.TextColorProperty, "Success");
            numRow.Children.Add(collectedLabel);

            body.Children.Add(numRow);

            card.Content = body;
            return card;
        }

        /// <summary>
        /// Returns null when neither resource dictionary holds the key, or when the stored value is
        /// not an IValueConverter. A value found locally that is not a converter also yields null,
        /// and the application lookup is then skipped.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            // The local dictionary is checked first, so a converter under the same key in root's
            // resources takes precedence over the application-wide one.
            if (root is VisualElement element && element.Resources.TryGetValue(key, out var local))
                return local as IValueConverter;
            // Application.Current can be null when no application instance exists, so it is
            // checked before its resources are read.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var shared))
                return shared as IValueConverter;
            return null;
        }
    }
}
