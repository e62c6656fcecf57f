/*
 * Drives the Depot setup hub through the admin's pages against a fresh server for each test. It
 * covers products with packs and photos, category prices, push-list rules, offers, return reasons
 * and field settings. OpenAsync seeds products, signs in and taps a hub door. FillAsync then
 * writes straight into the current page's view model, and ScreenAsync/ReadAsync read back what is
 * shown. Server state is checked through app.Store, always under its Gate lock. The last test
 * checks the status and scope labels of list rows without a server.
 */
using Maui.StandIn;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>The catalogue and field settings of the Depot setup hub, through the admin's pages against a fresh server each.</summary>
[Collection(AppCollection.Name)]
public class CatalogueTests(AppFixture app)
{
    /// <summary>Signs the seeded admin in on a fresh server (holding the products given) and opens a hub door.</summary>
    private async Task OpenAsync(string door, params string[] products)
    {
        // LaunchAsync starts a fresh server; the products are then added to the first tenant at
        // MRP 120 and selling price 100, under the store lock.
        await app.LaunchAsync();
        lock (app.Store.Gate)
            foreach (var name in products)
                app.Store.Products.Add(new CatalogueProduct
                {
                    Id = app.Store.NextId<CatalogueProduct>(), TenantId = app.Store.Tenants[0].Id, Name = name, Mrp = 120m, SellingPrice = 100m,
                });
        await SignInAsync();
        await MenuAsync("Depot setup");
        // The door is the Frame holding a Label with exactly that text; First throws if the hub
        // shows no such door.
        await DoAsync(() => Shown().OfType<Frame>().First(f => Shown(f).OfType<Label>().Any(l => l.Text == door)).Tap());
    }

    /// <summary>Fills the form on screen as typing would, through the page's view model.</summary>
    private static Task FillAsync<T>(Action<T> fill) => DoAsync(() => fill((T)Phone.CurrentPage!.BindingContext!));

    /// <summary>
    /// Every text on the current screen, used for Contains checks.
    /// </summary>
    private static async Task<List<string>> TextsAsync() => (await ScreenAsync()).Texts;

    /// <summary>A picture on the phone that the next camera or gallery pick returns (the device's `photo FILE`).</summary>
    private static byte[] Photo()
    {
        // A uniquely named temp file holds a few fixed bytes. Headless.Photo points the next
        // camera or gallery pick at it. The bytes are returned so the test can compare them with
        // what the server later serves.
        var path = Path.Combine(Path.GetTempPath(), $"shelf-{Guid.NewGuid():N}.png");
        byte[] bytes = [0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3];
        File.WriteAllBytes(path, bytes);
        Headless.Photo = path;
        return bytes;
    }

    [Fact]
    public async Task A_product_with_two_packs_and_a_photo_is_added_listed_and_opened_again()
    {
        await OpenAsync("Products");
        await TapAsync("Add product");
        // The photo has to be set before tapping Gallery, which reads Headless.Photo.
        var photo = Photo();
        await TapAsync("Gallery");
        await TapAsync("Add pack");
        await TapAsync("Add pack");
        // Two packs were added above, so both indexes exist; the second is a case of 12 at 1400.
        await FillAsync<AdminProductEditViewModel>(vm =>
        {
            (vm.Name, vm.Sku, vm.Unit, vm.MrpText, vm.SellingPriceText) = ("Tea 250 g", "TEA250", "pkt", "120", "100");
            (vm.Packs[0].VariantLabel, vm.Packs[0].MrpText) = ("Single", "120");
            (vm.Packs[1].VariantLabel, vm.Packs[1].MrpText, vm.Packs[1].CasePackSizeText) = ("Case of 12", "1400", "12");
        });
        await TapAsync("Save");

        Assert.Contains("Tea 250 g", await TextsAsync());
        await TapAsync("Edit");
        var edit = await ReadAsync(() => (AdminProductEditViewModel)Phone.CurrentPage!.BindingContext!);
        Assert.Equal(["Single", "Case of 12"], edit.Packs.Select(p => p.VariantLabel));
        Assert.Equal("12", edit.Packs[1].CasePackSizeText);
        // The image URL of the reopened product must serve back the exact bytes picked.
        Assert.Equal(photo, await new HttpClient().GetByteArrayAsync(edit.ImageSource));
    }

