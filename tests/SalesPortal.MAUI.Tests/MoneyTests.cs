/*
 * Drives the app's money screens against the in-process server's store: receipts and their
 * reversal, write-offs and putting debt back, the day's collections and the outstanding book. Each
 * test first calls SetUpAsync, which sets the `sai` and `om` shop ids that every other helper
 * uses. Bills and receipts are then seeded straight into the store under its Gate lock, and
 * results are read back from the view models through the fixture's UI helpers. Seeded receipts go
 * through RecordPayment, the method the app's requests reach, so allocation and balances follow
 * the store's own rules.
 */
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>Money from the office's phone: receipts and their reversal, write-offs, the day's collections and the outstanding book.</summary>
[Collection(AppCollection.Name)]
public class MoneyTests(AppFixture app)
{
    /// <summary>
    /// Shop ids set by SetUpAsync; they stay zero until it runs, so each test calls it before Bill,
    /// Paid or any navigation.
    /// </summary>
    private int sai, om;

    /// <summary>A fresh server with Sai Stores on the Kothrud beat and Om Traders on none, and the admin signed in.</summary>
    private async Task SetUpAsync()
    {
        await app.LaunchAsync();
        // Seeding writes to the store the server reads, so it happens under the store's Gate lock,
        // like every other store access in these tests.
        lock (app.Store.Gate)
        {
            // Both shops are approved on tenant 1; only the first goes on a beat, which gives the
            // grouping test one beat row and one row with no beat.
            FieldShop Shop(string name) => new() { Id = app.Store.NextId<FieldShop>(), TenantId = 1, ShopName = name, ApprovalStatus = ShopApprovalStatus.Approved };
            var (s, o) = (Shop("Sai Stores"), Shop("Om Traders"));
            app.Store.Shops.AddRange([s, o]);
            (sai, om) = (s.Id, o.Id);
            app.Store.Routes.Add(new SalesRoute { Id = app.Store.NextId<SalesRoute>(), TenantId = 1, Name = "Kothrud", Shops = [new SalesRouteShop { ShopId = sai, Shop = s }] });
        }
        await SignInAsync();
    }

    /// <summary>An order and its invoice on the shop's account, as the sync push posts them, taken some days ago (set-up data).</summary>
    private int Bill(int shop, decimal amount, int daysAgo = 0)
    {
        // The invoice is dated at the order's PlacedAt, so ageing and oldest-first allocation
        // treat the bill as that many days old; for example, Bill(sai, 1000m, 40) is settled
        // before Bill(sai, 600m).
        lock (app.Store.Gate)
        {
            var order = new ShopOrder { Id = app.Store.NextId<ShopOrder>(), TenantId = 1, ShopId = shop, PlacedByUserId = 1, PlacedAt = DateTime.UtcNow.AddDays(-daysAgo) };
            // The settle page lists bills by this number, which the tests rebuild as "SO-T-" plus
            // the id to compare labels.
            order.OrderNumber = $"SO-T-{order.Id}";
            app.Store.Orders.Add(order);
            // The invoice's ReferenceId is the order id, which is how a later adjustment or a
            // return's credit is tied to this bill.
            Post(shop, LedgerEntryType.Invoice, amount, LedgerReferenceType.FieldOrder, order.Id, order.PlacedAt);
            return order.Id;
        }
    }

    /// <summary>
    /// Posts one ledger line through PostLedger; a negative amount, as for an adjustment or a
    /// credit note, lowers what the shop owes; the entry date defaults to now.
    /// </summary>
    private void Post(int shop, LedgerEntryType type, decimal amount, LedgerReferenceType reference, int id, DateTime? at = null)
    {
        lock (app.Store.Gate)
            app.Store.PostLedger(new ShopLedgerEntry
            {
                TenantId = 1, ShopId = shop, EntryType = type, Amount = amount, EntryDate = at ?? DateTime.UtcNow, ReferenceType = reference, ReferenceId = id,
            });
    }

    /// <summary>A receipt someone took (set-up data), through the same door as the app's.</summary>
    private ShopReceipt Paid(int shop, decimal amount, PaymentMode mode = PaymentMode.Cash, int by = 1, DateTime? on = null)
    {
        // A null `on` leaves the receipt date to the store, and `by` is the user credited as
        // collector, which the collections test groups by; Receipt is read with `!`, so a refused
        // request fails here.
        lock (app.Store.Gate)
            return app.Store.RecordPayment(1, by, new RecordShopPaymentRequest(shop, mode, amount, on, null, null, null)).Receipt!;
    }

    private static Task GoAsync(string route) => DoAsync(() => Shell.Current.GoToAsync(route));

    /// <summary>
    /// Single throws unless exactly one prompt is open, so a step that opens no prompt fails at
    /// this point rather than later.
    /// </summary>
    private static Task PromptAsync(string? text) => DoAsync(() => Headless.OpenDialogs.Single(d => d.Kind == "prompt").Close(text));

