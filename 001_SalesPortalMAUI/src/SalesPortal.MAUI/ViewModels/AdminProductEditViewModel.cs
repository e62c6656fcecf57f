using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.ViewModels;

[QueryProperty(nameof(ProductId), "productId")]
public partial class AdminProductEditViewModel : ObservableObject
{
    private readonly IApiService _api;

    [ObservableProperty] private int _productId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;

    [ObservableProperty] private string _name = "";
    [ObservableProperty] private string? _sku;
    [ObservableProperty] private string? _unit;
    [ObservableProperty] private string? _description;
    [ObservableProperty] private string? _mrpText;
    [ObservableProperty] private string? _sellingPriceText;
    [ObservableProperty] private string? _discountPercentText;

    // ---- Tax
    [ObservableProperty] private string? _hsnCode;
    [ObservableProperty] private string? _gstRatePercentText;
    [ObservableProperty] private bool _isGstApplicable;

    // ---- How many base units make up one case of this product
    [ObservableProperty] private string? _casePackSizeText;

    [ObservableProperty] private bool _isActive;

    // ---- Picture -----------------------------------------------------------

    // The picture's address as the server stores it; ImageSource turns it
    // into the full address the picture is shown from, so both refresh
    // together when the path changes.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ImageSource), nameof(HasImage))]
    private string? _imageUrl;

    // True while a fresh picture is being uploaded, so it cannot be changed
    // again until that upload has finished.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanPickPhoto))]
    private bool _isUploadingPhoto;

    [ObservableProperty] private string? _photoError;

    public AdminProductEditViewModel(IApiService api)
    {
        _api = api;
        _name = "";
        _isActive = true;
        Packs = [];
        UnitSuggestions = ["Pc", "Box", "Case", "Packet", "Bag", "Dozen", "Bottle", "Carton", "Kg", "Ltr"];
    }

    public string? ImageSource => MediaUrls.Absolute(ImageUrl);

    public bool HasImage => ImageSource is not null;

    public bool CanPickPhoto => !IsUploadingPhoto;

    // The product's packs, each with its own label, unit, prices and case size.
    public ObservableCollection<PackRow> Packs { get; }

    // Suggestions offered under the main unit, so the units stay sensible
    // words rather than free text that drifts ("Case" on one product,
    // "case pack" on another).
    public IReadOnlyList<string> UnitSuggestions { get; }

    public string Title => ProductId > 0 ? "Edit product" : "New product";

    public bool HasPacks => Packs.Count > 0;

    /// <summary>
    /// Title is computed from ProductId, so it has to be raised when the id arrives from the query.
    /// </summary>
    partial void OnProductIdChanged(int value) => OnPropertyChanged(nameof(Title));

    [RelayCommand]
    public async Task LoadAsync()
    {
        // A new product keeps the constructor defaults, which include IsActive = true.
        if (ProductId <= 0) return;   // the shared page is showing a brand-new product

        IsBusy = true;
        try
        {
            // The full product, packs included.
            var product = await _api.GetAsync<ProductDetailDto>($"products/{ProductId}");
            if (product is null)
            {
                Message = "That product could not be loaded.";
                return;
            }

            Name = product.Name;
            ImageUrl = product.ImageUrl;
            Sku = product.Sku;
            Unit = product.Unit;
            Description = product.Description;
            MrpText = Money(product.Mrp);
            SellingPriceText = product.SellingPrice is { } selling ? Money(selling) : null;
            // A stored zero is shown as a blank box, and SaveAsync turns a blank back into 0, so
            // an untouched field round-trips: discount 0 shows as "" and saves as 0.
            DiscountPercentText = product.DefaultDiscountPercent == 0 ? null : Money(product.DefaultDiscountPercent);

            HsnCode = product.HsnCode;
            GstRatePercentText = product.GstRatePercent == 0 ? null : Money(product.GstRatePercent);
            IsGstApplicable = product.IsGstApplicable;

            CasePackSizeText = product.CasePackSize?.ToString(CultureInfo.InvariantCulture);

            IsActive = product.IsActive;

            Packs.Clear();
            // A missing Variants list is treated as empty. Packs with equal SortOrder fall back to
            // MRP order, cheapest first.
            foreach (var variant in (product.Variants ?? []).OrderBy(v => v.SortOrder).ThenBy(v => v.Mrp))
            {
                Packs.Add(new PackRow
                {
                    Id = variant.Id,
                    VariantLabel = variant.VariantLabel,
                    Unit = variant.Unit,
                    Sku = variant.Sku,
                    MrpText = Money(variant.Mrp),
                    SellingPriceText = variant.SellingPrice is { } packSelling ? Money(packSelling) : null,
                    CasePackSizeText = variant.CasePackSize?.ToString(CultureInfo.InvariantCulture),
                    IsActive = variant.IsActive,
                });
            }
            // Packs is refilled in place, so HasPacks has to be raised by hand.
            OnPropertyChanged(nameof(HasPacks));
        }
        catch (Exception ex) { Message = "Could not open the product: " + ex.Message; }
        finally { IsBusy = false; }
    }