    [Fact]
    public async Task A_product_without_a_name_or_with_a_taken_sku_is_not_saved_and_says_why()
    {
        await OpenAsync("Products", "Tea 250 g");
        // The seeded product gets the SKU the new one will try to take.
        lock (app.Store.Gate) app.Store.Products[0].Sku = "TEA250";
        await TapAsync("Add product");
        await TapAsync("Save");
        Assert.Contains("A name is required — it is what the salesperson searches for.", await TextsAsync());

        // Typed in lower case, yet refused with the stored upper-case SKU: the clash check ignores
        // case.
        await FillAsync<AdminProductEditViewModel>(vm => (vm.Name, vm.Sku) = ("Biscuits", "tea250"));
        await TapAsync("Save");

        Assert.Contains("SKU TEA250 already belongs to Tea 250 g.", await TextsAsync());
        // Neither save added a product; only the seeded one is there.
        lock (app.Store.Gate) Assert.Single(app.Store.Products);
    }

    [Fact]
    public async Task Deleting_a_product_takes_it_off_the_list()
    {
        await OpenAsync("Products", "Tea 250 g", "Biscuits");
        await TapAsync("Delete");   // Biscuits, first by name
        await AnswerAsync("Delete");

        var texts = await TextsAsync();
        // The count label drops to 1 after the delete.
        Assert.Contains("1 products", texts);
        Assert.DoesNotContain("Biscuits", texts);
        Assert.Contains("Tea 250 g", texts);
    }

    [Fact]
    public async Task A_category_price_is_added_under_its_product_and_none_above_the_mrp()
    {
        await OpenAsync("Products", "Tea 250 g");
        await TapAsync("Prices");
        await TapAsync("Add price");
        // Scope index 1 is a shop category; 130 is above the product's MRP of 120, so the save
        // must be refused.
        await FillAsync<AdminProductPriceEditViewModel>(vm => (vm.SelectedScopeIndex, vm.ScopeValue, vm.SellingPrice, vm.Priority) = (1, "Grocery", "130", "5"));
        await TapAsync("Save");
        Assert.Contains("The price cannot be above Tea 250 g's MRP of 120.", await TextsAsync());

        await FillAsync<AdminProductPriceEditViewModel>(vm => vm.SellingPrice = "95");
        await TapAsync("Save");

        var texts = await TextsAsync();
        Assert.Contains("Shop category · Grocery", texts);
        // At 95 the price is under the MRP and is listed with a rupee sign and two decimals.
        Assert.Contains("₹95.00", texts);
    }

    [Fact]
    public async Task A_push_list_rule_is_added_for_a_category()
    {
        await OpenAsync("Push list", "Tea 250 g");
        await TapAsync("Add rule");
        await FillAsync<AdminMandatorySkuEditViewModel>(vm =>
            (vm.SelectedProductIndex, vm.MinQuantity, vm.SelectedScopeIndex, vm.ScopeValue, vm.SelectedModeIndex) = (0, "6", 1, "Grocery", 1));
        await TapAsync("Save");

        var texts = await TextsAsync();
        Assert.Contains("Shops of category “Grocery”", texts);
        Assert.Contains("At least 6", texts);
        lock (app.Store.Gate) Assert.Equal(MandatorySkuMode.Warn, Assert.Single(app.Store.MandatorySkus).Mode);
    }

    [Fact]
    public async Task An_offer_with_a_picture_is_added_and_listed_live()
    {
        await OpenAsync("Offers");
        await TapAsync("Add offer");
        Photo();
        await TapAsync("Pick photo");
        // An end date 30 days ahead keeps the offer inside its window, so it lists as Live.
        await FillAsync<AdminOfferEditViewModel>(vm => (vm.Title, vm.Price, vm.HasEndDate, vm.ValidUntil) = ("Diwali tea pack", "180", true, Ist.Today.AddDays(30)));
        await TapAsync("Save");

        var texts = await TextsAsync();
        Assert.Contains("Diwali tea pack", texts);
        Assert.Contains("Live", texts);
        // The picked picture is stored on the server under the SP_Img/ path.
        lock (app.Store.Gate) Assert.StartsWith("SP_Img/", Assert.Single(app.Store.Offers).ImageUrl);
    }