    /// <summary>
    /// Used for validation steps, which stay on the payment page and report through its Message.
    /// </summary>
    private static async Task<string?> MessageAfterAsync(string button)
    {
        await TapAsync(button);
        return await ReadAsync(() => Vm<ShopPaymentViewModel>().Message);
    }

    /// <summary>
    /// Each open bill as (label, still outstanding, already received), in the order the settle page
    /// lists them.
    /// </summary>
    private static Task<List<(string, decimal, decimal)>> OpenBillsAsync() =>
        ReadAsync(() => Vm<ShopSettleViewModel>().OpenInvoices.Select(i => (i.Label, i.Outstanding, i.Received)).ToList());

    [Fact]
    public async Task A_part_payment_in_cash_settles_the_oldest_bill_first_and_the_balance_falls()
    {
        await SetUpAsync();
        // Worked example: 1,200 clears the 40-day 1,000 bill first, then 200 goes on the 600 bill,
        // leaving 400 outstanding and 200 received on it.
        Bill(sai, 1000m, 40);
        var recent = Bill(sai, 600m);
        await MenuAsync("Outstanding");
        await TapAsync("Collect");

        // The amount field starts at the full 1,600 the shop owes.
        Assert.Equal(1600m, await ReadAsync(() => Vm<ShopPaymentViewModel>().Amount));
        // A zero amount and then a next-day date are each refused before any receipt is recorded.
        await DoAsync(() => Vm<ShopPaymentViewModel>().Amount = 0m);
        Assert.Equal("Enter what was received.", await MessageAfterAsync("Record receipt"));
        await DoAsync(() => (Vm<ShopPaymentViewModel>().Amount, Vm<ShopPaymentViewModel>().ReceivedOn) = (1200m, Ist.Today.AddDays(1)));
        Assert.Equal("A receipt cannot be dated in the future.", await MessageAfterAsync("Record receipt"));
        await DoAsync(() => Vm<ShopPaymentViewModel>().ReceivedOn = Ist.Today);
        Assert.Equal("Recorded 1,200.00. The shop's balance is now 400.00.", await MessageAfterAsync("Record receipt"));
        Assert.Contains("Cash", (await ScreenAsync()).Texts);

        await GoAsync($"//mgroutstanding/shopsettle?shopId={sai}");
        Assert.Equal([($"SO-T-{recent}", 400m, 200m)], await OpenBillsAsync());
        // Part of this bill is already received, so it cannot be settled on its own.
        Assert.False(await ReadAsync(() => Vm<ShopSettleViewModel>().OpenInvoices.Single().CanSettleAlone));
    }

    [Fact]
    public async Task A_reversed_receipt_puts_the_balance_back_once_and_only_within_a_day()
    {
        await SetUpAsync();
        Bill(sai, 1000m);
        // Backdating CreatedAt by 25 hours puts this receipt just outside the 24-hour reversal
        // window.
        var late = Paid(sai, 100m);
        lock (app.Store.Gate)
            late.CreatedAt = DateTime.UtcNow.AddHours(-25);
        await GoAsync($"//mgroutstanding/shoppayment?shopId={sai}");
        // Mode index 1 is recorded as UPI, as the receipt list below shows; 1,000 − 100 − 300
        // leaves 600.
        await DoAsync(() => (Vm<ShopPaymentViewModel>().Amount, Vm<ShopPaymentViewModel>().SelectedModeIndex) = (300m, 1));
        await TapAsync("Record receipt");
        Assert.Equal(600m, await ReadAsync(() => Vm<ShopPaymentViewModel>().Outstanding));

        // The first Reverse reaches the newest receipt, the 300 one, so the balance returns to 900
        // while both receipts stay listed.
        await TapAsync("Reverse");
        await PromptAsync("Wrong shop");
        Assert.Equal((900m, "Receipt reversed. Both entries stay on the shop's statement."),
            await ReadAsync(() => (Vm<ShopPaymentViewModel>().Outstanding, Vm<ShopPaymentViewModel>().Message)));
        Assert.Equal(["UPI", "Cash"], await ReadAsync(() => Vm<ShopPaymentViewModel>().Receipts.Select(r => r.ModeLabel).ToList()));
        Assert.Contains("Reversed by Demo Admin — Wrong shop", (await ScreenAsync()).Texts);

        // The next Reverse reaches the backdated 100 receipt and is refused by the 24-hour rule.
        await TapAsync("Reverse");
        await PromptAsync("Too late");
        Assert.Equal("A receipt can be reversed only within 24 hours of recording it.", await ReadAsync(() => Vm<ShopPaymentViewModel>().Message));
        // The id after the backdated receipt is the UPI one just reversed, as the refusal
        // confirms; voiding it again through the API is refused, so its amount goes back on the
        // balance only once.
        var again = await Assert.ThrowsAsync<HttpRequestException>(() => app.App.Services.GetRequiredService<IApiService>()
            .PostAsync<object>($"field/ledger/payments/{late.Id + 1}/void", new { reason = "Again" }));
        Assert.Equal("That receipt was already reversed.", again.Message);
    }

