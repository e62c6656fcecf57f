using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// The small form behind New Shop: a name, an owner, a phone number, a category, a city and an address.
///
/// Saving it is one call to the capture service, and what comes back says whether the shop
/// was registered and whether a location was taken for it.
///
/// When the service turns the shop down, what you get back says so and is shown on the form.
/// Once registered, you are told whether an order can be taken here and sent back.
/// </summary>
public partial class NewShopViewModel : ObservableObject
{
    private readonly IShopCaptureService _shopCapture;

    [ObservableProperty]
    private string _shopName;

    [ObservableProperty]
    private string _ownerName;

    [ObservableProperty]
    private string _phone;

    [ObservableProperty]
    private string _category;

    [ObservableProperty]
    private string _city;

    [ObservableProperty]
    private string _address;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _error;

    public NewShopViewModel(IShopCaptureService shopCapture)
    {
        _shopCapture = shopCapture;
        _shopName = "";
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // A blank or whitespace-only name stops here, before IsBusy is set or the service is
        // called.
        if (string.IsNullOrWhiteSpace(ShopName))
        {
            Error = "Shop name is required";
            return;
        }

        // Every path below, including the early return and a thrown exception, reaches the finally
        // block, so IsBusy is always cleared.
        IsBusy = true;
        try
        {
            var (id, placed, result) = await _shopCapture.RegisterShopAsync(
                ShopName, OwnerName, Phone, Category, City, Address);

            // A rejected shop keeps the form open and shows the service's message.
            if (!result.IsSafe)
            {
                Error = result.Message;
                return;
            }

            await Shell.Current.DisplayAlert(
                "Shop registered",
                placed
                    ? $"{ShopName} is on the system and your office can see it now. Its location was taken from where you are standing, so you can take an order here."
                    : $"{ShopName} is on the system and your office can see it now.{Environment.NewLine}{Environment.NewLine}It has NO location, so an order cannot be taken here yet. Open the shop and tap Set location once you are at its door with location switched on.",
                "OK"
            );

            // This runs only after OK is tapped on the alert.
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            // A failure here, or in the alert or navigation, is shown on the form.
            Error = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
