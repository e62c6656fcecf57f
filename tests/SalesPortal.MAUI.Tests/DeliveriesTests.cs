/*
 * Covers deliveries end to end against a fresh server per test. The office books orders onto a
 * day's run and reads the board. The delivery person works his round, completes or fails drops,
 * and the office corrects a finished drop. SetUpAsync seeds one delivery person with a van, two
 * approved shops and tea. Order and Booked add orders with their invoices and drops straight into
 * the store, under its Gate lock. CompleteAsync pushes an outcome the way the drop page does.
 * Balance reads the shop's outstanding, so the tests trace each bill and payment into the ledger.
 */
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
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

/// <summary>
/// Deliveries: the office books orders onto a day's run and watches the board; the delivery person works his round and
/// completes or fails each drop; a drop already done is corrected.
/// </summary>
[Collection(AppCollection.Name)]
public class DeliveriesTests(AppFixture app)
{
    /// <summary>
    /// Ids of the seeded delivery person, the two shops and tea; SetUpAsync sets them, so every
    /// test calls it first.
    /// </summary>
    private int dinesh, sai, om, tea;

    /// <summary>A fresh server with Dinesh, a delivery person who drives MH12AB1234, two shops and tea in the catalogue (set-up data).</summary>
    private async Task SetUpAsync()
    {
        // A fresh server, then all seed data goes into tenant 1 under one lock on the store's
        // Gate.
        await app.LaunchAsync();
        lock (app.Store.Gate)
        {
            var store = app.Store;
            dinesh = store.NextId<UserAccount>();
            store.Users.Add(new UserAccount
            {
                Id = dinesh, TenantId = 1, FullName = "Dinesh Patil", Email = "dinesh@demo.local", Role = UserRole.DeliveryPerson,
                PasswordHash = Passwords.Hash(Password),
            });
            store.Vehicles.Add(new DeliveryVehicle { Id = store.NextId<DeliveryVehicle>(), TenantId = 1, RegistrationNumber = "MH12AB1234", AssignedUserId = dinesh });
            // Each shop takes the next id and is already approved, so orders and drops can be
            // placed on it.
            FieldShop Shop(string name) => new() { Id = store.NextId<FieldShop>(), TenantId = 1, ShopName = name, ApprovalStatus = ShopApprovalStatus.Approved };
            var (s, o) = (Shop("Sai Stores"), Shop("Om Traders"));
            store.Shops.AddRange([s, o]);
            (sai, om) = (s.Id, o.Id);
            var product = new CatalogueProduct { Id = store.NextId<CatalogueProduct>(), TenantId = 1, Name = "Tea 250 g", Sku = "TEA250", Mrp = 110m, SellingPrice = 100m };
            store.Products.Add(product);
            tea = product.Id;
        }
    }

    /// <summary>An order with its invoice on the shop's account, as the sync push leaves it (set-up data): tea at 100 and soap at 35.</summary>
    private ShopOrder Order(int shop, decimal teas = 10m, decimal soaps = 6m)
    {
        lock (app.Store.Gate)
        {
            var store = app.Store;
            // With the defaults, 10 teas at 100 plus 6 soaps at 35 total 1210, the bill every
            // later balance starts from.
            var order = new ShopOrder
            {
                Id = store.NextId<ShopOrder>(), TenantId = 1, ShopId = shop, PlacedByUserId = 1, PlacedAt = DateTime.UtcNow,
                Items = [new ShopOrderItem { Id = store.NextId<ShopOrderItem>(), ProductId = tea, Sku = "TEA250", ProductName = "Tea 250 g", Quantity = teas, SellingPrice = 100m },
                    new ShopOrderItem { Id = store.NextId<ShopOrderItem>(), Sku = "SOAP100", ProductName = "Soap 100 g", Quantity = soaps, SellingPrice = 35m }],
            };
            order.OrderNumber = $"SO-T-{order.Id}";
            store.Orders.Add(order);
            // The invoice is posted at the order's total as soon as the order exists, so the shop
            // owes it before any drop.
            store.PostLedger(new ShopLedgerEntry
            {
                TenantId = 1, ShopId = shop, EntryType = LedgerEntryType.Invoice, Amount = order.TotalAmount, EntryDate = order.PlacedAt,
                ReferenceType = LedgerReferenceType.FieldOrder, ReferenceId = order.Id,
            });
            return order;
        }
    }