    [Fact]
    public async Task A_write_off_needs_a_reason_and_no_more_than_is_still_owed()
    {
        await SetUpAsync();
        Bill(om, 300m);
        await GoAsync($"//mgroutstanding/shopsettle?shopId={om}");

        // One write-off attempt: the amount prompt, then the reason prompt only while a dialog is
        // still open, since a refused amount ends the flow without asking for a reason.
        async Task<string?> WriteOffAsync(string amount, string? reason)
        {
            await TapAsync("Write off the balance");
            await PromptAsync(amount);
            if (Headless.OpenDialogs.Count > 0) await PromptAsync(reason);
            return await ReadAsync(() => Vm<ShopSettleViewModel>().Message);
        }
        // 5,000 is over the 300 bill, so the page refuses it.
        Assert.Equal("Only ₹300.00 is available to write off here.", await WriteOffAsync("5000", null));
        // A blank reason writes nothing off either.
        Assert.Equal("Nothing was written off — a reason is needed.", await WriteOffAsync("300", " "));
        // This receipt is recorded in the store after the page loaded, so 300 still passes the
        // page's cap and the refusal quotes the 200 (300 − 100) the store holds.
        Paid(om, 100m);
        Assert.Equal("Only 200.00 is outstanding there, so 300.00 cannot be written off.", await WriteOffAsync("300", "Shop closed"));
        // None of the three attempts left a write-off behind.
        lock (app.Store.Gate)
            Assert.Empty(app.Store.WriteOffs);
    }

    [Fact]
    public async Task Writing_off_the_rest_of_a_bill_closes_it_and_putting_it_back_reopens_it()
    {
        await SetUpAsync();
        // The 900 receipt covers the 10-day 800 bill and 100 of the 300 bill, leaving 200 on it.
        Bill(om, 800m, 10);
        var recent = Bill(om, 300m);
        Paid(om, 900m);
        await GoAsync($"//mgroutstanding/shopsettle?shopId={om}");
        Assert.Equal([($"SO-T-{recent}", 200m, 100m)], await OpenBillsAsync());

        // Writing off exactly that 200 closes the bill and leaves the shop owing 0.
        await TapAsync("Write off the balance");
        await PromptAsync("200");
        await PromptAsync("Rounding agreed with the owner");
        Assert.Equal("Wrote off 200.00. Om Traders now owes 0.00.", await ReadAsync(() => Vm<ShopSettleViewModel>().Message));
        Assert.Empty(await OpenBillsAsync());
        Assert.Equal(200m, await ReadAsync(() => Vm<ShopSettleViewModel>().AlreadyWrittenOff));

        // Putting the debt back restores the same 200 and reopens the bill with its 100 received.
        await TapAsync("Put the debt back");
        await PromptAsync("Shopkeeper paid after all");
        Assert.Equal("Put 200.00 back on the account; it now stands at 200.00.", await ReadAsync(() => Vm<ShopSettleViewModel>().Message));
        Assert.Equal([($"SO-T-{recent}", 200m, 100m)], await OpenBillsAsync());
        Assert.False(await ReadAsync(() => Vm<ShopSettleViewModel>().HasAlreadyWrittenOff));
    }

    [Fact]
    public async Task An_orders_cancellation_closes_its_bill_and_its_return_credits_it_before_the_oldest()
    {
        await SetUpAsync();
        // Bills of 1,000, 500 and 300, taken 5, 3 and 1 days ago.
        var (first, cancelled, returned) = (Bill(sai, 1000m, 5), Bill(sai, 500m, 3), Bill(sai, 300m, 1));
        // A −500 adjustment referencing the middle order closes that bill.
        Post(sai, LedgerEntryType.Adjustment, -500m, LedgerReferenceType.FieldOrder, cancelled);
        // Return note 7 is tied to the newest order, so the −100 credit note posted against it
        // comes off that bill before the 400 receipt is spread oldest first.
        lock (app.Store.Gate)
            app.Store.ReturnNotes.Add(new ReturnNote { Id = 7, TenantId = 1, ShopId = sai, FieldOrderId = returned, Status = ReturnStatus.Approved });
        Post(sai, LedgerEntryType.CreditNote, -100m, LedgerReferenceType.ReturnNote, 7);
        Paid(sai, 400m);
        await GoAsync($"//mgroutstanding/shopsettle?shopId={sai}");

        // Worked: 400 goes to the 1,000 bill, leaving 600; the returned bill shows 200 left and
        // 100 (the credit) received; 1,800 − 500 − 100 − 400 = 800.
        Assert.Equal([($"SO-T-{first}", 600m, 400m), ($"SO-T-{returned}", 200m, 100m)], await OpenBillsAsync());
        Assert.Equal(800m, await ReadAsync(() => Vm<ShopSettleViewModel>().Outstanding));
    }

