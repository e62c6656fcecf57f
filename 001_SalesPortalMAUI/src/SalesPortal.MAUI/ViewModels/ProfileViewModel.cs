/*
 * Backs a profile screen that loads the signed-in session, changes the password, signs out and
 * switches the app theme. The three theme flags are read live from the theme service, so SetTheme
 * raises their change notifications by hand after applying a choice. Logout stops location
 * tracking, attempts a server logout, clears the stored auth state and then navigates to the login
 * route.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.ViewModels;

public partial class ProfileViewModel : ObservableObject
{
    private readonly IApiService _api;
    private readonly IAuthStateService _authState;
    private readonly ILocationTrackingService _tracking;
    private readonly IThemeService _theme;

    public bool IsThemeLight  => _theme.Choice == AppThemeChoice.Light;
    public bool IsThemeDark   => _theme.Choice == AppThemeChoice.Dark;
    public bool IsThemeSystem => _theme.Choice == AppThemeChoice.System;

    [RelayCommand]
    private void SetTheme(string? choice)
    {
        // Any value other than light or dark falls back to System, including null; for example,
        // "Dark" lowercases to "dark" and maps to Dark.
        var c = choice?.ToLowerInvariant() switch
        {
            "light" => AppThemeChoice.Light,
            "dark"  => AppThemeChoice.Dark,
            _       => AppThemeChoice.System
        };
        _theme.Apply(c);
        // These computed properties have no backing field, so bindings refresh only through these
        // explicit notifications.
        OnPropertyChanged(nameof(IsThemeLight));
        OnPropertyChanged(nameof(IsThemeDark));
        OnPropertyChanged(nameof(IsThemeSystem));
    }

    [ObservableProperty] private UserSession? _currentUser;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _currentPassword = "";
    [ObservableProperty] private string _newPassword = "";
    [ObservableProperty] private string _message = "";

    public ProfileViewModel(
        IApiService api,
        IAuthStateService authState,
        ILocationTrackingService tracking,
        IThemeService theme)
    {
        _api = api;
        _authState = authState;
        _tracking = tracking;
        _theme = theme;
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        CurrentUser = await _authState.GetCurrentUserAsync();
    }

    [RelayCommand]
    private async Task ChangePasswordAsync()
    {
        IsBusy = true;
        try
        {
            await _api.PostAsync<object>("auth/change-password",
                new { CurrentPassword, NewPassword });
            Message = "Password changed successfully";
            // Both fields are cleared only after the post succeeds; on failure the exception text
            // is shown and the typed values remain.
            CurrentPassword = NewPassword = "";
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task LogoutAsync()
    {
        await _tracking.StopAsync();
        // Any failure here is swallowed, so local sign-out and navigation still happen.
        try { await _api.PostAsync<object>("auth/logout", new { }); } catch { }
        await _authState.ClearAsync();
        await Shell.Current.GoToAsync("//login");
    }
}