    /// <summary>An order's drop booked for Dinesh some days ahead (set-up data).</summary>
    private int Booked(ShopOrder order, int daysAhead = 0)
    {
        lock (app.Store.Gate)
        {
            // The drop goes to the seeded delivery person on today plus daysAhead, with a bill
            // number made from the order id.
            var drop = new OrderDelivery
            {
                Id = app.Store.NextId<OrderDelivery>(), TenantId = 1, FieldOrderId = order.Id, ShopId = order.ShopId, DeliveryPersonUserId = dinesh,
                ScheduledDate = Ist.Today.AddDays(daysAhead), BillNumber = $"INV-T-{order.Id}",
            };
            app.Store.Deliveries.Add(drop);
            return drop.Id;
        }
    }

    /// <summary>
    /// Id of a seeded return reason by name; First throws if no reason has that name.
    /// </summary>
    private int Reason(string name)
    {
        lock (app.Store.Gate)
            return app.Store.ReturnReasonsOf(1).First(r => r.Name == name).Id;
    }

    /// <summary>
    /// The shop's outstanding as the server's ledger has it, read under the lock.
    /// </summary>
    private decimal Balance(int shop)
    {
        lock (app.Store.Gate)
            return app.Store.OutstandingOf(shop);
    }

    private static Task GoAsync(string route) => DoAsync(() => Shell.Current.GoToAsync(route));

    /// <summary>A drop's outcome sent as the drop page sends it, through the app's delivery capture.</summary>
    private async Task<CaptureResult> CompleteAsync(int drop, DeliveryStatus status, PaymentEntry[] paid, string? reason = null,
        SyncDeliveryReturnLineDto[]? back = null, Guid? key = null)
    {
        // ReadAsync yields the capture task started on the app's side; the first await gets that
        // task, the second its result.
        var result = await await ReadAsync(() => app.App.Services.GetRequiredService<IDeliveryCaptureService>()
            .CompleteAsync(drop, status, paid, reason, back, key ?? Guid.NewGuid()));
        // IdleAsync lets the app finish what the push set off before the test looks at the store
        // or screen.
        await IdleAsync();
        return result;
    }

    /// <summary>Dinesh signs in on his round and opens its only drop.</summary>
    private static async Task OpenTheDropAsync()
    {
        await SignInAsync("dinesh@demo.local", Password);
        // Single makes it a precondition that the round shows exactly one drop.
        await DoAsync(() => Vm<DeliveriesViewModel>().OpenDropCommand.Execute(Vm<DeliveriesViewModel>().Drops.Single()));
    }

    [Fact]
    public async Task The_office_books_an_order_from_its_page_for_a_delivery_person_and_the_board_shows_it_with_his_van()
    {
        await SetUpAsync();
        var order = Order(sai);
        await SignInAsync();
        await GoAsync($"shoporderdetail?orderId={order.Id}");
        // The driver picker starts with "Not assigned", so the delivery person is at index 1.
        Assert.Equal(["Not assigned", "Dinesh Patil"], await ReadAsync(() => Vm<ShopOrderDetailViewModel>().DriverNames.ToList()));

        // Yesterday's date is tried first and must be refused.
        await DoAsync(() => (Vm<ShopOrderDetailViewModel>().ScheduledDate, Vm<ShopOrderDetailViewModel>().SelectedDriverIndex) = (Ist.Today.AddDays(-1), 1));
        await TapAsync("Schedule delivery");
        Assert.Equal("A delivery cannot be booked for a day gone by.", await ReadAsync(() => Vm<ShopOrderDetailViewModel>().Message));
        await DoAsync(() => (Vm<ShopOrderDetailViewModel>().ScheduledDate, Vm<ShopOrderDetailViewModel>().ScheduleNote) = (Ist.Today, "Ring twice"));
        await TapAsync("Schedule delivery");
        Assert.Equal($"Delivery scheduled for {Ist.Today:dd MMM yyyy}.", await ReadAsync(() => Vm<ShopOrderDetailViewModel>().Message));
        // The note is shown with its author, the signed-in admin.
        Assert.StartsWith("Last change: Ring twice — Demo Admin", await ReadAsync(() => Vm<ShopOrderDetailViewModel>().ExistingNoteLabel));

        await GoAsync("//mgrboard");
        var row = Assert.Single(await ReadAsync(() => Vm<ManagerBoardViewModel>().Rows.ToList()));
        // Booked from the page, the drop gets a server-made bill number for the year, and the
        // board shows its van and 1210 owed.
        Assert.Equal(("Sai Stores", DeliveryStatus.Pending, $"INV-{Ist.Today:yyyy}-0001", "Dinesh Patil · MH12AB1234", 1210m),
            (row.ShopName, row.Status, row.BillNumber, row.Assignment, row.Outstanding));
    }