    // ---- Photo command -----------------------------------------------------

    /// <summary>
    /// Opens the camera, uploads the picture it captures, and shows the
    /// returned address in place of the previous one. Checks
    /// IsCaptureSupported first, because the button is visible on every device
    /// whether or not it has a working camera.
    /// </summary>
    [RelayCommand]
    private Task TakePhotoAsync() => CaptureAsync(fromCamera: true);

    /// <summary>
    /// Opens the gallery instead — for a picture already taken, or one saved
    /// out of a mail or a chat.
    /// </summary>
    [RelayCommand]
    private Task PickPhotoAsync() => CaptureAsync(fromCamera: false);

    /// <summary>
    /// Clears the picture without uploading anything, falling back to the
    /// placeholder the circle shows when there is none. The file already on
    /// the server is left where it is rather than deleted.
    /// </summary>
    [RelayCommand]
    private void RemovePhoto()
    {
        ImageUrl = "";
        // Clearing the error matters because SaveAsync refuses to save while PhotoError is set, so
        // removing the picture is one way to get past a failed upload.
        PhotoError = null;
    }

    private async Task CaptureAsync(bool fromCamera)
    {
        PhotoError = null;
        try
        {
            // A device without a camera the app can use gets a message
            // pointing at the gallery instead.
            if (fromCamera && !MediaPicker.Default.IsCaptureSupported)
            {
                PhotoError = "This device has no camera the app can use. Choose from the gallery instead.";
                return;
            }

            var file = fromCamera
                ? await MediaPicker.Default.CapturePhotoAsync()
                : await MediaPicker.Default.PickPhotoAsync();

            if (file is null) return;   // the salesperson cancelled — not an error

            // Set only after a file has been chosen, so cancelling the picker never disables the
            // photo buttons; the finally block always clears it again.
            IsUploadingPhoto = true;
            // The stream is disposed once the upload returns or throws, so the picked file is not
            // held open.
            await using var stream = await file.OpenReadAsync();
            var uploaded = await _api.PostFileAsync<UploadResult>(
                "products/image",
                stream,
                file.FileName,
                file.ContentType);

            // A null result and a blank Url are handled alike, and ImageUrl keeps the previous
            // picture rather than being cleared.
            if (string.IsNullOrWhiteSpace(uploaded?.Url))
            {
                PhotoError = "The server accepted the photo but returned no address for it.";
                return;
            }

            ImageUrl = uploaded.Url;
        }
        catch (PermissionException)
        {
            // Once refused, the permission can only be given back in Settings,
            // so the message points there.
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
            PhotoError = "Could not upload the photo: " + ex.Message;
        }
        finally
        {
            IsUploadingPhoto = false;
        }
    }

    [RelayCommand]
    private void UseUnit(string? suggestion)
    {
        // Choosing a suggestion just fills in the unit, and it stays editable
        // afterwards.
        if (!string.IsNullOrWhiteSpace(suggestion)) Unit = suggestion;
    }

    [RelayCommand]
    private void AddPack()
    {
        Packs.Add(new PackRow());
        OnPropertyChanged(nameof(HasPacks));
    }

