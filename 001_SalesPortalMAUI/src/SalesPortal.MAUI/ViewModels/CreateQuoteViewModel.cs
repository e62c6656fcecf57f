/*
 * Backs a quote-entry form: it loads clients from the API, keeps header fields and an editable
 * list of line items, and posts them all to "quotes". The client list must be loaded first for a
 * client to be picked, and submitting returns to the previous page only after the post succeeds.
 * IsBusy is true only while a submit runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class CreateQuoteViewModel : ObservableObject
{
    IApiService api;

    [ObservableProperty]
    bool _isBusy;

    [ObservableProperty]
    int _clientId;

    [ObservableProperty]
    string _title = "";

    [ObservableProperty]
    string _notes = "";

    [ObservableProperty]
    decimal _discountPercent;

    [ObservableProperty]
    decimal _taxPercent = 18;

    [ObservableProperty]
    DateTime _validUntil = Ist.Today.AddDays(30);

    [ObservableProperty]
    List<ClientModel> _clients = [];

    [ObservableProperty]
    List<QuoteItemEntry> _items = [new()];

    public CreateQuoteViewModel(IApiService api)
    {
        this.api = api;
    }

    [RelayCommand]
    async Task LoadClientsAsync()
    {
        try
        {
            var list = await api.GetAsync<List<ClientModel>>("clients");
            // A null response becomes an empty list, so bindings never see null.
            Clients = list ?? [];
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not load clients: {ex.Message}", "OK");
        }
    }

    [RelayCommand]
    void AddItem()
    {
        // A new list is assigned rather than appending in place, so the generated setter raises a
        // change notice.
        Items = [.. Items, new QuoteItemEntry()];
    }

    [RelayCommand]
    void RemoveItem(QuoteItemEntry item)
    {
        // Keeps at least one line. Matching is by reference, so an item not in the list changes
        // nothing.
        if (Items.Count > 1)
            Items = Items.Where(i => i != item).ToList();
    }

    [RelayCommand]
    async Task SubmitAsync()
    {
        // Zero is treated as no client chosen, and nothing is sent.
        if (ClientId == 0)
        {
            await Shell.Current.DisplayAlert("Error", "Please select a client", "OK");
            return;
        }

        IsBusy = true;
        try
        {
            // SortOrder is the row's 1-based position, so the third row is sent with 3.
            await api.PostAsync<object>("quotes", new
            {
                ClientId,
                Title,
                Notes,
                DiscountPercent,
                TaxPercent,
                ValidUntil,
                Currency = "INR",
                Items = Items.Select((i, idx) => new
                {
                    i.Description,
                    i.Unit,
                    i.Quantity,
                    i.UnitPrice,
                    i.DiscountPercent,
                    i.TaxPercent,
                    SortOrder = idx + 1
                })
            });

            // This is reached only when the post succeeds. On failure the form stays filled and an
            // alert is shown.
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"Could not create quote: {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }
}

public partial class QuoteItemEntry : ObservableObject
{
    [ObservableProperty]
    string _description = "";

    [ObservableProperty]
    string _unit = "pcs";

    /// <summary>
    /// The four attributed fields each refresh LineTotal when they change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LineTotal))]
    decimal _quantity = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LineTotal))]
    decimal _unitPrice;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LineTotal))]
    decimal _discountPercent;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LineTotal))]
    decimal _taxPercent = 18;

    /// <summary>
    /// Discount applies before tax. For example, 2 × 100 × 0.90 × 1.18 = 212.40.
    /// </summary>
    public decimal LineTotal => Quantity * UnitPrice * (1 - DiscountPercent / 100) * (1 + TaxPercent / 100);
}