    [Fact]
    public async Task The_planner_books_the_picked_waiting_orders_and_a_failed_drop_goes_back_on_the_run_with_its_bill()
    {
        await SetUpAsync();
        // Two full orders of 1210 each; the third is 4 teas and no soap, 400.
        var (first, waiting, failed) = (Order(sai), Order(om), Order(om, 4m, 0m));
        await SignInAsync();
        await CompleteAsync(Booked(failed), DeliveryStatus.Failed, [], "Shop shut");
        // The second shop owed 1210 + 400 = 1610; failing the 400 drop takes its bill off, leaving
        // 1210.
        Assert.Equal(1210m, Balance(om));

        await MenuAsync("Plan deliveries");
        // The failed order is back among the waiting orders, after the two never booked.
        Assert.Equal([first.OrderNumber, waiting.OrderNumber, failed.OrderNumber],
            await ReadAsync(() => Vm<DeliveryPlannerViewModel>().Orders.Select(o => o.OrderNumber).ToList()));
        await DoAsync(() =>
        {
            var vm = Vm<DeliveryPlannerViewModel>();
            (vm.Orders[0].IsSelected, vm.Orders[2].IsSelected, vm.SelectedDriverIndex) = (true, true, 1);
        });
        await TapAsync("Schedule");
        Assert.Equal($"2 orders put on the run for {Ist.Today:dd MMM yyyy}.", await ReadAsync(() => Vm<DeliveryPlannerViewModel>().Message));
        Assert.Equal([waiting.OrderNumber], await ReadAsync(() => Vm<DeliveryPlannerViewModel>().Orders.Select(o => o.OrderNumber).ToList()));
        // Re-booking the failed order puts its 400 bill back: 1210 + 400 = 1610.
        Assert.Equal(1610m, Balance(om));
        lock (app.Store.Gate)
            Assert.All(app.Store.Deliveries, d => Assert.Equal((DeliveryStatus.Pending, dinesh, Ist.Today), (d.Status, d.DeliveryPersonUserId, d.ScheduledDate)));
    }

    [Fact]
    public async Task The_delivery_person_sees_his_days_round_and_then_the_drops_he_delivered()
    {
        await SetUpAsync();
        var today = Booked(Order(sai));
        // A drop booked for tomorrow must stay off today's round.
        Booked(Order(om), daysAhead: 1);
        await SignInAsync("dinesh@demo.local", Password);
        // A delivery person lands on his round page after sign-in.
        Assert.Equal("//deliveries", (await ScreenAsync()).Location);
        Assert.Equal([("Sai Stores", "1,210.00 due", "Pending")],
            await ReadAsync(() => Vm<DeliveriesViewModel>().Drops.Select(d => (d.ShopName, d.AmountLabel, d.StatusLabel)).ToList()));

        await CompleteAsync(today, DeliveryStatus.Delivered, [new(PaymentMode.Cash, 1000m, null)]);
        await TapAsync("Delivered");
        // After 1000 in cash on a 1210 bill, the delivered list shows 210 still owed.
        Assert.Equal([("Sai Stores", "Billed 1,210.00 · collected 1,000.00", "210.00 still owed")],
            await ReadAsync(() => Vm<DeliveriesViewModel>().Drops.Select(d => (d.ShopName, d.AmountLabel, d.OutcomeLabel)).ToList()));
    }

