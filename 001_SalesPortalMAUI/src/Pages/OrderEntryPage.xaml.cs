/*
 * Lets a user build a book order row by row and submit it through SalesService. The constructor
 * builds the row template in code, binds the page to itself and adds one empty row. OnAppearing
 * fills the picker collections, and which ones it fills depends on whether the signed-in user is
 * linked to a customer. OnAddRow and OnRemoveRow grow and shrink OrderLines. OnSubmitOrder
 * resolves the customer, turns each titled row into a priced OrderLine, saves the order and then
 * resets the rows.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using WinRT.Interop;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEntryPage : ContentPage
{
    private readonly SalesService _sales;
    private readonly AuthService _auth;

    public ObservableCollection<string> CustomerOptions { get; } = new();
    public ObservableCollection<string> SalespersonOptions { get; } = new();
    public ObservableCollection<OrderLineItem> OrderLines { get; } = new();

    public DataTemplate OrderLineTemplate { get; }

    public OrderEntryPage(SalesService sales, AuthService auth)
    {
        _sales = sales;
        _auth = auth;
        // OrderLineTemplate is a get-only property with no change notification, so it is assigned
        // before BindingContext is set, which is when bindings read it.
        OrderLineTemplate = CreateOrderLineTemplate();
        InitializeComponent();
        BindingContext = this;

        // Add an initial empty row
        OrderLines.Add(new OrderLineItem());
    }

    private DataTemplate CreateOrderLineTemplate()
    {
        return new DataTemplate(() =>
        {
            // Seven columns: title (star), quantity (70), price (90) and unit (70), then
            // auto-sized columns for the GST label, the Remove button and the mandatory checkbox.
            var grid = new Grid
            {
                ColumnSpacing = 6,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(70) },
                    new ColumnDefinition { Width = new GridLength(90) },
                    new ColumnDefinition { Width = new GridLength(70) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var titleLabel = new Label { VerticalOptions = LayoutOptions.Center };
            titleLabel.SetBinding(Label.TextProperty, nameof(OrderLineItem.Title));

            var quantityEntry = new Entry { Placeholder = "Qty", Keyboard = Keyboard.Numeric };
            quantityEntry.SetBinding(Entry.TextProperty, nameof(OrderLineItem.QuantityText), BindingMode.TwoWay);

            var priceEntry = new Entry { Placeholder = "Price", Keyboard = Keyboard.Numeric };
            priceEntry.SetBinding(Entry.TextProperty, nameof(OrderLineItem.PriceText), BindingMode.TwoWay);

            var unitEntry = new Entry { Placeholder = "Unit" };
            unitEntry.SetBinding(Entry.TextProperty, nameof(OrderLineItem.Unit), BindingMode.TwoWay);

            var gstLabel = new Label { VerticalOptions = LayoutOptions.Center };
            gstLabel.SetBinding(Label.TextProperty, nameof(OrderLineItem.GstLabel));
            // The GST label shows only while the row's HasGst is true.
            gstLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderLineItem.HasGst));

            var removeButton = new Button { Text = "Remove" };
            // The "." path binds CommandParameter to the row's own OrderLineItem, and OnRemoveRow
            // uses it to find which row to remove.
            removeButton.SetBinding(Button.CommandParameterProperty, ".");
            removeButton.Clicked += OnRemoveRow;

            var mandatoryCheckBox = new CheckBox();
            mandatoryCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(OrderLineItem.IsMandatory), BindingMode.TwoWay);

            grid.Add(titleLabel, 0);
            grid.Add(quantityEntry, 1);
            grid.Add(priceEntry, 2);
            grid.Add(unitEntry, 3);
            grid.Add(gstLabel, 4);
            grid.Add(removeButton, 5);
            grid.Add(mandatoryCheckBox, 6);

            return grid;
        });
    }

    /// <summary>
    /// Runs on every appearance and adds to the option collections. A user with a CustomerId gets
    /// only their own customer name and no salespersons. Any other user gets every employee and
    /// every customer.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var user = await _auth.GetCurrentUserAsync();
        if (user?.CustomerId != null)
        {
            // Home user
            try
            {
                // If no customer comes back, nothing is added and no alert is shown.
                var cust = await _sales.GetCustomerAsync(user.CustomerId.Value);
                if (cust != null) CustomerOptions.Add(cust.Name);
            }
            catch (Exception ex) { await DisplayAlert("Error", $"Failed to load customer: {ex.Message}", "OK"); }
        }
        else
        {
            // Store manager / admin - load employees as salespersons and customers
            try
            {
                // Employees load before customers, so if the employee call throws, customers are
                // not loaded and a single alert is shown.
                var employees = await _sales.GetAllEmployeesAsync();
                foreach (var emp in employees)
                    SalespersonOptions.Add(emp.Name);

                var customers = await _sales.GetAllCustomersAsync();
                foreach (var c in customers)
                    CustomerOptions.Add(c.Name);
            }
            catch (Exception ex) { await DisplayAlert("Error", $"Failed to load data: {ex.Message}", "OK"); }
        }
    }

    private void OnAddRow(object sender, EventArgs e)
    {
        OrderLines.Add(new OrderLineItem());
    }

    private void OnRemoveRow(object sender, EventArgs e)
    {
        // Clicks whose parameter is not an OrderLineItem are ignored. Removing the last row leaves
        // the list empty until OnAddRow runs.
        if (sender is Button btn && btn.CommandParameter is OrderLineItem item)
            OrderLines.Remove(item);
    }

    private async void OnSubmitOrder(object sender, EventArgs e)
    {
        // The button stays disabled for the whole submission, and the finally block re-enables it
        // on every exit, including the early validation returns.
        SubmitButton.IsEnabled = false;
        try
        {
            OrderStatusLabel.Text = "Submitting...";
            OrderStatusLabel.TextColor = Colors.Gray;

            var user = await _auth.GetCurrentUserAsync();
            Customer? customer;

            if (user?.CustomerId != null)
            {
                // Home user — fetch by the ID linked to their login
                customer = await _sales.GetCustomerAsync(user.CustomerId.Value);
                if (customer is null)
                {
                    OrderStatusLabel.Text = $"Customer account not found for '{user.UserId}'.";
                    OrderStatusLabel.TextColor = Colors.Red;
                    return;
                }
            }
            else
            {
                // Store manager / admin — customer is selected from picker
                if (CustomerPicker.SelectedItem == null)
                {
                    OrderStatusLabel.Text = "Please select a customer.";
                    OrderStatusLabel.TextColor = Colors.Red;
                    return;
                }
                // The picker holds customer names, so the customer record is looked up again by
                // name.
                customer = await _sales.GetCustomerByNameAsync((string)CustomerPicker.SelectedItem);
                if (customer is null)
                {
                    OrderStatusLabel.Text = $"Customer '{CustomerPicker.SelectedItem}' not found.";
                    OrderStatusLabel.TextColor = Colors.Red;
                    return;
                }
            }

            var order = new Order
            {
                CustomerId  = customer.CustomerId,
                OrderDate   = DateTime.Now,
                Status      = OrderStatus.Placed,
                CreatedBy   = user?.UserId ?? "PORTALUSER"
            };

            // Rows with a blank TitleText are skipped. The first unknown title or bad quantity
            // stops the whole submission before anything is saved.
            foreach (var line in OrderLines)
            {
                if (string.IsNullOrWhiteSpace(line.TitleText)) continue;
                var book = await _sales.GetBookByTitleAsync(line.TitleText);
                if (book is null)
                {
                    OrderStatusLabel.Text = $"Book '{line.TitleText}' not found.";
                    OrderStatusLabel.TextColor = Colors.Red;
                    return;
                }
                // The quantity must parse as a positive integer: "3" passes, while "0", "-1" and
                // "2.5" are rejected.
                if (!int.TryParse(line.QuantityText, out var qty) || qty <= 0)
                {
                    OrderStatusLabel.Text = $"Invalid quantity for '{line.TitleText}'.";
                    OrderStatusLabel.TextColor = Colors.Red;
                    return;
                }
                order.OrderLines.Add(new OrderLine
                {
                    BookId    = book.BookId,
                    Quantity  = (short)qty,
                    OrderLineAmount = book.RetailPrice * qty
                });
            }

            // This is reached when every row was blank, so no lines were built.
            if (order.OrderLines.Count == 0)
            {
                OrderStatusLabel.Text = "Add at least one valid book line.";
                OrderStatusLabel.TextColor = Colors.Red;
                return;
            }

            await _sales.CreateOrderAsync(order);
            OrderStatusLabel.Text = "Order submitted successfully!";
            OrderStatusLabel.TextColor = Colors.Green;

            // Rows are reset only after CreateOrderAsync returns. If it throws, the catch keeps
            // the entered rows so the user can retry.
            OrderLines.Clear();
            OrderLines.Add(new OrderLineItem());
        }
        catch (Exception ex)
        {
            // Failures from the user, customer, book and save calls all end up here as a red
            // status message.
            OrderStatusLabel.Text = $"Error: {ex.Message}";
            OrderStatusLabel.TextColor = Colors.Red;
        }
        finally
        {
            SubmitButton.IsEnabled = true;
        }
    }
}
