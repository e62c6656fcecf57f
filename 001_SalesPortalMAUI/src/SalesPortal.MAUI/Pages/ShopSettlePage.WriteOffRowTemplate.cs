/*
 * Builds the visual for one write-off row as a code-built data template. Each row is a themed
 * frame around a vertical stack: a header grid with the reason and amount, a subtitle, an optional
 * reversal note and a reverse button. Text, amount colour and visibility bind to the row item,
 * while theme colours come from dynamic resources. The button's command comes from the list's
 * binding context rather than the item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace SalesPortal.MAUI.Pages
{
	public partial class ShopSettlePage : ContentPage
	{
		private sealed partial class WriteOffRowTemplate
		{
			internal object LoadDataTemplate()
			{
				// The frame's bottom margin of 8 spaces consecutive rows apart.
				var frame = new Frame
				{
					CornerRadius = 12f,
					Padding = new Thickness(14),
					Margin = new Thickness(0, 0, 0, 8),
					HasShadow = false
				};
				// Dynamic resources, unlike fixed colours, follow later changes to the "Surface"
				// and "Border" resource values.
				frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
				frame.SetDynamicResource(Frame.BorderColorProperty, "Border");

				var stack = new VerticalStackLayout { Spacing = 4 };

				// The star column lets the reason take the remaining width, while the auto column
				// sizes to the amount.
				var headerGrid = new Grid
				{
					ColumnDefinitions =
					{
						new ColumnDefinition(GridLength.Star),
						new ColumnDefinition(GridLength.Auto)
					}
				};

				var reasonLabel = new Label { FontSize = 14 };
				Grid.SetColumn(reasonLabel, 0);
				reasonLabel.SetBinding(Label.TextProperty, "Reason");
				reasonLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
				headerGrid.Children.Add(reasonLabel);

				var amountLabel = new Label
				{
					FontSize = 16,
					FontAttributes = FontAttributes.Bold
				};
				Grid.SetColumn(amountLabel, 1);
				amountLabel.SetBinding(Label.TextProperty, "AmountLabel");
				// The amount colour binds to the item, not a theme resource, so each row supplies
				// its own colour.
				amountLabel.SetBinding(Label.TextColorProperty, "AmountColor");
				headerGrid.Children.Add(amountLabel);

				stack.Children.Add(headerGrid);

				var subtitleLabel = new Label { FontSize = 12 };
				subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
				subtitleLabel.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
				stack.Children.Add(subtitleLabel);

				var reversalLabel = new Label { FontSize = 11 };
				reversalLabel.SetBinding(Label.TextProperty, "ReversalLine");
				reversalLabel.SetDynamicResource(Label.TextColorProperty, "Warning");
				// The reversal note shows only when the item's HasReversalLine is true.
				reversalLabel.SetBinding(VisualElement.IsVisibleProperty, "HasReversalLine");
				stack.Children.Add(reversalLabel);

				var reverseButton = new Button
				{
					Text = "Put the debt back",
					FontSize = 12,
					HeightRequest = 38,
					CornerRadius = 9,
					Margin = new Thickness(0, 4, 0, 0),
					HorizontalOptions = LayoutOptions.Start,
					Padding = new Thickness(14, 0)
				};
				reverseButton.SetBinding(VisualElement.IsVisibleProperty, "CanReverse");
				// The row's own binding context is the item, so the command is read through the
				// BindingContext of the element named "WriteOffList" found from root.
				reverseButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ReverseCommand", source: root.FindByName("WriteOffList")));
				// The "." path passes the row item itself to ReverseCommand.
				reverseButton.SetBinding(Button.CommandParameterProperty, ".");
				reverseButton.BackgroundColor = Colors.Transparent;
				reverseButton.SetDynamicResource(Button.TextColorProperty, "TextSubtle");
				reverseButton.SetDynamicResource(Button.BorderColorProperty, "BorderStrong");
				reverseButton.BorderWidth = 1;
				stack.Children.Add(reverseButton);

				frame.Content = stack;
				return frame;
			}
		}
	}
}
