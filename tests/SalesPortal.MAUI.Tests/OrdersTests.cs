/*
 * Drives order taking, editing, cancelling, the manager's order book and returns against orders
 * through the app, with a fake GPS fix placed near the shop. SetUpAsync seeds one shop on the
 * salesperson's beat for today plus a small catalogue, and returns that salesperson's user id.
 * Placed puts an order straight into the store with no ledger entry, while an order saved through
 * the screens also bills the shop. Dispose clears the fake fix after each test, and a second class
 * checks a line's arithmetic on its own.
 */
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>Orders taken at the shop, changed, cancelled and booked, and the goods that come back against them.</summary>
[Collection(AppCollection.Name)]
public class OrdersTests(AppFixture app) : IDisposable
{
    /// <summary>
    /// The shop's coordinates; SignInAtTheShopAsync places the device here unless another latitude
    /// is given.
    /// </summary>
    private const double Lat = 18.5204, Lng = 73.8567;
    /// <summary>
    /// The seeded shop's id, set by SetUpAsync and used by Placed, navigation and the balance
    /// checks.
    /// </summary>
    private int shop;

    /// <summary>
    /// xUnit calls Dispose after each test; clearing the fix keeps a location from carrying into
    /// the next test of the collection.
    /// </summary>
    public void Dispose() => Headless.Gps = null;

    /// <summary>
    /// A fresh server with a grocery shop at (<see cref="Lat"/>, <see cref="Lng"/>) on Ravi's beat for today, and the
    /// catalogue (set-up data): tea in singles and cases, soap with a grocery price, and salt that every shop must carry.
    /// </summary>
    private async Task<int> SetUpAsync()
    {
        await app.LaunchAsync();
        // This user becomes the beat's assignee, and the id is returned for tests that place
        // orders in their name.
        var ravi = app.Person("Ravi Kumar");
        lock (app.Store.Gate)
        {
            var store = app.Store;
            var sai = new FieldShop
            {
                Id = shop = store.NextId<FieldShop>(), TenantId = 1, ShopName = "Sai Stores", Category = "Grocery", City = "Pune",
                ApprovalStatus = ShopApprovalStatus.Approved, Latitude = Lat, Longitude = Lng,
            };
            store.Shops.Add(sai);
            // The schedule uses today's IST weekday, so the beat shows on Today whatever day the
            // test runs.
            store.Routes.Add(new SalesRoute
            {
                Id = store.NextId<SalesRoute>(), TenantId = 1, Name = "Kothrud", AssignedUserId = ravi, IsActive = true,
                Schedules = [new SalesRouteSchedule { DayOfWeek = Ist.Today.DayOfWeek }], Shops = [new SalesRouteShop { ShopId = sai.Id, SortOrder = 1, Shop = sai }],
            });
            // MRP is set 5 above the selling price, and GST applies only when the rate is above
            // zero.
            CatalogueProduct Product(string name, string sku, decimal price, decimal gst) => new()
            {
                Id = store.NextId<CatalogueProduct>(), TenantId = 1, Name = name, Sku = sku, Unit = "pc", Mrp = price + 5, SellingPrice = price,
                GstRatePercent = gst, IsGstApplicable = gst > 0,
            };
            var (tea, soap, salt) = (Product("Tea 250 g", "TEA250", 100m, 5m), Product("Soap 100 g", "SOAP100", 35m, 18m), Product("Salt 1 kg", "SALT1", 25m, 0m));
            store.Products.AddRange([tea, soap, salt]);
            // The single pack has no selling price of its own; the case has 1,150, which an order
            // picking pack index 1 uses.
            store.ProductVariants.AddRange([
                new ProductVariant { Id = store.NextId<ProductVariant>(), ProductId = tea.Id, VariantLabel = "Single", Sku = "TEA250-1", Mrp = 120m, SortOrder = 1, IsActive = true },
                new ProductVariant { Id = store.NextId<ProductVariant>(), ProductId = tea.Id, VariantLabel = "Case of 12", Sku = "TEA250-12", Mrp = 1400m, SellingPrice = 1150m, SortOrder = 2, IsActive = true }]);
            // A grocery-category shop pays 32 for soap in place of the catalogue's 35.
            store.ProductPrices.Add(new ProductPrice
            {
                Id = store.NextId<ProductPrice>(), ProductId = soap.Id, Scope = PriceScope.ShopCategory, ScopeValue = "Grocery", SellingPrice = 32m, Priority = 5, IsActive = true,
            });
            // Salt must be carried at 5 or more, which the order page raises as a reminder.
            store.MandatorySkus.Add(new MandatorySku { Id = store.NextId<MandatorySku>(), TenantId = 1, ProductId = salt.Id, MinQuantity = 5, Message = "Carry salt" });
        }
        return ravi;
    }

