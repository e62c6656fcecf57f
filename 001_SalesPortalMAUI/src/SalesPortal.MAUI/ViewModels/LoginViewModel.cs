/*
 * Signs a user in with email and password and then prepares the app for that user. After checking
 * the input, it posts the credentials with a device description and stores the returned tokens and
 * session. It then refreshes feature access, applies role, features and name to the AppShell, and
 * navigates to that role's root route. Reference data caching and location tracking start on a
 * background task so they do not delay navigation. Failures appear through ErrorMessage and
 * HasError, and IsBusy is cleared in finally.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Devices;
using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _auth;
    private readonly IFeatureStateService _features;
    private readonly IReferenceData _reference;
    private readonly ILocationTrackingService _tracking;

    [ObservableProperty]
    private string _email;

    [ObservableProperty]
    private string _password;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _errorMessage;

    [ObservableProperty]
    private bool _hasError;

    public LoginViewModel(
        IApiService api,
        IAuthStateService auth,
        IFeatureStateService features,
        IReferenceData reference,
        ILocationTrackingService tracking)
    {
        _api = api;
        _auth = auth;
        _features = features;
        _reference = reference;
        _tracking = tracking;
        _email = "";
        _password = "";
        _errorMessage = "";
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        // Whitespace-only input counts as empty, so no request is sent and IsBusy is never raised.
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Please enter email and password";
            HasError = true;
            return;
        }

        IsBusy = true;
        HasError = false;

        try
        {
            var result = await _api.PostAsync<LoginResult>("auth/login", new
            {
                email = Email,
                password = Password,
                deviceType = "App",
                deviceName = $"{DeviceInfo.Current.Manufacturer} {DeviceInfo.Current.Model} ({DeviceInfo.Current.Platform})"
            });

            // A null result is thrown as an exception so it reaches the same catch path as a
            // failed request.
            if (result == null) throw new Exception("Login failed");

            await _auth.SaveTokensAsync(result.AccessToken, result.RefreshToken, new UserSession(
                result.User.Id,
                result.User.FullName,
                result.User.Email,
                result.User.Role,
                result.User.TenantId));

            // Resolve the user's available screens before leaving this page.
            var features = await _features.RefreshAsync();

            // The type check skips Apply when the current shell isn't an AppShell, but the
            // navigation below still runs.
            if (Shell.Current is AppShell shell)
                shell.Apply(result.User.Role, features, result.User.FullName);

            await Shell.Current.GoToAsync(AppShell.RootRouteFor(result.User.Role, features));

            // Background: cache reference data + start GPS.
            _ = Task.Run(async () =>
            {
                // An offline failure while fetching reference data is swallowed so tracking still
                // starts; the discarded task surfaces no other exception here.
                try { await _reference.GetAsync(IReferenceData.Fresh); }
                catch (FieldOfflineException) { /* we're in the background */ }

                await _tracking.StartAsync();
            });
        }
        catch (Exception ex)
        {
            // Exception text containing Unauthorized is replaced with a generic credentials
            // message, and any other text is shown unchanged.
            ErrorMessage = ex.Message.Contains("Unauthorized")
                ? "Invalid email or password"
                : ex.Message;
            HasError = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task GoToForgotPasswordAsync()
    {
        await Shell.Current.GoToAsync("forgot-password");
    }
}