    [Fact]
    public async Task A_drop_delivered_with_a_line_part_returned_and_paid_by_upi_bills_only_what_the_shop_kept()
    {
        await SetUpAsync();
        var order = Order(sai);
        var drop = Booked(order);
        await OpenTheDropAsync();
        await DoAsync(() =>
        {
            var vm = Vm<DeliveryDetailViewModel>();
            (vm.Lines[0].ReturnedText, vm.Lines[0].SelectedReasonIndex, vm.Lines[0].IsResaleable) = ("2", 0, true);
            (vm.CashAmount, vm.UpiAmount, vm.OnlineReference) = (0m, 1010m, "UPI4471");
        });
        await TapAsync("Show payment QR");
        Assert.NotNull(await ReadAsync(() => Vm<DeliveryDetailViewModel>().UpiQrImage));
        await TapAsync("Mark delivered");
        // Continue answers the page's confirmation; the next dialog must then be titled Part
        // delivered.
        await AnswerAsync("Continue");
        Assert.Equal(["Part delivered"], await DialogsAsync());
        await AnswerAsync("OK");

        // A bill cut to 1010 against 1010 paid leaves nothing owed.
        Assert.Equal(0m, Balance(sai));
        lock (app.Store.Gate)
        {
            var store = app.Store;
            var receipt = Assert.Single(store.Receipts);
            // One door receipt by UPI with its reference, tied to this drop and to the delivery
            // person.
            Assert.Equal((CollectionSource.Door, PaymentMode.Upi, 1010m, "UPI4471", drop, dinesh),
                (receipt.Source, receipt.Mode, receipt.Amount, receipt.ReferenceNumber, receipt.DeliveryId, receipt.ReceivedByUserId));
            var back = Assert.Single(Assert.Single(store.ReturnNotes).Items);
            // The return note holds the 2 teas of the order's tea line, worth 200.
            Assert.Equal((order.Items[0].Id, 2m, 200m), (back.FieldOrderItemId, back.Quantity, back.LineTotal));
            // Stock records one Return movement of 2.
            Assert.Equal(2m, Assert.Single(store.StockMovements, m => m.Kind == StockMovementKind.Return).Quantity);
            // The order counts as delivered even though its drop is only part delivered.
            Assert.Equal((FieldOrderStatus.Delivered, DeliveryStatus.PartiallyDelivered), (order.Status, store.Deliveries.Single().Status));
        }
    }

    [Fact]
    public async Task A_drop_paid_by_its_qr_alone_is_taken_once_by_upi_in_place_of_the_cash_filled_in()
    {
        await SetUpAsync();
        Booked(Order(sai));
        await OpenTheDropAsync();
        await TapAsync("Show payment QR");
        // Showing the QR moves the whole 1210 to UPI and clears the cash.
        Assert.Equal((0m, 1210m), await ReadAsync(() => (Vm<DeliveryDetailViewModel>().CashAmount, Vm<DeliveryDetailViewModel>().UpiAmount)));
        await TapAsync("Mark delivered");
        await AnswerAsync("OK");

        Assert.Equal(0m, Balance(sai));
        lock (app.Store.Gate)
            Assert.Equal((PaymentMode.Upi, 1210m), (Assert.Single(app.Store.Receipts).Mode, app.Store.Receipts.Single().Amount));
    }

    [Fact]
    public async Task A_failed_drop_needs_a_reason_in_a_few_words_and_leaves_the_shop_unbilled()
    {
        await SetUpAsync();
        Booked(Order(om));
        await OpenTheDropAsync();
        await TapAsync("Could not deliver");
        // "shut" has 4 letters, one short of the 5 the page asks for.
        await DoAsync(() => (Vm<DeliveryDetailViewModel>().SelectedFailureReason, Vm<DeliveryDetailViewModel>().OtherFailureReason) = ("Other", "shut"));
        await TapAsync("Confirm failed delivery");
        Assert.Equal("Write the reason in a few words — at least 5 letters.", await ReadAsync(() => Headless.OpenDialogs.Single().Message));
        await AnswerAsync("OK");

        await DoAsync(() => Vm<DeliveryDetailViewModel>().OtherFailureReason = "Shutter down");
        await TapAsync("Confirm failed delivery");
        await AnswerAsync("OK");
        // The failed drop takes its 1210 bill off the second shop.
        Assert.Equal(0m, Balance(om));
        lock (app.Store.Gate)
        {
            // A free-text reason is stored with an "Other reason: " prefix.
            Assert.Equal((DeliveryStatus.Failed, "Other reason: Shutter down"), (app.Store.Deliveries.Single().Status, app.Store.Deliveries.Single().FailureReason));
            Assert.Empty(app.Store.Receipts);
        }
    }