    private static async Task SignInAtTheShopAsync(string email = "ravi@demo.local", double lat = Lat)
    {
        Headless.Gps = new Location(lat, Lng) { Accuracy = 10 };
        await SignInAsync(email, Password);
    }

    /// <summary>Opens the order page from the shop's card on Today.</summary>
    private static Task OpenShopAsync() => DoAsync(() => Shown().OfType<Frame>().First(f => f.BindingContext is RouteShopItem).Tap());

    /// <summary>Picks a product and its pack, as the catalogue and the pack picker do, and adds it at the rate shown or agreed.</summary>
    private static async Task AddAsync(string product, int pack, string quantity, string? rate = null)
    {
        // Runs as one UI step: select the product, check the pack picker, set pack and quantity,
        // then the rate.
        await DoAsync(() =>
        {
            var vm = Vm<OrderEntryViewModel>();
            vm.SelectProductCommand.Execute(vm.FilteredProducts.Single(p => p.Title == product));
            // For pack 0 the check is skipped; otherwise the picker's entry at that index must
            // begin with the pack's label, so the index matches what a user would pick.
            Assert.True(pack == 0 || Shown().OfType<Picker>().Single().Items[pack].StartsWith(vm.VariantOptions[pack].Label + " · "));
            (vm.SelectedVariantIndex, vm.QuantityText) = (pack, quantity);
            // With no agreed rate, the offered price keeps what selecting the pack filled in.
            vm.OfferedPrice = rate ?? vm.OfferedPrice;
        });
        await TapAsync("Add to order");
    }

    /// <summary>From the shop's card: two cases of tea at the case rate and three soaps at an agreed 30 (2,521.20 with GST), saved.</summary>
    private static async Task TakeOrderAsync()
    {
        // Worked total: 2 cases × 1,150 = 2,300 plus 5% GST = 2,415.00; 3 soaps × 30 = 90 plus 18%
        // = 106.20; together 2,521.20.
        await OpenShopAsync();
        Assert.Contains("Tell the shopkeeper about: Salt 1 kg (min 5)", (await ScreenAsync()).Texts);
        await AddAsync("Tea 250 g", 1, "2");
        await AddAsync("Soap 100 g", 0, "3", "30");
        await TapAsync("Save order");
        await AnswerAsync("OK");
    }

    /// <summary>An order already on the book (set-up data): Tea 250 g at 100 + 5% GST.</summary>
    private ShopOrder Placed(int by, decimal quantity = 2m, int daysAgo = 0)
    {
        // The line is 2 tea at 100 with 5% GST, so each unit comes to 105; no invoice is posted,
        // so the shop's balance does not include this order.
        lock (app.Store.Gate)
        {
            var id = app.Store.NextId<ShopOrder>();
            var order = new ShopOrder
            {
                Id = id, TenantId = 1, ShopId = shop, PlacedByUserId = by, OrderNumber = $"SO-T-{id}", PlacedAt = DateTime.UtcNow.AddDays(-daysAgo),
                Items = [new ShopOrderItem { Id = app.Store.NextId<ShopOrderItem>(), Sku = "TEA250", ProductName = "Tea 250 g", Quantity = quantity, SellingPrice = 100m, GstPercent = 5m }],
            };
            app.Store.Orders.Add(order);
            return order;
        }
    }