    [Fact]
    public async Task The_days_collections_total_by_mode_and_by_collector_and_leave_reversed_receipts_out()
    {
        await SetUpAsync();
        int ravi;
        lock (app.Store.Gate)
            app.Store.Users.Add(new UserAccount { Id = ravi = app.Store.NextId<UserAccount>(), TenantId = 1, FullName = "Ravi Kumar", Role = UserRole.SalesPerson });
        Bill(sai, 5000m, 2);
        Paid(sai, 500m, by: ravi);
        Paid(sai, 200m, PaymentMode.Upi, ravi);
        Paid(sai, 300m, PaymentMode.Cheque);
        Paid(sai, 100m, PaymentMode.Online);
        // This 70 is dated yesterday, so today's list leaves it out.
        Paid(sai, 70m, on: Ist.Today.AddDays(-1));
        // The 50 UPI receipt is recorded and then voided through the API, the same request the
        // app's reversal sends.
        await app.App.Services.GetRequiredService<IApiService>().PostAsync<object>(
            $"field/ledger/payments/{Paid(sai, 50m, PaymentMode.Upi, ravi).Id}/void", new { reason = "Taken twice" });
        await MenuAsync("Collections");

        var vm = Vm<CollectionsViewModel>();
        // Today's standing receipts are 500 cash, 200 UPI, 300 cheque and 100 online: 1,100 in
        // all, 500 cash, 600 counted as digital; the voided one is counted and still listed,
        // making five rows.
        Assert.Equal((1100m, 500m, 600m, 1, 5), await ReadAsync(() => (vm.Total, vm.CashTotal, vm.DigitalTotal, vm.VoidedCount, vm.Rows.Count)));
        // Per collector: the new user has 500 + 200, of which 500 is cash; the admin has 300 + 100
        // with no cash.
        Assert.Equal([("Ravi Kumar", 2, 700m, 500m), ("Demo Admin", 2, 400m, 0m)],
            await ReadAsync(() => vm.ByCollector.Select(c => (c.Name, c.Count, c.Total, c.CashTotal)).ToList()));
        // 5,000 less every standing receipt, yesterday's 70 included: 5,000 − 1,170 = 3,830; the
        // voided 50 is not deducted.
        Assert.Equal(3830m, await ReadAsync(() => vm.Rows[0].ShopOutstanding));
        // The ‹ button steps back one day, where only yesterday's 70 appears.
        await TapAsync("‹");
        Assert.Equal([70m], await ReadAsync(() => vm.Rows.Select(r => r.Amount).ToList()));
    }

    [Fact]
    public async Task Outstanding_ages_open_bills_by_IST_day_and_adds_up_by_beat()
    {
        await SetUpAsync();
        // Four 100 bills at 91, 61, 31 and 30 days on the first shop; the second shop has one 250
        // bill 100 days old.
        foreach (var days in new[] { 91, 61, 31, 30 })
            Bill(sai, 100m, days);
        Bill(om, 250m, 100);
        // Taken oldest first, the 50 receipt halves the 91-day bill, so of the first shop's 350,
        // 50 is over 90 days.
        Paid(sai, 50m);
        await MenuAsync("Outstanding");

        var vm = Vm<ManagerOutstandingViewModel>();
        Assert.Equal([("Sai Stores", 350m, 50m), ("Om Traders", 250m, 250m)], await ReadAsync(() => vm.Rows.Select(r => (r.Name, r.Outstanding, r.Over90)).ToList()));
        var sai0 = (await app.App.Services.GetRequiredService<IApiService>().GetAsync<List<ManagerOutstandingViewModel.ShopBalanceDto>>("field/ledger/outstanding"))![0];
        // One 100 bill falls in each of three ageing figures and the 50 left on the 91-day bill in
        // the fourth; the 30- and 31-day bills land in different figures.
        Assert.Equal(new ManagerOutstandingViewModel.AgeingDto(100m, 100m, 100m, 50m), sai0.Ageing);
        // Grouping sums the shops on each beat; the shop on no beat forms its own group.
        await DoAsync(() => vm.GroupByRoute = true);
        Assert.Equal([("Kothrud", "1 shop(s)", 350m), ("Not on a beat", "1 shop(s)", 250m)],
            await ReadAsync(() => vm.Rows.Select(r => (r.Name, r.Detail, r.Outstanding)).ToList()));
    }
}