    [RelayCommand]
    private void RemovePack(PackRow? row)
    {
        // The command parameter comes from binding and can be null, so a null row is ignored.
        if (row is null) return;
        Packs.Remove(row);
        OnPropertyChanged(nameof(HasPacks));
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // A blank name stops the save before any number is parsed.
        if (string.IsNullOrWhiteSpace(Name)) { Message = "A name is required — it is what the salesperson searches for."; return; }

        if (!TryMoney(MrpText, "MRP", out var mrp)) return;
        if (!TryMoney(SellingPriceText, "Selling price", out var selling)) return;
        if (!TryMoney(DiscountPercentText, "Default discount", out var discount)) return;

        // ---- Tax
        if (!TryMoney(GstRatePercentText, "GST rate", out var gstRate)) return;
        if (!TryCount(CasePackSizeText, "Units per case", out var caseSize)) return;

        // These run only after every field has parsed. A blank value is null, which matches
        // neither bound, so it passes and is saved as 0.
        if (gstRate is < 0 or > 100) { Message = "GST rate must be between 0 and 100."; return; }
        if (discount is < 0 or > 100) { Message = "Default discount must be between 0 and 100."; return; }
        if (mrp < 0) { Message = "MRP cannot be negative."; return; }

        // Blank rows are left out of the save rather than rejected — adding a
        // row and never using it is routine.
        var packRows = Packs.Where(p => !string.IsNullOrWhiteSpace(p.VariantLabel)).ToList();

        var packs = new List<object>();
        for (var i = 0; i < packRows.Count; i++)
        {
            var row = packRows[i];
            // The first pack with a bad value stops the whole save; the message names that pack by
            // its label.
            if (!TryMoney(row.MrpText, $"MRP for {row.VariantLabel}", out var rowMrp)) return;
            if (!TryMoney(row.SellingPriceText, $"Selling price for {row.VariantLabel}", out var rowSelling)) return;
            if (!TryCount(row.CasePackSizeText, $"Units per case for {row.VariantLabel}", out var rowCaseSize)) return;

            packs.Add(new
            {
                row.Id,
                Label = row.VariantLabel.Trim(),
                Unit = Trimmed(row.Unit),
                Sku = Trimmed(row.Sku),
                Mrp = rowMrp ?? 0m,
                SellingPrice = rowSelling,
                CasePackSize = rowCaseSize,
                SortOrder = i,
                row.IsActive,
            });
        }

        // Saving while a photo is still uploading, or after its upload failed,
        // would store a picture other than the one on screen — block it and
        // say so.
        if (IsUploadingPhoto)
        {
            Message = "Wait for the photo to finish uploading.";
            return;
        }
        if (PhotoError is not null)
        {
            Message = PhotoError + " Remove the photo or try again before saving.";
            return;
        }

        IsBusy = true;
        try
        {
            var body = new
            {
                Name = Name.Trim(),
                ImageUrl,
                Description = Trimmed(Description),
                Unit = Trimmed(Unit),
                Sku = Trimmed(Sku),
                Mrp = mrp ?? 0m,
                DefaultDiscountPercent = discount ?? 0m,
                IsActive,
                SellingPrice = selling,
                HsnCode = Trimmed(HsnCode),
                GstRatePercent = gstRate ?? 0m,
                IsGstApplicable,
                CasePackSize = caseSize,
                Variants = packs,
            };

            // The same ProductId > 0 rule decides the Title and whether LoadAsync fetches
            // anything, so an id from the route always means an update.
            if (ProductId > 0)
                await _api.PutAsync<object>($"products/{ProductId}", body);
            else
                await _api.PostAsync<object>("products", body);

            // The page is left only after the request succeeds. On an exception the user stays on
            // the page with the entered values and the message.
            if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        if (Shell.Current is not null) await Shell.Current.GoToAsync("..");
    }

    // ---- Helpers -----------------------------------------------------------

    private static string? Trimmed(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Invariant culture keeps "." as the decimal mark on every device, matching the parsing in
    /// TryMoney. "0.##" drops trailing zeros and keeps at most two decimals: 120.00 shows as "120"
    /// and 99.50 as "99.5".
    /// </summary>
    private static string Money(decimal value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    private bool TryMoney(string? text, string label, out decimal? value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(text)) return true;

        // NumberStyles.Number also accepts a leading sign and thousands separators, so "1,200.50"
        // parses as 1200.50. A negative value is caught afterwards only for MRP.
        if (!decimal.TryParse(text,
                NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed))
        {
            Message = $"{label} must be a number, or left blank.";
            return false;
        }

        value = parsed;
        return true;
    }

    // Same shape as TryMoney, but integers only, and the blank case is a
    // distinct value rather than 0 — a case pack size of 0 is meaningless,
    // not "none given".
    private bool TryCount(string? text, string label, out int? value)
    {
        value = null;
        if (string.IsNullOrWhiteSpace(text)) return true;

        // Integer style rejects decimals and separators, and the parsed < 1 test rejects 0 and
        // negatives.
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) || parsed < 1)
        {
            Message = $"{label} must be a whole number of at least 1, or left blank.";
            return false;
        }

        value = parsed;
        return true;
    }

    public record ProductDetailDto(int Id, string Name, string? Description, string? ImageUrl, string? Unit, string? Sku,
                                   decimal Mrp, decimal DefaultDiscountPercent, bool IsActive,
                                   decimal? SellingPrice, string? HsnCode, decimal GstRatePercent, bool IsGstApplicable,
                                   int? CasePackSize,
                                   List<ProductVariantDto> Variants);

    public record ProductVariantDto(int Id, string VariantLabel, string? Unit, string? Sku, decimal Mrp,
                                    decimal? SellingPrice, int? CasePackSize,
                                    int SortOrder, bool IsActive);

    // The address the server gives the uploaded picture.
    private record UploadResult(string Url);
}
