/*
 * Builds the item template for order audit entries: each ShopOrderAuditRow becomes a vertical
 * stack of six labels, the last three hidden unless the row's matching Has flag is true.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage
{
    /// <summary>Who / when / context, plus optional summary, reason and admin ledger lines.</summary>
    private static DataTemplate CreateAuditRowTemplate()
    {
        // The factory runs once per created item, so every row gets its own labels, and the
        // bindings resolve against that item's BindingContext.
        return new DataTemplate(() =>
        {
            var who = new Label();
            // Typed lambda bindings need a ShopOrderAuditRow as the context.
            who.SetBinding(Label.TextProperty, static (ShopOrderAuditRow row) => row.Who);

            var when = new Label();
            when.SetBinding(Label.TextProperty, static (ShopOrderAuditRow row) => row.When);

            var context = new Label();
            context.SetBinding(Label.TextProperty, static (ShopOrderAuditRow row) => row.Context);

            var summary = new Label();
            summary.SetBinding(Label.TextProperty, static (ShopOrderAuditRow row) => row.Summary);
            // Text and visibility bind separately, so a row with HasSummary false shows no summary
            // line even if Summary holds text.
            summary.SetBinding(VisualElement.IsVisibleProperty, static (ShopOrderAuditRow row) => row.HasSummary);

            var reason = new Label();
            reason.SetBinding(Label.TextProperty, static (ShopOrderAuditRow row) => row.ReasonLabel);
            reason.SetBinding(VisualElement.IsVisibleProperty, static (ShopOrderAuditRow row) => row.HasReason);

            var ledger = new Label();
            ledger.SetBinding(Label.TextProperty, static (ShopOrderAuditRow row) => row.LedgerLabel);
            ledger.SetBinding(VisualElement.IsVisibleProperty, static (ShopOrderAuditRow row) => row.HasLedger);

            // The Children order sets the top-to-bottom order of the lines.
            return new VerticalStackLayout
            {
                Children = { who, when, context, summary, reason, ledger }
            };
        });
    }
}
