/*
 * Builds a shop settlement screen in code, binding every control to the ShopSettleViewModel passed
 * to the constructor. Labels show the shop name, outstanding amount, credit limit, written-off
 * amount and a message. Two buttons run the view model's record-payment and settle-balance
 * commands. Sections show or hide through the view model's boolean flags, and everything stacks in
 * one scrolling column that ends with a busy indicator.
 */
using CommunityToolkit.Maui.Converters;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public class ShopSettlePage : ContentPage
{
    public ShopSettlePage(ShopSettleViewModel viewModel)
    {
        // Each control added under Content inherits this binding context, so every SetBinding
        // below names only a property path on the view model.
        BindingContext = viewModel;

        var shopNameLabel = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold };
        shopNameLabel.SetBinding(Label.TextProperty, nameof(ShopSettleViewModel.ShopName));

        var outstandingLabel = new Label { FontSize = 18 };
        outstandingLabel.SetBinding(Label.TextProperty, nameof(ShopSettleViewModel.OutstandingLabel));
        outstandingLabel.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasOutstanding));

        var summary = new VerticalStackLayout { Spacing = 4, Children = { outstandingLabel } };
        // The summary container is also tied to HasOutstanding, so the whole block disappears when
        // nothing is owed.
        summary.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasOutstanding));

        var creditLimitLabel = new Label();
        creditLimitLabel.SetBinding(Label.TextProperty, nameof(ShopSettleViewModel.CreditLimitLabel));
        creditLimitLabel.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasCreditLimit));

        var messageLabel = new Label { TextColor = Colors.DarkRed };
        messageLabel.SetBinding(Label.TextProperty, nameof(ShopSettleViewModel.Message));
        // The converter turns Message into a bool, so the label takes space only when Message
        // holds text; null or empty hides it.
        messageLabel.SetBinding(IsVisibleProperty,
            new Binding(nameof(ShopSettleViewModel.Message), converter: new IsStringNotNullOrEmptyConverter()));

        var recordPaymentButton = new Button { Text = "Record payment" };
        recordPaymentButton.SetBinding(Button.CommandProperty, nameof(ShopSettleViewModel.RecordPaymentCommand));

        var settleOutstandingLabel = new Label();
        // A second Label is needed for the same text because a view can sit in only one parent
        // layout.
        settleOutstandingLabel.SetBinding(Label.TextProperty, nameof(ShopSettleViewModel.OutstandingLabel));

        var writtenOffLabel = new Label();
        writtenOffLabel.SetBinding(Label.TextProperty, nameof(ShopSettleViewModel.AlreadyWrittenOffLabel));
        writtenOffLabel.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasAlreadyWrittenOff));

        var settleBalanceButton = new Button { Text = "Settle balance" };
        settleBalanceButton.SetBinding(Button.CommandProperty, nameof(ShopSettleViewModel.SettleBalanceCommand));

        var settleSection = new VerticalStackLayout
        {
            Spacing = 6,
            Children = { settleOutstandingLabel, writtenOffLabel, settleBalanceButton }
        };
        // With HasOutstanding false the settle button is hidden along with its labels, so the
        // settle command cannot be tapped from this screen.
        settleSection.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasOutstanding));

        var openInvoicesHeader = new Label { Text = "Open invoices", FontAttributes = FontAttributes.Bold };
        openInvoicesHeader.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasOpenInvoices));

        // No ItemTemplate is set, so items use the CollectionView's default display of each item's
        // ToString result.
        var openInvoicesList = new CollectionView();
        openInvoicesList.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasOpenInvoices));
        openInvoicesList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ShopSettleViewModel.OpenInvoices));

        // This header has no visibility binding of its own; it hides through writeOffsSection,
        // which is bound to HasWriteOffs.
        var writeOffsHeader = new Label { Text = "Write-offs", FontAttributes = FontAttributes.Bold };
        var writeOffsList = new CollectionView();
        writeOffsList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ShopSettleViewModel.WriteOffs));

        var writeOffsSection = new VerticalStackLayout { Spacing = 4, Children = { writeOffsHeader, writeOffsList } };
        writeOffsSection.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.HasWriteOffs));

        var busyIndicator = new ActivityIndicator();
        // IsBusy drives both spinning and visibility, so the indicator takes no space while idle.
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ShopSettleViewModel.IsBusy));
        busyIndicator.SetBinding(IsVisibleProperty, nameof(ShopSettleViewModel.IsBusy));

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 16,
                Spacing = 12,
                Children =
                {
                    shopNameLabel,
                    summary,
                    creditLimitLabel,
                    messageLabel,
                    recordPaymentButton,
                    settleSection,
                    openInvoicesHeader,
                    openInvoicesList,
                    writeOffsSection,
                    busyIndicator
                }
            }
        };
    }
}