    [Fact]
    public async Task A_return_reason_is_added_last_and_moved_to_the_top()
    {
        await OpenAsync("Return reasons");
        await TapAsync("Add reason");
        await TypeAsync("Name", "Short dated");
        await TapAsync("Save");
        var list = await ReadAsync(() => (AdminReturnReasonsViewModel)Phone.CurrentPage!.BindingContext!);
        // A new reason is appended at the end of the list.
        Assert.Equal("Short dated", list.Reasons[^1].Name);

        // The row is opened through the list's edit command, passing the last reason.
        await DoAsync(() => list.EditReasonCommand.Execute(list.Reasons[^1]));
        await TypeAsync("Position", "1");
        await TapAsync("Save");

        Assert.Equal(["Short dated", "Damaged"], list.Reasons.Take(2).Select(r => r.Name));
        // Moving the last reason to position 1 renumbers all six from 1 to 6, with no gaps or
        // repeats.
        Assert.Equal(Enumerable.Range(1, 6), list.Reasons.Select(r => r.SortOrder));
    }

    [Fact]
    public async Task A_field_setting_is_saved_and_the_retention_the_screen_does_not_send_is_kept()
    {
        await OpenAsync("Field settings");
        // The retention is changed on the server after the page has loaded; the page does not send
        // it, so 90 must survive the save.
        lock (app.Store.Gate) app.Store.FieldSettingsOf(app.Store.Tenants[0].Id).LocationPingRetentionDays = 90;
        await TypeAsync("Order radius metres", "250");
        await TypeAsync("Interval seconds", "30");
        await TapAsync("Save");

        Assert.Contains("Saved. Phones will pick this up on their next refresh.", await TextsAsync());
        // The interval typed as 30 is stored and shown back as 60.
        Assert.Equal("60", await ReadAsync(() => ((AdminFieldSettingsViewModel)Phone.CurrentPage!.BindingContext!).PingIntervalSeconds));
        lock (app.Store.Gate)
        {
            var saved = app.Store.FieldSettingsOf(app.Store.Tenants[0].Id);
            Assert.Equal((250, 60, 90), (saved.OrderGeofenceRadiusMetres, saved.PingIntervalSeconds, saved.LocationPingRetentionDays));
        }
    }

    [Fact]
    public void Offers_prices_and_push_rules_are_live_only_when_on_and_inside_their_dates()
    {
        var today = DateTime.SpecifyKind(Ist.Today, DateTimeKind.Utc);   // a picked day goes up as its midnight, marked UTC
        // An offer whose end day is today is still Live; one that ended yesterday is Expired.
        Assert.Equal("Live", new OfferRow { IsActive = true, ValidUntil = today }.StatusLabel);
        Assert.Equal("Expired", new OfferRow { IsActive = true, ValidUntil = today.AddDays(-1) }.StatusLabel);
        Assert.Equal("Off", new OfferRow { IsActive = false }.StatusLabel);
        // With no end date, an active offer stays Live.
        Assert.Equal("Live", new OfferRow { IsActive = true }.StatusLabel);

        // A price window that started three days ago and ends today is in play.
        Assert.Equal("In play today", new ProductPriceRow { IsActive = true, ValidFrom = today.AddDays(-3), ValidTo = today }.StatusLabel);
        // A window that opens in two days is not yet in play.
        Assert.Equal("Out of window", new ProductPriceRow { IsActive = true, ValidFrom = today.AddDays(2) }.StatusLabel);
        Assert.Equal("Expired", new MandatorySkuRow { IsActive = true, ValidTo = today.AddDays(-1) }.StatusLabel);
        // A rule scoped to a route is labelled as a beat with its value.
        Assert.Equal("Beat #7", new MandatorySkuRow { AppliesTo = RuleAppliesTo.Route, AppliesToValue = "7" }.ScopeLabel);
    }
}