    [Fact]
    public async Task At_the_shop_an_order_keeps_its_packs_and_agreed_rates_bills_the_shop_and_opens_saved()
    {
        await SetUpAsync();
        await SignInAtTheShopAsync();
        await TakeOrderAsync();

        var (location, texts) = await ScreenAsync();
        Assert.Equal("//fieldtoday/shoporderdetail", location);
        // The first order saved through the screens gets the year-based number ending 0001, unlike
        // the SO-T- numbers of seeded orders.
        Assert.Contains($"SO-{Ist.Today:yyyy}-0001", texts);
        // 2,415.00 and 106.20 are the two line totals and 2521.2 the order total.
        Assert.Equal(["2,415.00", "106.20", "2521.2"], texts.Where(t => t is "2,415.00" or "106.20" or "2521.2"));
        lock (app.Store.Gate)
        {
            var order = Assert.Single(app.Store.Orders);
            // The case line keeps its pack label and the case rate; the soap line has no pack and
            // the agreed 30, not the category's 32.
            Assert.Equal([(2m, "Case of 12", 1150m), (3m, null, 30m)], order.Items.Select(i => (i.Quantity, i.VariantLabel, i.SellingPrice)));
            // Saving posted exactly one invoice, equal to the order total, and that is all the
            // shop owes.
            Assert.Equal((2521.20m, 2521.20m), (app.Store.OutstandingOf(shop), app.Store.Ledger.Single().Amount));
            // Only the case line carries a variant; its stock movement is the 2 units ordered.
            Assert.Equal(2m, app.Store.StockMovements.Single(m => m.ProductVariantId is not null && m.FieldOrderId == order.Id).Quantity);
        }
    }

