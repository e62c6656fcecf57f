/*
 * Builds the per-employee activity page in code. It creates and binds the view model, then starts
 * it with the employee and a callback that returns the last non-negative focus choice. It also
 * builds the row template for the timeline list. The picker handler and the template are attached
 * after InitializeComponent because that call is what assigns FocusDropdown and RowItemsControl.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using SalesPortal.Core;
using SalesPortal.Core.Models;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Per-staff activity drill-down. Renders the event timeline for a single
/// employee in a chosen date range.
/// </summary>
[SuppressMessage("Performance", "CA1861:Avoid constant arrays as arguments")]
public partial class AdminStaffActivityPage : ContentPage
{
    public AdminStaffActivityPage(EmployeeDto employee)
    {
        AdminStaffViewModel vm = new();
        BindingContext = vm;

        // The view model's initial focus is copied here. Both the Start callback and the picker
        // handler capture this local, so they read and write the same value.
        int focusIndex = vm.FocusIndex;

        InitializeComponent();

        // Start gets a lambda rather than the number, so each read returns the current focusIndex,
        // not the value at construction.
        vm.Start(employee, () => focusIndex);

        // MAUI's Picker.SelectedIndexChanged transiently fires -1 mid-layout
        // (even with ItemsSource set), so the user's Focus choice gets clobbered
        // before the reload reads it. Keep a parallel index unaffected by that
        // transient -1.
        FocusDropdown.SelectedIndexChanged += (_, _2) =>
        {
            int selected = FocusDropdown.SelectedIndex;
            // A negative index leaves the stored choice alone and pushes it back into the view
            // model, clamped to the option range. For example, with three options and focusIndex
            // 5, Clamp gives 2.
            if (selected >= 0)
            {
                focusIndex = selected;
            }
            else
            {
                vm.FocusIndex = Math.Clamp(focusIndex, 0, vm.FocusOptions.Count - 1);
            }
        };

        // Each ActivityRow becomes a four-column grid: time, coloured bullet, stacked text and
        // amount. Only the text column is Star, so long titles truncate at the tail instead of
        // pushing the amount out.
        RowItemsControl.ItemTemplate = new DataTemplate(() =>
        {
            Grid outer = new()
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
                ColumnSpacing = 10,
                Padding = new Thickness(0, 8, 0, 8),
            };

            // Colours come from application resources when each row is built; a missing key throws
            // from the dictionary indexer.
            Label time = new() { TextColor = (Color)Application.Current!.Resources["Muted"], FontSize = 12, VerticalOptions = LayoutOptions.Center };
            time.SetBinding(Label.TextProperty, static (ActivityRow a) => a.TimeLabel);
            Grid.SetColumn(time, 0);

            // The kind label gets no column because it sits inside the content stack, not the
            // outer grid.
            Label kind = new() { TextColor = (Color)Application.Current!.Resources["Muted"], FontSize = 11 };
            kind.SetBinding(Label.TextProperty, static (ActivityRow a) => a.Kind);

            BoxView bullet = new()
            {
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
            };
            bullet.SetBinding(BoxView.ColorProperty, static (ActivityRow a) => a.KindColor);
            Grid.SetColumn(bullet, 1);

            VerticalStackLayout content = new() { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(content, 2);

            Label title = new() { TextColor = (Color)Application.Current!.Resources["Ink"], FontSize = 13, LineBreakMode = LineBreakMode.TailTruncation };
            title.SetBinding(Label.TextProperty, static (ActivityRow a) => a.Title);

            Label detail = new() { TextColor = (Color)Application.Current!.Resources["Muted"], FontSize = 11, LineBreakMode = LineBreakMode.TailTruncation };
            detail.SetBinding(Label.TextProperty, static (ActivityRow a) => a.Detail);

            Label position = new() { TextColor = (Color)Application.Current!.Resources["Muted"], FontSize = 11, LineBreakMode = LineBreakMode.TailTruncation };
            position.SetBinding(Label.TextProperty, static (ActivityRow a) => a.PositionLabel);
            // The full position text is also the tooltip, so a truncated label can still be read.
            position.SetBinding(ToolTipProperties.TextProperty, static (ActivityRow a) => a.PositionLabel);

            Label amount = new() { TextColor = (Color)Application.Current!.Resources["Muted"], FontSize = 12, VerticalOptions = LayoutOptions.Center };
            amount.SetBinding(Label.TextProperty, static (ActivityRow a) => a.AmountLabel);
            // Rows without an amount hide the label, so the Auto column shows nothing.
            amount.SetBinding(Label.IsVisibleProperty, static (ActivityRow a) => a.HasAmount);
            Grid.SetColumn(amount, 3);

            content.Children.Add(kind);
            content.Children.Add(title);
            content.Children.Add(detail);
            content.Children.Add(position);

            outer.Children.Add(time);
            outer.Children.Add(bullet);
            outer.Children.Add(content);
            outer.Children.Add(amount);
            return outer;
        });
    }
}
