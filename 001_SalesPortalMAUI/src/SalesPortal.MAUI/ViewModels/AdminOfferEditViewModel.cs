using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.Views;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Creating, and editing, one of a hotel's offers.
///
/// One form does both jobs. The id arrives through the query string, and its absence - or a
/// non-positive id - is what makes it "new".
///
/// The end date goes up as the picked calendar day at midnight UTC.
/// </summary>
[QueryProperty(nameof(OfferId), "offerId")]
public partial class AdminOfferEditViewModel : ObservableObject
{
    private readonly IApiService api;

    [ObservableProperty] private int _offerId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;

    [ObservableProperty] private string _title;
    [ObservableProperty] private string? _description;
    [ObservableProperty] private string? _price;
    [ObservableProperty] private string _sortOrder;
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private bool _hasEndDate;
    [ObservableProperty] private DateTime _validUntil;

    // The stored value is what the server handed back; the displayable form is derived from it,
    // so saving writes the original value back untouched.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ImageSource), nameof(HasImage))]
    private string? _imageUrl;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanPickPhoto))]
    private bool _isUploadingPhoto;

    // Held here rather than surfaced through Message: a failed upload and a failed save are
    // different things to tell someone, and the save's own error is not ours to overwrite.
    [ObservableProperty] private string? _photoError;

    private string? _currency;

    public AdminOfferEditViewModel(IApiService api)
    {
        this.api = api;
        _title = "";
        _sortOrder = "0";
        _isActive = true;
        // Used only if the salesman switches on an end date.
        _validUntil = Ist.Today.AddDays(14);
        _currency = "INR";
    }

    /// <summary>
    /// What the XAML binds: an absolute URL it can actually fetch, or null to show the glyph.
    /// </summary>
    public string? ImageSource => MediaUrls.Absolute(ImageUrl);

    public bool HasImage => ImageSource is not null;

    /// <summary>
    /// Held off while a photo is still in flight.
    /// </summary>
    public bool CanPickPhoto => !IsUploadingPhoto;

    /// <summary>
    /// What the screen should call itself.
    /// </summary>
    public string PageTitle => OfferId > 0 ? "Edit offer" : "New offer";

    partial void OnOfferIdChanged(int value) => OnPropertyChanged(nameof(PageTitle));

    [RelayCommand]
    public async Task LoadAsync()
    {
        if (OfferId <= 0) return;   // new offer - there is nothing to fetch

        // There is no per-offer endpoint, and the list is the list every salesman reads.
        List<AdminOffersViewModel.OfferDto>? all;
        try
        {
            all = await api.GetAsync<List<AdminOffersViewModel.OfferDto>>("fieldsales/offers");
        }
        catch (Exception ex)
        {
            Message = ex.Message;
            return;
        }
        // A null list and a missing id both end in the "no offer" message below.
        var offer = all?.Find(o => o.Id == OfferId);
        if (offer is null)
        {
            Message = $"No offer #{OfferId} at this hotel - it may have been removed.";
            return;
        }

        // Kept non-null so SaveAsync can call Trim on it.
        Title = offer.Title ?? "";
        Description = offer.Description;
        // Invariant culture on both sides, so SaveAsync's invariant parse reads back what is shown
        // here: 1250.5 shows as "1250.5", never "1250,5".
        Price = offer.Price?.ToString(CultureInfo.InvariantCulture);
        SortOrder = offer.SortOrder.ToString(CultureInfo.InvariantCulture);
        IsActive = offer.IsActive;
        ImageUrl = offer.ImageUrl;
        // No field on the form edits the currency; it is kept only to be sent back.
        _currency = offer.Currency;

        HasEndDate = offer.ValidUntil is not null;
        // The picker shows the server's calendar day for the end date.
        if (offer.ValidUntil is { } until)
            ValidUntil = DateTime.SpecifyKind(Ist.ToIst(until).Date, DateTimeKind.Utc);
    }

    // ---- photo ---------------------------------------------------------------------------

    [RelayCommand]
    private Task TakePhotoAsync() => CaptureAsync(fromCamera: true);

    [RelayCommand]
    private Task PickPhotoAsync() => CaptureAsync(fromCamera: false);

    /// <summary>Clears the picture locally. The offer keeps its old one until the form is saved.</summary>
    [RelayCommand]
    private void RemovePhoto()
    {
        // Cleared to an empty string, not null, and SaveAsync sends ImageUrl as it stands, so the
        // empty string is what the server receives for the picture.
        ImageUrl = "";
        PhotoError = null;
    }

    private async Task CaptureAsync(bool fromCamera)
    {
        // Every new attempt clears the last failure, even one the salesman then backs out of, and
        // that also lifts SaveAsync's refusal to save past a PhotoError.
        PhotoError = null;

        try
        {
            if (fromCamera && !MediaPicker.Default.IsCaptureSupported)
            {
                // Common on emulators with no camera, and on webcam-less desktops - say so rather
                // than letting the capture call throw a less specific exception.
                PhotoError = "This device has no camera the app can use. Choose from the gallery instead.";
                return;
            }

            var file = fromCamera
                ? await MediaPicker.Default.CapturePhotoAsync()
                : await MediaPicker.Default.PickPhotoAsync();

            // null is not an error - it is the salesman backing out of the picker.
            if (file is null) return;

            // Set only once a file is in hand, so the pick buttons stay enabled while the system
            // picker is open; the finally resets it on every path, early returns included.
            IsUploadingPhoto = true;

            await using var stream = await file.OpenReadAsync();
            var result = await api.PostFileAsync<UploadResult>(
                "fieldsales/offers/image", stream, file.FileName, file.ContentType);

            if (string.IsNullOrWhiteSpace(result?.Url))
            {
                // The server accepted the request but had nothing to hand back - treat it as a
                // failure up front, rather than saving an offer believing a picture was taken.
                PhotoError = "The server accepted the picture but returned no address for it.";
                return;
            }

            // Reached only on a usable answer; every failure path leaves the previous ImageUrl in
            // place.
            ImageUrl = result.Url;
        }
        catch (PermissionException)
        {
            PhotoError = fromCamera
                ? "Camera permission was refused. Allow it in Settings, or choose from the gallery."
                : "Photo permission was refused. Allow it in Settings to pick a picture.";
        }
        catch (FeatureNotSupportedException)
        {
            PhotoError = "This device does not support picking photos this way.";
        }
        catch (Exception ex)
        {
            PhotoError = $"Could not upload the picture: {ex.Message}";
        }
        finally
        {
            IsUploadingPhoto = false;
        }
    }

    /// <summary>The upload endpoint answers { url }, so it gets its own record.</summary>
    private record UploadResult(string? Url);

    // ---- save / cancel -------------------------------------------------------------------

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Title))
        {
            Message = "An offer needs a title — it is the line a salesman reads out.";
            return;
        }

        // A blank price saves as no price, not zero.
        decimal? price = null;
        if (!string.IsNullOrWhiteSpace(Price))
        {
            // NumberStyles.Number accepts thousands separators, so "1,250.50" parses to 1250.50;
            // "-5" parses but is turned away by the p < 0 check.
            if (!decimal.TryParse(Price.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var p) || p < 0)
            {
                Message = "The price must be a number, and cannot be negative. Leave it blank for an offer with no price.";
                return;
            }
            price = p;
        }

        // Null, blank or "1,000" all fail here, because NumberStyles.Integer takes no separators;
        // negative orders are allowed.
        if (!int.TryParse(SortOrder?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var sort))
        {
            Message = "Order must be a whole number.";
            return;
        }

        // A save racing the upload would write the offer without the picture just taken.
        if (IsUploadingPhoto)
        {
            Message = "Wait for the picture to finish uploading.";
            return;
        }

        // Saving past a failed upload would save a stale ImageUrl, or none, underneath a message
        // that just said the upload failed.
        if (PhotoError is not null)
        {
            Message = $"{PhotoError} Remove the picture or try again before saving.";
            return;
        }

        IsBusy = true;
        try
        {
            // The id in the query string is what makes this an update; without it the post creates
            // a new offer.
            var id = OfferId > 0 ? $"?id={OfferId}" : "";

            await api.PostAsync<object>($"fieldsales/offers{id}", new
            {
                Title = Title.Trim(),
                Description = string.IsNullOrWhiteSpace(Description) ? null : Description.Trim(),
                Price = price,
                Currency = string.IsNullOrWhiteSpace(_currency) ? "INR" : _currency,
                ImageUrl = ImageUrl,

                // The picked calendar day goes up as midnight UTC.
                ValidUntil = HasEndDate ? DateTime.SpecifyKind(ValidUntil.Date, DateTimeKind.Utc) : (DateTime?)null,

                IsActive = IsActive,
                SortOrder = sort,
            });

            // Navigation happens only after a successful post; on failure the form stays open with
            // the error in Message.
            if (Shell.Current is not null)
                await Shell.Current.GoToAsync("..");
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
    private async Task CancelAsync()
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }
}
