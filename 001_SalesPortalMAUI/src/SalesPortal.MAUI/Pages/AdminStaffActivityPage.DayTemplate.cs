/*
 * Builds in code the visual tree for one day group on the staff activity page. It creates a header
 * with the day's title, its count and a Map button, followed by a rounded, bordered card that
 * lists the day's entries. Every element binds to properties of an ActivityDay. Colors are set as
 * dynamic resources, so theme changes apply to trees that already exist. Rows inside the card come
 * from ActivityRowTemplate, which receives this template's root.
 */
using global::Microsoft.Maui;
using global::Microsoft.Maui.Controls;
using global::SalesPortal.MAUI.ViewModels;
namespace SalesPortal.MAUI.Pages {
    public partial class AdminStaffActivityPage : global::Microsoft.Maui.Controls.ContentPage {
        private sealed partial class DayTemplate
        {
            /// <summary>
            /// Returns object so it can serve as a DataTemplate.LoadTemplate delegate, and each
            /// call builds a separate tree for one day item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var dayLayout = new VerticalStackLayout();
                dayLayout.SetValue(VerticalStackLayout.SpacingProperty, 6d);

                var headerGrid = new Grid();
                // The star column gives the title stack all remaining width, while the Auto column
                // sizes itself to the Map button so long headers cannot squeeze it.
                headerGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)));
                headerGrid.SetValue(Grid.PaddingProperty, new Thickness(4d, 0d));

                var titleStack = new VerticalStackLayout();
                titleStack.SetValue(Grid.ColumnProperty, 0);

                var headerLabel = new Label();
                headerLabel.SetBinding(Label.TextProperty, new Binding(nameof(ActivityDay.Header)));
                headerLabel.SetValue(Label.FontSizeProperty, 14d);
                headerLabel.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
                headerLabel.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
                titleStack.Children.Add(headerLabel);

                var countLabel = new Label();
                countLabel.SetBinding(Label.TextProperty, new Binding(nameof(ActivityDay.Count)));
                countLabel.SetValue(Label.FontSizeProperty, 12d);
                countLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
                titleStack.Children.Add(countLabel);

                headerGrid.Children.Add(titleStack);

                var mapButton = new Button();
                mapButton.SetValue(Grid.ColumnProperty, 1);
                mapButton.SetValue(Button.TextProperty, "Map");
                mapButton.SetValue(Button.FontSizeProperty, 12d);
                mapButton.SetValue(Button.PaddingProperty, new Thickness(14d, 0d));
                mapButton.SetValue(VisualElement.HeightRequestProperty, 32d);
                mapButton.SetValue(Button.CornerRadiusProperty, 16);
                mapButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "BrandTint");
                mapButton.SetDynamicResource(Button.TextColorProperty, "Brand");
                mapButton.SetDynamicResource(Button.BorderColorProperty, "BrandTintStrong");
                mapButton.SetValue(Button.BorderWidthProperty, 1d);
                // The button's own BindingContext is the ActivityDay, so the command is resolved
                // by walking up to the nearest ancestor whose BindingContext is an
                // AdminStaffActivityViewModel; with no such ancestor, no command is bound.
                mapButton.SetBinding(Button.CommandProperty, new Binding("OpenDayMapCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminStaffActivityViewModel))));
                // SelfPath passes the whole ActivityDay as the parameter, which tells the command
                // which day to map.
                mapButton.SetBinding(Button.CommandParameterProperty, new Binding(Binding.SelfPath));
                headerGrid.Children.Add(mapButton);

                dayLayout.Children.Add(headerGrid);

                var itemsFrame = new Frame();
                itemsFrame.SetValue(TemplatedView.PaddingProperty, new Thickness(0d));
                itemsFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
                itemsFrame.SetDynamicResource(Frame.BorderColorProperty, "Border");
                itemsFrame.SetValue(Frame.CornerRadiusProperty, 12f);
                itemsFrame.SetValue(Frame.HasShadowProperty, false);
                // Clipping keeps row content inside the rounded corners.
                itemsFrame.SetValue(TemplatedView.IsClippedToBoundsProperty, true);

                var itemsLayout = new VerticalStackLayout();
                // BindableLayout creates one child for every element of Items, all at once, with
                // no recycling.
                itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(ActivityDay.Items)));

                var itemTemplate = new DataTemplate();
                // A new ActivityRowTemplate is created for each day tree, and it is handed the
                // same root as this template.
                itemTemplate.LoadTemplate = new ActivityRowTemplate { root = root }.LoadDataTemplate;
                itemsLayout.SetValue(BindableLayout.ItemTemplateProperty, itemTemplate);

                itemsFrame.SetValue(ContentView.ContentProperty, itemsLayout);
                dayLayout.Children.Add(itemsFrame);
                return dayLayout;
            }
        }
    }
}
