/*
 * Backs a form that creates or edits a mandatory-product rule and posts it to the field admin
 * endpoint. Navigation sets ruleId through the query property, then LoadAsync fills the product
 * picker and, when the id is positive, copies the matching rule into the form. ProductNames and
 * _productIds are parallel lists filled in step, so the picker's SelectedProductIndex maps
 * straight to a product id. SaveAsync checks the inputs, maps picker indexes back to enum values,
 * posts one payload for new and existing rules, and navigates back on success. Load and save
 * errors are shown in Message instead of being thrown.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>Add or edit a mandatory product. A product is picked from the catalogue instead of typed, so a required SKU can't be mistyped into existence.</summary>
[QueryProperty(nameof(RuleId), "ruleId")]
public partial class AdminMandatorySkuEditViewModel(IApiService api) : ObservableObject
{
    private readonly IApiService _api = api;

    // ---- What the form is working with ----
    [ObservableProperty] private int _ruleId;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _message;

    public ObservableCollection<string> ProductNames { get; } = new();
    /// <summary>
    /// Holds the product id for the ProductNames entry at the same position, so the two lists must
    /// always be cleared and added to together.
    /// </summary>
    private readonly List<int> _productIds = [];

    /// <summary>
    /// -1 means nothing is picked yet.
    /// </summary>
    [ObservableProperty] private int _selectedProductIndex = -1;
    /// <summary>
    /// Kept as entry text and parsed only on save, with the invariant culture.
    /// </summary>
    [ObservableProperty] private string _minQuantity = "1";
    [ObservableProperty] private string? _reminderMessage;

    /// <summary>
    /// Index 0, 1 and 2 map to RuleAppliesTo.All, Category and Beat in both LoadRuleAsync and
    /// SaveAsync.
    /// </summary>
    public IReadOnlyList<string> ScopeOptions { get; } = ["Every shop", "One shop category", "One beat"];
    /// <summary>Category and beat need a value, so the box beside them only shows then.</summary>
    public bool NeedsScopeValue => SelectedScopeIndex is 1 or 2;
    public string ScopeValueLabel => SelectedScopeIndex switch
    {
        1 => "Shop category — must match the category on the shop exactly",
        2 => "Beat number",
        _ => "",
    };
    /// <summary>
    /// NeedsScopeValue and ScopeValueLabel are computed from this index, so they only refresh in
    /// the view because of these change notices.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NeedsScopeValue), nameof(ScopeValueLabel))]
    private int _selectedScopeIndex;
    [ObservableProperty] private string? _scopeValue;

    /// <summary>
    /// Index 1 is saved as MandatorySkuMode.Warn and any other index as Advisory.
    /// </summary>
    public IReadOnlyList<string> ModeOptions { get; } = ["Advisory — show a reminder", "Warn — ask them to confirm"];
    [ObservableProperty] private int _selectedModeIndex;

    /// <remarks>Off means the rule has no date window and applies every day.</remarks>
    [ObservableProperty] private bool _hasWindow;
    [ObservableProperty] private DateTime _validFrom = Ist.Today;
    [ObservableProperty] private DateTime _validTo = Ist.Today.AddMonths(1);
    [ObservableProperty] private bool _isActive = true;

    public string Title => RuleId > 0 ? "Edit rule" : "New rule";

    /// <summary>
    /// Title is computed from RuleId, so it has to be re-announced when the id arrives.
    /// </summary>
    partial void OnRuleIdChanged(int value) => OnPropertyChanged(nameof(Title));

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // Products must load first, because LoadRuleAsync looks up the rule's product in
            // _productIds to set the picker.
            await LoadProductsAsync();
            if (RuleId > 0) await LoadRuleAsync();
        }
        catch (Exception ex) { Message = "Could not open the rule: " + ex.Message; }
        finally { IsBusy = false; }
    }

    private async Task LoadProductsAsync()
    {
        // Only active products are listed, sorted by name, and a null reply counts as an empty
        // list.
        var products = (await _api.GetAsync<List<AdminProductsViewModel.ProductDto>>("products") ?? [])
            .Where(p => p.IsActive).OrderBy(p => p.Name).ToList();
        ProductNames.Clear();
        _productIds.Clear();
        foreach (var p in products)
        {
            // For example, name "Tea" with SKU "T100" shows as "Tea · T100", while a blank SKU
            // shows just the name.
            ProductNames.Add(string.IsNullOrWhiteSpace(p.Sku) ? p.Name : p.Name + " · " + p.Sku);
            _productIds.Add(p.Id);
        }
        if (products.Count == 0) Message = "No products on sale yet. Add one under Products and it will appear here.";
    }

    private async Task LoadRuleAsync()
    {
        // The whole list is fetched and the rule is found by id.
        var rules = await _api.GetAsync<List<AdminMandatorySkusViewModel.MandatorySkuDto>>("field/admin/mandatory-skus") ?? [];
        var rule = rules.FirstOrDefault(r => r.Id == RuleId);
        if (rule is null) { Message = "That rule no longer exists."; return; }

        var index = _productIds.IndexOf(rule.ProductId);
        if (index < 0)
        {
            // the product may have been deactivated since — still show it rather than lose it
            ProductNames.Add((rule.ProductName ?? "") + " · " + (rule.ProductSku ?? ""));
            _productIds.Add(rule.ProductId);
            // The appended entry is last in both lists, so its index is Count - 1.
            index = _productIds.Count - 1;
        }
        SelectedProductIndex = index;

        MinQuantity = rule.MinQuantity.ToString(System.Globalization.CultureInfo.InvariantCulture);
        ReminderMessage = rule.Message;
        SelectedScopeIndex = rule.AppliesTo switch { RuleAppliesTo.Category => 1, RuleAppliesTo.Beat => 2, _ => 0 };
        ScopeValue = rule.AppliesToValue;
        SelectedModeIndex = rule.Mode == MandatorySkuMode.Warn ? 1 : 0;
        IsActive = rule.IsActive;
        // The window counts as on if either end is set, and a missing end shows today or a month
        // ahead.
        HasWindow = rule.ValidFrom is not null || rule.ValidTo is not null;
        ValidFrom = rule.ValidFrom is { } from ? Ist.ToIst(from).Date : Ist.Today;
        ValidTo = rule.ValidTo is { } to ? Ist.ToIst(to).Date : Ist.Today.AddMonths(1);
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The upper bound stops the _productIds lookup in the payload from throwing.
        if (SelectedProductIndex < 0 || SelectedProductIndex >= _productIds.Count)
        { Message = "Pick the product salespeople should be reminded to raise."; return; }

        // Rejects blank, unparseable, zero and negative values, and the ?. lets a null MinQuantity
        // fail the parse instead of throwing.
        if (!decimal.TryParse(MinQuantity?.Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var minQuantity) || minQuantity <= 0)
        { Message = "The minimum quantity must be a number greater than zero."; return; }

        var scope = SelectedScopeIndex switch { 1 => RuleAppliesTo.Category, 2 => RuleAppliesTo.Beat, _ => RuleAppliesTo.All };
        if (NeedsScopeValue && string.IsNullOrWhiteSpace(ScopeValue))
        { Message = scope == RuleAppliesTo.Category ? "Name the shop category this applies to." : "Give the beat number this applies to."; return; }

        // Equal dates pass, giving a one-day window.
        if (HasWindow && ValidTo.Date < ValidFrom.Date)
        { Message = "The end date is before the start date."; return; }

        IsBusy = true;
        try
        {
            // The id is null for a new rule, enums go as their integer values, and a blank
            // reminder or an unused scope value is sent as null.
            await _api.PostAsync<object>("field/admin/mandatory-skus", new
            {
                id = RuleId > 0 ? RuleId : (int?)null,
                productId = _productIds[SelectedProductIndex],
                minQuantity,
                message = string.IsNullOrWhiteSpace(ReminderMessage) ? null : ReminderMessage.Trim(),
                appliesTo = (int)scope,
                appliesValue = NeedsScopeValue ? ScopeValue!.Trim() : null,
                mode = (int)(SelectedModeIndex == 1 ? MandatorySkuMode.Warn : MandatorySkuMode.Advisory),
                // The picked day is sent as that day's midnight, marked as UTC.
                validFrom = HasWindow ? DateTime.SpecifyKind(ValidFrom.Date, DateTimeKind.Utc) : (DateTime?)null,
                validTo = HasWindow ? DateTime.SpecifyKind(ValidTo.Date, DateTimeKind.Utc) : (DateTime?)null,
                isActive = IsActive,
            });
            // This is reached only after the post succeeds, because an exception jumps to the
            // catch and shows its text instead.
            if (Shell.Current != null) await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex) { Message = ex.Message; }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        // Leaves without saving anything.
        if (Shell.Current != null) await Shell.Current.GoToAsync("..");
    }
}