    [Fact]
    public async Task The_office_corrects_a_drops_payment_and_its_door_receipts_are_taken_again()
    {
        await SetUpAsync();
        var drop = Booked(Order(sai));
        await SignInAsync();
        // The drop is first recorded as paid 1210 by UPI with reference UPI1.
        await CompleteAsync(drop, DeliveryStatus.Delivered, [new(PaymentMode.Upi, 1210m, "UPI1")]);
        await GoAsync("delivereddrops?mode=delivered");
        Assert.Equal(["Delivered by Dinesh Patil"], await ReadAsync(() => Vm<DeliveriesViewModel>().Drops.Select(d => d.DeliveryPersonLabel).ToList()));
        await DoAsync(() => Vm<DeliveriesViewModel>().OpenDropCommand.Execute(Vm<DeliveriesViewModel>().Drops.Single()));

        await TapAsync("Correct this drop");
        await DoAsync(() => (Vm<DeliveredDropViewModel>().CashAmount, Vm<DeliveredDropViewModel>().UpiAmount, Vm<DeliveredDropViewModel>().CorrectionReason) =
            (210m, 1000m, "Part paid in cash"));
        await TapAsync("Save correction");
        Assert.Equal("Drop corrected: billed 1,210.00, collected 1,210.00, 0.00 still owed.", await ReadAsync(() => Vm<DeliveredDropViewModel>().Message));
        Assert.Equal(0m, Balance(sai));
        lock (app.Store.Gate)
        {
            // The first UPI receipt is voided, and its void reason carries the correction reason.
            Assert.Equal("Drop corrected: Part paid in cash", Assert.Single(app.Store.Receipts, r => r.IsVoided).VoidReason);
            // The drop's door receipts are now 210 cash and 1000 UPI; the UPI part keeps reference
            // UPI1, and OrderBy fixes the order compared.
            Assert.Equal(new (PaymentMode, decimal, string?)[] { (PaymentMode.Cash, 210m, null), (PaymentMode.Upi, 1000m, "UPI1") },
                app.Store.DoorReceiptsOf(app.Store.Deliveries.Single()).Select(r => (r.Mode, r.Amount, r.ReferenceNumber)).OrderBy(r => r.Mode));
        }
    }

    // ---- Rules

    [Fact]
    public async Task The_drop_page_refuses_more_delivered_than_ordered_a_return_with_no_reason_and_everything_coming_back()
    {
        // A line of 12 teas with a single return reason; reason index −1 means none is picked.
        static DeliveryLineRow Line(string delivered, string? returned = null, int reason = -1)
        {
            var line = new DeliveryLineRow(new SyncDeliveryLineDto("Tea 250 g", "TEA250", 12m, 600m, 11), [new() { Id = 3, Name = "Damaged" }]);
            (line.DeliveredText, line.SelectedReasonIndex) = (delivered, reason);
            if (returned is not null) line.ReturnedText = returned;
            return line;
        }
        static async Task<string?> RefusalAsync(DeliveryLineRow line)
        {
            // The refusal check gets all lines and only those returning. It runs on the app's
            // side, and IdleAsync lets any dialog appear.
            var refused = await ReadAsync(() => ReturnLineRules.RefuseAsync([line], [.. new[] { line }.Where(l => l.IsReturning)]));
            await IdleAsync();
            var title = (await DialogsAsync()).SingleOrDefault();
            if (title is not null) await AnswerAsync("OK");
            // A refusal must come with exactly one dialog, and no dialog means no refusal.
            Assert.Equal(title is not null, await refused);
            return title;
        }

        // 13 delivered against 12 ordered.
        Assert.Equal("More than was ordered", await RefusalAsync(await ReadAsync(() => Line("13"))));
        // 2 returned with no reason picked.
        Assert.Equal("Reason needed", await RefusalAsync(await ReadAsync(() => Line("10", "2"))));
        // Nothing delivered and all 12 returned.
        Assert.Equal("Everything is coming back", await RefusalAsync(await ReadAsync(() => Line("0", "12", 0))));
        // 10 delivered and 2 returned with a reason passes.
        Assert.Null(await RefusalAsync(await ReadAsync(() => Line("10", "2", 0))));
    }

