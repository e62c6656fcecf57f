namespace SalesPortal.MAUI.Pages {
    using System.Runtime.CompilerServices;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Layouts;
    
    
    public partial class AdminRouteShopsPage : global::Microsoft.Maui.Controls.ContentPage {
        
        /// <summary>
        /// Builds one shop row: a card with the shop's name, its address when present,
        /// and an "Add" button bound to the page view model's AddShopCommand.
        /// </summary>
        private sealed partial class ShopRowTemplate {
            
            internal object LoadDataTemplate() {
                var view = new global::Microsoft.Maui.Controls.Frame();
                var __root = new global::Microsoft.Maui.Controls.Grid();
                var stack = new global::Microsoft.Maui.Controls.VerticalStackLayout();
                var shopName = new global::Microsoft.Maui.Controls.Label();
                var address = new global::Microsoft.Maui.Controls.Label();
                var addButton = new global::Microsoft.Maui.Controls.Button();
                view.SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(12d, 4d, 12d, 0d));
                view.SetValue(global::Microsoft.Maui.Controls.TemplatedView.PaddingProperty, new global::Microsoft.Maui.Thickness(10));
                view.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "Surface");
                view.SetDynamicResource(global::Microsoft.Maui.Controls.Frame.BorderColorProperty, "Border");
                view.SetValue(global::Microsoft.Maui.Controls.Frame.CornerRadiusProperty, 10f);
                view.SetValue(global::Microsoft.Maui.Controls.Frame.HasShadowProperty, false);
                __root.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnDefinitionsProperty, new global::Microsoft.Maui.Controls.ColumnDefinitionCollection(
            new global::Microsoft.Maui.Controls.ColumnDefinition(global::Microsoft.Maui.GridLength.Star),
            new global::Microsoft.Maui.Controls.ColumnDefinition(global::Microsoft.Maui.GridLength.Auto)));
                __root.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnSpacingProperty, 8d);
                stack.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 0);
                stack.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
                shopName.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("ShopName"));
                shopName.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 14d);
                shopName.SetDynamicResource(global::Microsoft.Maui.Controls.Label.TextColorProperty, "TextPrimary");
                ((global::Microsoft.Maui.Controls.Layout)stack).Children.Add(shopName);
                address.SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("Address"));
                address.SetValue(global::Microsoft.Maui.Controls.Label.FontSizeProperty, 12d);
                address.SetDynamicResource(global::Microsoft.Maui.Controls.Label.TextColorProperty, "TextSubtle");
                address.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("HasAddress"));
                address.SetValue(global::Microsoft.Maui.Controls.Label.LineBreakModeProperty, global::Microsoft.Maui.LineBreakMode.TailTruncation);
                ((global::Microsoft.Maui.Controls.Layout)stack).Children.Add(address);
                ((global::Microsoft.Maui.Controls.Layout)__root).Children.Add(stack);
                addButton.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
                addButton.SetValue(global::Microsoft.Maui.Controls.Button.TextProperty, "Add");
                addButton.SetValue(global::Microsoft.Maui.Controls.Button.FontSizeProperty, 13d);
                addButton.SetValue(global::Microsoft.Maui.Controls.Button.PaddingProperty, new global::Microsoft.Maui.Thickness(14d, 0d));
                addButton.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 38d);
                addButton.SetValue(global::Microsoft.Maui.Controls.Button.CornerRadiusProperty, 9);
                addButton.SetDynamicResource(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, "BrandBg");
                addButton.SetDynamicResource(global::Microsoft.Maui.Controls.Button.TextColorProperty, "OnDarkTitle");
                addButton.SetBinding(global::Microsoft.Maui.Controls.Button.CommandProperty, new global::Microsoft.Maui.Controls.Binding(
                    "AddShopCommand",
                    source: new global::Microsoft.Maui.Controls.RelativeBindingSource(
                        global::Microsoft.Maui.Controls.RelativeBindingSourceMode.FindAncestorBindingContext,
                        typeof(global::SalesPortal.MAUI.ViewModels.AdminRouteShopsViewModel))));
                addButton.SetBinding(global::Microsoft.Maui.Controls.Button.CommandParameterProperty, new global::Microsoft.Maui.Controls.Binding("."));
                ((global::Microsoft.Maui.Controls.Layout)__root).Children.Add(addButton);
                view.SetValue(global::Microsoft.Maui.Controls.ContentView.ContentProperty, __root);
                return view;
            }
        }
    }
}
