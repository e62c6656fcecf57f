/*
 * Fetches the client list from the API and keeps that full list in _allClients, so Clients can be
 * narrowed by SearchText without another request. Both a load and any change to SearchText run
 * Filter. Filter matches the name ignoring case, or the phone number with the default
 * case-sensitive comparison.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class ClientsViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private List<ClientModel> _clients = new();
    [ObservableProperty] private string _searchText = "";

    private List<ClientModel> _allClients = new();

    public ClientsViewModel(IApiService api) => _api = api;

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // A null response becomes an empty list, so Filter never works on null.
            _allClients = await _api.GetAsync<List<ClientModel>>("clients") ?? new();
            Filter();
        }
        catch (Exception ex) { await Shell.Current.DisplayAlert("Error", $"Could not load clients: {ex.Message}", "OK"); }
        finally { IsBusy = false; }
    }

    private void Filter()
    {
        // Blank or whitespace-only search text assigns the full list itself rather than a filtered
        // copy.
        Clients = string.IsNullOrWhiteSpace(SearchText)
            ? _allClients
            : _allClients.Where(c =>
                  c.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                  c.PhoneNumber.Contains(SearchText)).ToList();
    }

    partial void OnSearchTextChanged(string value) => Filter();
}