    [Fact]
    public async Task A_drop_is_completed_once_per_upload_and_never_with_more_back_than_went_out_or_everything_back()
    {
        await SetUpAsync();
        var order = Order(sai);
        var drop = Booked(order);
        var damaged = Reason("Damaged");
        var (teaLine, soapLine) = (order.Items[0].Id, order.Items[1].Id);
        await SignInAsync("dinesh@demo.local", Password);

        // 11 teas back when only 10 went out is refused, and the message names both counts.
        Assert.Equal("Tea 250 g: 11 coming back, but 10 went out.", (await CompleteAsync(drop, DeliveryStatus.PartlyDelivered, [],
            back: [new(teaLine, 11m, damaged, false)])).Message);
        // Every tea and soap back is refused as a part delivery.
        Assert.Equal("Everything came back: record the drop as not delivered.", (await CompleteAsync(drop, DeliveryStatus.PartlyDelivered, [],
            back: [new(teaLine, 10m, damaged, false), new(soapLine, 6m, damaged, false)])).Message);
        // The same key on two uploads marks the second as a repeat of the first.
        var key = Guid.NewGuid();
        SyncDeliveryReturnLineDto[] two = [new(teaLine, 2m, damaged, false)];
        // 2 teas back and 1010 in cash is accepted.
        Assert.Equal(CaptureDispatch.Sent, (await CompleteAsync(drop, DeliveryStatus.PartlyDelivered, [new(PaymentMode.Cash, 1010m, null)], back: two, key: key)).Dispatch);
        Assert.Equal("The delivery was already with the office.",
            (await CompleteAsync(drop, DeliveryStatus.PartlyDelivered, [new(PaymentMode.Cash, 1010m, null)], back: two, key: key)).Message);
        // A later upload with a different outcome for a drop already recorded is refused.
        Assert.Equal("This drop is recorded as part delivered already.", (await CompleteAsync(drop, DeliveryStatus.Delivered, [])).Message);
        // 1210 − 200 returned − 1010 paid leaves 0, and the single receipt shows the repeated
        // upload took no second payment.
        Assert.Equal(0m, Balance(sai));
        Assert.Single(app.Store.Receipts);
    }

    [Fact]
    public async Task A_drop_is_corrected_within_a_day_and_its_returns_only_until_the_office_decides_them()
    {
        await SetUpAsync();
        var order = Order(sai);
        var drop = Booked(order);
        var damaged = Reason("Damaged");
        await SignInAsync();
        // The drop is recorded as part delivered, with 2 teas back and 1010 in cash.
        await CompleteAsync(drop, DeliveryStatus.PartlyDelivered, [new(PaymentMode.Cash, 1010m, null)], back: [new(order.Items[0].Id, 2m, damaged, false)]);
        var api = app.App.Services.GetRequiredService<IApiService>();
        // Posts a correction straight to the server with the given tea return and cash amount.
        Task<CorrectDropResultDto?> CorrectAsync(decimal cash, decimal teasBack = 2m) => api.PostAsync<CorrectDropResultDto>($"field/my-deliveries/{drop}/correct",
            new CorrectDropRequest([new(order.Items[0].Id, teasBack, damaged, false)], [new(PaymentMode.Cash, cash, null)], null));

        // A correction that matches what was recorded reports no change.
        Assert.False((await CorrectAsync(1010m))!.Changed);
        // The office approves the drop's return note.
        await api.PostAsync<object>($"field/returns/{app.Store.ReturnNotes.Single().Id}/approve", new { });
        // After that, changing the returned teas from 2 to 1 is refused, with the server's text as
        // the exception message.
        var decided = await Assert.ThrowsAsync<HttpRequestException>(() => CorrectAsync(1110m, 1m));
        Assert.Equal("The office has decided what came back on this drop, so the returns can no longer be changed.", decided.Message);
        // Returns as recorded but cash cut to 1000: changed, billed 1010, collected 1000.
        Assert.Equal((true, 1010m, 1000m), await CorrectAsync(1000m) is { } paid ? (paid.Changed, paid.Billed, paid.Collected) : default);

        lock (app.Store.Gate)
            app.Store.Deliveries.Single().SyncedAt = DateTime.UtcNow.AddHours(-25);
        var late = await Assert.ThrowsAsync<HttpRequestException>(() => CorrectAsync(1010m));
        Assert.Equal("A drop can be corrected only within 24 hours of recording it.", late.Message);
    }
}