    [Fact]
    public async Task Far_from_the_shop_the_order_is_refused_with_the_geofence_message()
    {
        await SetUpAsync();
        // Moving 0.01° of latitude north puts the device about 1.1 km away, well outside the 100 m
        // the refusal names.
        await SignInAtTheShopAsync(lat: Lat + 0.01);
        await OpenShopAsync();
        await AddAsync("Salt 1 kg", 0, "5");
        await TapAsync("Save order");

        Assert.Equal(["Cannot save order"], await DialogsAsync());
        Assert.Contains("You are 1112m away. Move within 100m of the shop to take an order.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Empty(app.Store.Orders);
    }

    [Fact]
    public async Task A_shops_orders_list_the_open_ones_with_their_value()
    {
        await SetUpAsync();
        await SignInAtTheShopAsync();
        await TakeOrderAsync();
        await DoAsync(() => Shell.Current.GoToAsync($"//fieldtoday/shoporders?shopId={shop}"));

        Assert.Equal([$"SO-{Ist.Today:yyyy}-0001"], await ReadAsync(() => Vm<ShopOrdersViewModel>().Orders.Select(o => o.Reference).ToList()));
        Assert.Equal(2521.20m, await ReadAsync(() => Vm<ShopOrdersViewModel>().CurrentValue));
        // Tab index 1 lists nothing, as the only order is still open.
        await DoAsync(() => Vm<ShopOrdersViewModel>().SelectedTabIndex = 1);
        Assert.Empty(await ReadAsync(() => Vm<ShopOrdersViewModel>().Orders.ToList()));
    }

    [Fact]
    public async Task An_edited_quantity_changes_the_total_the_bill_and_the_history()
    {
        await SetUpAsync();
        await SignInAtTheShopAsync();
        await TakeOrderAsync();
        await TapAsync("Edit order");
        // Worked: 3 cases × 1,150 × 1.05 = 3,622.50, plus 106.20 for the soap = 3,728.70; the
        // extra case's 1,150 × 1.05 = 1,207.50 is billed to the shop.
        await DoAsync(() => (Vm<OrderEditViewModel>().Lines[0].QuantityText, Vm<OrderEditViewModel>().Reason) = ("3", "One more case"));
        await TapAsync("Save changes");
        await AnswerAsync("OK");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("3728.7", texts);
        Assert.Contains("Edited while placed", texts);
        Assert.Contains("Shop billed 1,207.50 more", texts);
        lock (app.Store.Gate)
            Assert.Equal(3728.70m, app.Store.OutstandingOf(shop));
    }

    [Fact]
    public async Task A_cancelled_order_keeps_its_reason_puts_the_stock_back_and_credits_the_shop()
    {
        await SetUpAsync();
        await SignInAtTheShopAsync();
        await TakeOrderAsync();
        await TapAsync("Cancel order");
        await DoAsync(() => Headless.OpenDialogs.Single(d => d.Kind == "prompt").Close("Entered twice"));

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains($"SO-{Ist.Today:yyyy}-0001 cancelled.", texts);
        Assert.Contains("“Entered twice”", texts);
        lock (app.Store.Gate)
        {
            // Cancelling reversed the invoice and the stock movement, leaving nothing owed and no
            // movement recorded.
            Assert.Equal((FieldOrderStatus.Cancelled, 0m), (app.Store.Orders[0].Status, app.Store.OutstandingOf(shop)));
            Assert.Empty(app.Store.StockMovements);
        }
    }

    [Fact]
    public async Task Cancelling_needs_a_reason_the_order_taker_or_the_office_and_from_the_field_the_same_day()
    {
        var ravi = await SetUpAsync();
        // One order by another salesperson, one of this salesperson's from yesterday and one from
        // today, all placed straight in the store.
        var (sitas, yesterdays, todays) = (Placed(app.Person("Sita Devi")), Placed(ravi, daysAgo: 1), Placed(ravi));
        await SignInAtTheShopAsync();
        var api = app.App.Services.GetRequiredService<IApiService>();
        // Posts the cancel and returns its refusal message; ThrowsAsync makes any cancel that
        // succeeds fail the test.
        async Task<string> CancelAsync(ShopOrder order, string reason) =>
            (await Assert.ThrowsAsync<HttpRequestException>(() => api.PostAsync<object>($"field/orders/{order.Id}/cancel", new { reason }))).Message;

        // The refusals are tried in turn: blank reason, another person's order, an earlier day's
        // order, then a repeat after a cancel that went through.
        Assert.Equal("Say why the order is being cancelled.", await CancelAsync(todays, " "));
        Assert.Equal("Only the salesman who took this order, or the office, can cancel it.", await CancelAsync(sitas, "Duplicate"));
        Assert.Equal($"{yesterdays.OrderNumber} was taken on an earlier day; ask the office to cancel it.", await CancelAsync(yesterdays, "Duplicate"));
        await api.PostAsync<object>($"field/orders/{todays.Id}/cancel", new { reason = "Duplicate" });
        Assert.Equal($"{todays.OrderNumber} is already cancelled.", await CancelAsync(todays, "Duplicate"));
    }

    [Fact]
    public async Task The_manager_finds_an_order_in_the_book_by_its_filters_and_opens_it()
    {
        var ravi = await SetUpAsync();
        app.Person("Sita Devi");
        app.Person("Mala Iyer", UserRole.Manager);
        var order = Placed(ravi);
        await SignInAsync("mala@demo.local", Password);
        await MenuAsync("Orders");

        List<string> Shown() => Vm<OrderBookViewModel>().Orders.Select(o => o.Reference).ToList();
        Assert.Equal([order.OrderNumber], await ReadAsync(Shown));
        Assert.Equal("All orders", await ReadAsync(() => Vm<OrderBookViewModel>().Heading));
        // Choosing the other salesperson hides the only order.
        await DoAsync(() => Vm<OrderBookViewModel>().SelectedPersonIndex = Vm<OrderBookViewModel>().People.ToList().FindIndex(p => p.Label == "Sita Devi"));
        Assert.Empty(await ReadAsync(Shown));
        // Back on the first person entry, filter 5 shows nothing while filter 1 shows the order,
        // which then opens in the order book's detail route.
        await DoAsync(() => (Vm<OrderBookViewModel>().SelectedPersonIndex, Vm<OrderBookViewModel>().SelectedFilterIndex) = (0, 5));
        Assert.Empty(await ReadAsync(Shown));
        await DoAsync(() => Vm<OrderBookViewModel>().SelectedFilterIndex = 1);
        await DoAsync(() => Vm<OrderBookViewModel>().OpenOrderCommand.Execute(Vm<OrderBookViewModel>().Orders.Single()));

        Assert.Equal("//orderbook/shoporderdetail", (await ScreenAsync()).Location);
        Assert.Contains(order.OrderNumber, (await ScreenAsync()).Texts);
    }

    [Fact]
    public async Task A_return_raised_on_an_order_waits_in_the_returns_book_at_what_the_shop_was_billed()
    {
        var ravi = await SetUpAsync();
        var order = Placed(ravi);
        await SignInAtTheShopAsync();
        await DoAsync(() => Shell.Current.GoToAsync($"shoporderdetail?orderId={order.Id}&shopId={shop}"));
        await TapAsync("Return items");
        // Reason index 0 and 1 unit of the order's only line.
        await DoAsync(() => (Vm<OrderReturnViewModel>().SelectedReasonIndex, Vm<OrderReturnViewModel>().Lines[0].QuantityText) = (0, "1"));
        await TapAsync("Record return");
        await AnswerAsync("Record");
        Assert.Equal(["Return recorded"], await DialogsAsync());
        await AnswerAsync("OK");

        await DoAsync(() => Shell.Current.GoToAsync("//fieldtoday/returnslist"));
        var row = Assert.Single(await ReadAsync(() => Vm<ReturnsListViewModel>().Returns.ToList()));
        // 1 unit at 100 + 5% is 105, reason 0 shows as Damaged, and the return waits as pending.
        Assert.Equal((order.OrderNumber, ReturnStatus.Pending, 105m, "Damaged"), (row.OrderNumber, row.Status, row.TotalAmount, row.ReasonName));
        // A pending return credits nothing, and Placed posted no invoice, so the balance stays 0.
        lock (app.Store.Gate)
            Assert.Equal(0m, app.Store.OutstandingOf(shop));
    }

    [Fact]
    public async Task Approving_a_return_credits_the_shop_and_rejecting_needs_no_more_than_a_reason()
    {
        var ravi = await SetUpAsync();
        app.Person("Mala Iyer", UserRole.Manager);
        var order = Placed(ravi);
        // Two return notes of 1 and 2 units at 105 each against the order's only line; the first
        // is the one approved as #1 below.
        lock (app.Store.Gate)
            foreach (var quantity in new[] { 1m, 2m })
                app.Store.ReturnNotes.Add(new ReturnNote
                {
                    Id = app.Store.NextId<ReturnNote>(), TenantId = 1, ShopId = shop, FieldOrderId = order.Id, ReturnedAt = DateTime.UtcNow,
                    TotalAmount = 105m * quantity, CreatedBy = ravi,
                    Items = [new ReturnNoteItem { ProductName = "Tea 250 g", Sku = "TEA250", Quantity = quantity, UnitPrice = 105m, LineTotal = 105m * quantity, FieldOrderItemId = order.Items[0].Id }],
                });
        await SignInAsync("mala@demo.local", Password);
        await MenuAsync("Approvals");
        // Approving #1 credits 105; since Placed billed nothing, the shop ends 105 in credit.
        await DoAsync(() => Shown().OfType<Button>().First(b => b.Text == "Approve" && b.BindingContext is ApprovalRow { Id: 1 }).SendClicked());
        await AnswerAsync("Approve");
        Assert.Contains("Return #1 approved — ₹105.00 credited.", (await ScreenAsync()).Texts);
        // After the approval the first Reject left belongs to the 2-unit note, and its prompt asks
        // only for a reason.
        await DoAsync(() => Shown().OfType<Button>().First(b => b.Text == "Reject").SendClicked());
        await DoAsync(() => Headless.OpenDialogs.Single(d => d.Kind == "prompt").Close("Not ours"));

        lock (app.Store.Gate)
        {
            Assert.Equal(-105m, app.Store.OutstandingOf(shop));
            Assert.Equal([(ReturnStatus.Approved, null), (ReturnStatus.Rejected, "Not ours")], app.Store.ReturnNotes.Select(r => (r.Status, r.RejectionReason)));
        }
        // Neither note is still waiting for approval.
        Assert.Empty(await ReadAsync(() => Vm<ManagerApprovalsViewModel>().Pending.ToList()));
    }

    [Fact]
    public async Task A_return_is_refused_past_what_the_order_carried_and_what_came_back_already()
    {
        var ravi = await SetUpAsync();
        var order = Placed(ravi, quantity: 3m);
        await SignInAtTheShopAsync();
        var api = app.App.Services.GetRequiredService<IApiService>();
        // Builds a return request for this order's tea with a fresh client key on each call.
        object Return(decimal quantity) => new
        {
            clientKey = Guid.NewGuid(), shopId = shop, orderId = order.Id,
            lines = new[] { new { productId = (int?)null, sku = "TEA250", productName = "Tea 250 g", quantity, isResaleable = true, returnType = 1 } },
        };

        // 2 of the 3 ordered come back; a second 2 exceeds the 1 left.
        await api.PostAsync<object>("field/returns", Return(2m));
        var over = await Assert.ThrowsAsync<HttpRequestException>(() => api.PostAsync<object>("field/returns", Return(2m)));
        Assert.Equal($"Tea 250 g: 2 is more than the 1 left to return on {order.OrderNumber}.", over.Message);

        // A delivery line for the same order line with 3 ordered, on which the app-side check is
        // tried.
        var line = new DeliveryLineRow(new SyncDeliveryLineDto("Tea 250 g", "TEA250", 3m, 315m, order.Items[0].Id), [new() { Id = 1, Name = "Damaged" }]);
        await DoAsync(() => line.ReturnedText = "4");
        // ReadAsync hands back the running check; IdleAsync lets its dialog open so it can be
        // answered, and only then is the result awaited, which is true for a refused line.
        var refused = await ReadAsync(() => ReturnLineRules.RefuseAsync([line], [line]));
        await IdleAsync();
        Assert.Equal(["More than was ordered"], await DialogsAsync());
        await AnswerAsync("OK");
        Assert.True(await refused);
    }
}

/// <summary>What an order line comes to.</summary>
public class OrderRuleTests
{
    [Fact]
    public void A_lines_total_is_its_rate_less_the_discount_plus_gst_on_what_is_left()
    {
        // Worked: 4 × 50 = 200, less 10% = 180, plus 18% GST of 32.40, totals 212.40.
        var taken = new OrderLineItem { Quantity = 4m, SellingPrice = 50m, DiscountPercent = 10m, GstPercent = 18m };
        // A discount entry of 150 on the same 200 brings the edit line's net and total to 0, not
        // below.
        var edited = new OrderEditLine { QuantityText = "4", PriceText = "50", DiscountText = "150", GstPercent = 18m };

        Assert.Equal((180m, 32.4m, 212.4m), (taken.NetAmount, taken.GstAmount, taken.LineTotal));
        Assert.Equal((0m, 0m), (edited.NetAmount, edited.LineTotal));
    }
}
