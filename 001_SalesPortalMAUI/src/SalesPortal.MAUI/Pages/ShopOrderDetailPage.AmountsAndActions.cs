/*
 * Builds, in code, the part of the order detail page that shows the order's GST and total amounts
 * and a row of four action buttons. Every element is tied to the view model by string-path
 * bindings, so nothing here reads data or runs actions directly.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage
{
	/// <summary>
	/// Bindings resolve against the inherited BindingContext, so values appear only once that
	/// context exposes these view model members.
	/// </summary>
	private View CreateOrderAmountsAndActions()
	{
		var gstAmountLabel = new Label();
		// The path Order.GstAmount follows the nested Order object; with no StringFormat, the
		// amount is shown as its default string.
		gstAmountLabel.SetBinding(Label.TextProperty,
			$"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.GstAmount)}");

		var totalAmountLabel = new Label();
		totalAmountLabel.SetBinding(Label.TextProperty,
			$"{nameof(ShopOrderDetailViewModel.Order)}.{nameof(ShopOrderRow.TotalAmount)}");

		var editButton = new Button { Text = "Edit order" };
		editButton.SetBinding(Button.CommandProperty, nameof(ShopOrderDetailViewModel.EditOrderCommand));
		// Each button's IsVisible follows a view model flag, so a hidden button takes no space in
		// the row.
		editButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.ShowEditButton));

		var cancelButton = new Button { Text = "Cancel order" };
		cancelButton.SetBinding(Button.CommandProperty, nameof(ShopOrderDetailViewModel.CancelOrderCommand));
		cancelButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.CanCancel));

		var returnButton = new Button { Text = "Return items" };
		returnButton.SetBinding(Button.CommandProperty, nameof(ShopOrderDetailViewModel.ReturnItemsCommand));
		returnButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.CanRaiseReturn));

		var recordPaymentButton = new Button { Text = "Record payment" };
		recordPaymentButton.SetBinding(Button.CommandProperty, nameof(ShopOrderDetailViewModel.RecordPaymentCommand));
		recordPaymentButton.SetBinding(VisualElement.IsVisibleProperty, nameof(ShopOrderDetailViewModel.CanSchedule));

		return new VerticalStackLayout
		{
			Children =
			{
				gstAmountLabel,
				totalAmountLabel,
				new HorizontalStackLayout
				{
					Children =
					{
						editButton,
						cancelButton,
						returnButton,
						recordPaymentButton
					}
				}
			}
		};
	}
}
