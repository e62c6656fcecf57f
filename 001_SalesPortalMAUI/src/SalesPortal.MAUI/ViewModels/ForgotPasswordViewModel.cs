/*
 * Drives a two-step password reset by phone: one command posts the phone number to request a
 * one-time code, and a second posts the phone number, code and new password together. Both
 * commands raise IsBusy for the call, clear it in finally, and show any exception text through
 * Message.
 */
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

public partial class ForgotPasswordViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty]
    private string _phoneNumber;

    [ObservableProperty]
    private string _otp;

    [ObservableProperty]
    private string _newPassword;

    [ObservableProperty]
    private bool _otpSent;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _message;

    public ForgotPasswordViewModel(IApiService api)
    {
        _api = api;
        _phoneNumber = "";
        _otp = "";
        _newPassword = "";
        _message = "";
    }

    [RelayCommand]
    private async Task SendOtpAsync()
    {
        IsBusy = true;
        try
        {
            await _api.PostAsync<object>("auth/send-otp", new
            {
                phoneNumber = PhoneNumber
            });

            // OtpSent only becomes true once the send call returns without throwing, so a failure
            // leaves it unchanged.
            OtpSent = true;
            Message = "OTP sent to your WhatsApp";
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ResetPasswordAsync()
    {
        IsBusy = true;
        try
        {
            await _api.PostAsync<object>("auth/reset-password", new
            {
                phoneNumber = PhoneNumber,
                otp = Otp,
                newPassword = NewPassword
            });

            await Shell.Current.DisplayAlert("Success", "Password reset. Please login.", "OK");
            // The leading double slash makes this an absolute Shell route, which replaces the
            // navigation stack instead of pushing onto it.
            await Shell.Current.GoToAsync("//login");
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
