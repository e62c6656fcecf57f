/*
 * Drives the signed-in app through its quotations screens and checks what each screen, view model
 * and stored record ends up holding. Each test starts the app, seeds the store's lists while
 * holding `Store.Gate`, signs in, then moves between Shell routes and fills or taps controls by
 * placeholder or button text. Assertions read the current route and visible texts, cast the
 * current page's binding context to its view model, or inspect the store again under the same
 * lock. `AddQuote` and `AddFollowUp` write records straight into the store, so tests set up data
 * without going through the UI.
 */
using Maui.StandIn;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Pages;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>The quotations shell: dashboard, quotes, follow-ups and clients, against a fresh server stand-in each.</summary>
[Collection(AppCollection.Name)]
public class QuotationTests(AppFixture app)
{
    [Fact]
    public async Task A_user_whose_role_and_features_pick_no_field_shell_lands_on_the_dashboard()
    {
        await app.LaunchAsync();
        // The account is added after launch but before sign-in, and under `Store.Gate` like every
        // other store change in these tests.
        lock (app.Store.Gate)
            app.Store.Users.Add(new UserAccount
            {
                Id = app.Store.NextId<UserAccount>(), TenantId = 1, FullName = "Asha Rao", Email = "asha@demo.local",
                Role = UserRole.Accountant, PasswordHash = Passwords.Hash("Quotes@2026"),
            });

        // Signs in with this account rather than the seeded admin that the parameterless
        // `SignInAsync` uses, so the landing route depends on the Accountant role.
        await SignInAsync("asha@demo.local", "Quotes@2026");

        var (location, texts) = await ScreenAsync();
        Assert.Equal("//dashboard", location);
        // The greeting uses only the first word of `FullName`: "Asha Rao" gives "Hello, Asha".
        Assert.Contains("Hello, Asha 👋", texts);
    }

    [Fact]
    public async Task The_dashboard_counts_quotes_sums_the_accepted_ones_and_lists_open_follow_ups_soonest_first()
    {
        // Accepted value: the first quote is 2 × 500 = 1,000 plus 18% tax = 1,180, and the second
        // is 100, so 1,280 in all. The Sent quote's 999 is counted in the total of 3 but not in
        // the value.
        var (first, later, old) = await StartWithAsync(store =>
        {
            var first = AddQuote(store, 1, QuoteStatus.Accepted, Item(2, 500m, tax: 18));   // 1,180.00
            var later = AddQuote(store, 2, QuoteStatus.Accepted, Item(1, 100m));
            AddQuote(store, 3, QuoteStatus.Sent, Item(1, 999m));
            return (AddFollowUp(store, first, Ist.Today.AddDays(3)), AddFollowUp(store, later, Ist.Today.AddDays(-1)),
                AddFollowUp(store, first, Ist.Today.AddDays(-9), completed: true));
        });

        await GoAsync("//dashboard");

        var vm = await ReadAsync(() => (DashboardViewModel)Phone.CurrentPage!.BindingContext);
        // Pending is 2 because the completed follow-up is left out. Overdue is 1, the one due
        // yesterday.
        Assert.Equal((3, 1280m, 2, 1), (vm.TotalQuotes, vm.AcceptedValue, vm.PendingFollowUps, vm.OverdueFollowUps));
        // Recent quotes come newest first: `AddQuote` sets `CreatedAt` later for each higher id,
        // so quote 3 is newest.
        Assert.Equal([3, 2, 1], vm.RecentQuotes.Select(q => q.Id));
        // Upcoming follow-ups are ordered by date, so the overdue one (−1 day) comes before the
        // one due in 3 days.
        Assert.Equal([later.Id, first.Id], vm.UpcomingFollowUps.Select(f => f.Id));
        Assert.DoesNotContain(old.Id, vm.UpcomingFollowUps.Select(f => f.Id));
    }

    [Fact]
    public async Task A_quote_for_a_client_with_two_items_is_saved_numbered_and_listed_with_its_total()
    {
        // The seed adds nothing; the 0 only gives `StartWithAsync` a type to return.
        await StartWithAsync(_ => 0);
        await GoAsync("//quotes");
        await TapAsync("New quote");
        await DoAsync(() => Shown().OfType<Picker>().Single().SelectedIndex = 2);   // Kaveri Builders
        // The quote-level tax is set to 0, so only the per-item tax percentages add tax to the
        // total.
        await TypeAsync("Quote tax %", "0");
        await TypeInAsync("Description", 1, "Ceiling panels");
        await TypeInAsync("Quantity", 1, "10");
        await TypeInAsync("Unit price", 1, "450");
        await TypeInAsync("Discount %", 1, "10");   // 4,050.00 + 18% tax = 4,779.00
        await TapAsync("Add item");
        await TypeInAsync("Description", 2, "Labour");
        await TypeInAsync("Quantity", 2, "3");
        await TypeInAsync("Unit price", 2, "1200");
        // The second item's tax is cleared; the first keeps the 18% shown in the comment above.
        await TypeInAsync("Tax %", 2, "0");         // 3,600.00
        await TapAsync("Create quote");

        var (location, texts) = await ScreenAsync();
        Assert.Equal("//quotes", location);
        Assert.Contains("Kaveri Builders", texts);
        // The total is 4,779 + 3,600 = 8,379, formatted in rupees with grouping and two decimals.
        Assert.Contains("₹8,379.00", texts);
        // The store starts fresh, so this is the year's first quote and gets the sequence 0001.
        Assert.Contains($"QT-{Ist.Today:yyyy}-0001", texts);
        lock (app.Store.Gate)
            Assert.Equal(["Ceiling panels", "Labour"], app.Store.Quotes.Single().Items.Select(i => i.Description));
    }

    [Fact]
    public async Task Saving_a_quote_with_no_client_chosen_shows_please_select_a_client()
    {
        await StartWithAsync(_ => 0);
        await GoAsync("//quotes");
        await TapAsync("New quote");
        await TypeInAsync("Description", 1, "Ceiling panels");
        await TapAsync("Create quote");

        // The client check fails before anything is sent, raising one dialog titled "Error".
        Assert.Equal(["Error"], await DialogsAsync());
        Assert.Equal("Please select a client", await ReadAsync(() => Headless.OpenDialogs.Single().Message));
        await AnswerAsync("OK");
        // After OK the app stays on the create route, so the form can still be corrected.
        Assert.Equal("//quotes/quotes/create", (await ScreenAsync()).Location);
        lock (app.Store.Gate)
            Assert.Empty(app.Store.Quotes);
    }

    [Fact]
    public async Task A_quote_the_server_refuses_shows_why_and_stays_on_the_form()
    {
        await StartWithAsync(_ => 0);
        await GoAsync("//quotes");
        await TapAsync("New quote");
        await DoAsync(() => Shown().OfType<Picker>().Single().SelectedIndex = 2);
        await TypeInAsync("Description", 1, "Ceiling panels");
        await TypeInAsync("Quantity", 1, "0");
        await TapAsync("Create quote");

        // The server's refusal text is shown after the app's own "Could not create quote:" prefix.
        Assert.Equal("Could not create quote: Each item needs a quantity above zero and a price of zero or more.",
            await ReadAsync(() => Headless.OpenDialogs.Single().Message));
        await AnswerAsync("OK");
        Assert.Equal("//quotes/quotes/create", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task Quotes_are_found_by_number_or_by_client_name_in_any_case()
    {
        await StartWithAsync(store =>
        {
            AddQuote(store, 1, QuoteStatus.Draft, Item(1, 10m));
            // Quote 1 is for client 1 (Anand Hardware) and quote 2 for client 3 (Kaveri Builders),
            // numbered 0001 and 0002.
            return AddQuote(store, 3, QuoteStatus.Sent, Item(1, 10m));
        });
        await GoAsync("//quotes");
        var vm = await ReadAsync(() => (QuotesViewModel)Phone.CurrentPage!.BindingContext);

        // Reads the view model's list as soon as typing returns, so the filter must already have
        // applied by the time `TypeAsync` completes.
        async Task<List<string>> Search(string text)
        {
            await TypeAsync("Search quotes", text);
            return vm.Quotes.Select(q => q.Client!.Name).ToList();
        }

        Assert.Equal(["Kaveri Builders"], await Search("0002"));
        Assert.Equal(["Anand Hardware"], await Search("ANAND"));
        // "qt-" matches both quote numbers regardless of case; the newer quote, Kaveri's, is
        // listed first.
        Assert.Equal(["Kaveri Builders", "Anand Hardware"], await Search("qt-"));
        // A search of only a space still lists both quotes.
        Assert.Equal(2, (await Search(" ")).Count);
    }

    [Fact]
    public async Task Opening_a_quote_shows_its_client_items_and_totals_with_the_quotes_own_discount_and_tax()
    {
        await StartWithAsync(store =>
        {
            var quote = AddQuote(store, 2, QuoteStatus.Draft, Item(2, 500m, discount: 10), Item(1, 100m, tax: 18));
            // Quote-level discount and tax are set on the same record before the seed returns,
            // while the lock is still held.
            quote.DiscountPercent = 10;
            quote.TaxPercent = 18;
            return quote;
        });
        await GoAsync("//quotes");

        // Taps the first summary card; it is the only quote.
        await DoAsync(() => Shown().OfType<Frame>().First(f => f.BindingContext is Models.QuoteSummaryModel).Tap());

        var (location, texts) = await ScreenAsync();
        Assert.Equal("//quotes/quotes/detail", location);
        Assert.Contains("Bharat Electricals", texts);
        Assert.Contains("₹900.00", texts);   // 2 × 500 less 10%
        Assert.Contains("₹118.00", texts);   // 100 with 18% tax
        // Takes every visible text from "Items total" onward, so the list below must match the end
        // of the screen exactly.
        var totals = texts.SkipWhile(t => t != "Items total").ToList();
        // 900 + 118 = 1,018. Less 10% (101.80) leaves 916.20. Tax at 18% is 164.916, which rounds
        // to 164.92, giving 1,081.12.
        Assert.Equal(["Items total", "₹1,018.00", "Less discount 10%", "₹101.80", "Taxable", "₹916.20", "Tax 18%", "₹164.92",
            "Total", "₹1,081.12"], totals);
    }

    [Fact]
    public async Task Sharing_a_quote_sends_it_to_the_clients_whatsapp_and_marks_it_sent()
    {
        var quote = await StartWithAsync(store => AddQuote(store, 4, QuoteStatus.Draft, Item(3, 250m)));
        await OpenAsync(quote);

        await TapAsync("Send on WhatsApp");

        Assert.Equal(["Sent"], await DialogsAsync());
        // `app.WhatsApp` records each message the app sends. Client 4's number is used, and the
        // total is 3 × 250 = 750.
        var message = Assert.Single(app.WhatsApp.Sent);
        Assert.Equal("+919811100004", message.PhoneNumber);
        Assert.Contains(quote.QuoteNumber, message.Text);
        Assert.Contains("₹750.00", message.Text);
        // The status change is seen on the same record object the seed returned, read under the
        // lock.
        lock (app.Store.Gate)
            Assert.Equal(QuoteStatus.Sent, quote.Status);
    }

    [Fact]
    public async Task A_follow_up_set_for_today_shows_on_the_quote_and_under_today()
    {
        var quote = await StartWithAsync(store => AddQuote(store, 1, QuoteStatus.Sent, Item(1, 10m)));
        await OpenAsync(quote);

        await TapAsync("Set follow-up");
        // "Set follow-up" opens a dialog that is answered with today's IST date in yyyy-MM-dd
        // form, and then an OK confirmation follows.
        await DoAsync(() => Headless.OpenDialogs.Single().Close(Ist.Today.ToString("yyyy-MM-dd")));
        await AnswerAsync("OK");

        Assert.Contains($"Next follow-up {Ist.Today:dd MMM yyyy}", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Equal(QuoteStatus.FollowUpPending, quote.Status);
        // After the quote's status becomes FollowUpPending, the follow-ups tab lists the quote
        // under today.
        await GoAsync("//followups");
        var vm = await ReadAsync(() => (FollowUpsViewModel)Phone.CurrentPage!.BindingContext);
        Assert.Equal([quote.QuoteNumber], vm.TodayFollowUps.Select(f => f.QuoteNumber));
    }

    [Fact]
    public async Task Follow_ups_fall_overdue_today_or_upcoming_by_the_IST_day_and_a_completed_one_leaves_the_list()
    {
        var ids = await StartWithAsync(store =>
        {
            var quote = AddQuote(store, 1, QuoteStatus.Sent, Item(1, 10m));
            // Offsets −1, 0, +1 and 0 days; the fourth (index 3) is completed, so only the first
            // three are expected in the lists.
            return new[] { -1, 0, 1, 0 }.Select((days, i) => AddFollowUp(store, quote, Ist.Today.AddDays(days), completed: i == 3).Id).ToList();
        });
        await GoAsync("//followups");
        var vm = await ReadAsync(() => (FollowUpsViewModel)Phone.CurrentPage!.BindingContext);
        // Snapshots the ids in the overdue, today and upcoming buckets, in that order.
        List<int>[] Buckets() => [.. new[] { vm.OverdueFollowUps, vm.TodayFollowUps, vm.UpcomingFollowUps }.Select(b => b.Select(f => f.Id).ToList())];
        Assert.Equal([[ids[0]], [ids[1]], [ids[2]]], Buckets());

        await TapAsync("Complete");   // the overdue one is listed first

        // Completing the follow-up empties the overdue bucket; the others are untouched.
        Assert.Equal([[], [ids[1]], [ids[2]]], Buckets());
        lock (app.Store.Gate)
            Assert.True(app.Store.FollowUps.Single(f => f.Id == ids[0]).IsCompleted);
    }

    [Fact]
    public async Task Clients_are_listed_by_name_and_found_by_name_or_phone()
    {
        await StartWithAsync(_ => 0);
        await GoAsync("//clients");
        var vm = await ReadAsync(() => (ClientsViewModel)Phone.CurrentPage!.BindingContext);

        // Clients are listed alphabetically by name.
        Assert.Equal(["Anand Hardware", "Bharat Electricals", "Kaveri Builders", "Sunrise Interiors"], vm.Clients.Select(c => c.Name));
        await TypeAsync("Search clients", "kaveri");
        Assert.Equal(["Kaveri Builders"], vm.Clients.Select(c => c.Name));
        // "100004" matches part of a phone number, not a name.
        await TypeAsync("Search clients", "100004");
        Assert.Equal(["Sunrise Interiors"], vm.Clients.Select(c => c.Name));
    }

    /// <summary>A fresh server holding what <paramref name="seed"/> puts in, and the admin signed in.</summary>
    private async Task<T> StartWithAsync<T>(Func<Store, T> seed)
    {
        // Launch comes first so that the seed writes into the freshly started store.
        await app.LaunchAsync();
        T made;
        lock (app.Store.Gate)
            made = seed(app.Store);
        // Seeding finishes before sign-in, so the data is in place before any page loads it.
        await SignInAsync();
        return made;
    }

    /// <summary>
    /// Navigation runs through `DoAsync`, like every other UI action here.
    /// </summary>
    private static Task GoAsync(string route) => DoAsync(() => Shell.Current.GoToAsync(route));

    private static async Task OpenAsync(QuoteRecord quote)
    {
        await GoAsync("//quotes");
        // The detail route is relative, so it is pushed onto the quotes tab opened just before;
        // the resulting location is "//quotes/quotes/detail".
        await GoAsync($"quotes/detail?id={quote.Id}");
    }

    /// <summary>Types in the <paramref name="nth"/> field with this placeholder: each quote item repeats them.</summary>
    private static Task TypeInAsync(string placeholder, int nth, string text) =>
        DoAsync(() => Shown().OfType<InputView>().Where(v => v.Placeholder == placeholder).ElementAt(nth - 1).Text = text);

    /// <summary>
    /// Arguments are quantity, unit price, discount % and tax %; discount and tax default to 0.
    /// </summary>
    private static QuoteItemRequest Item(decimal quantity, decimal price, decimal discount = 0, decimal tax = 0) =>
        new("Item", "pcs", quantity, price, discount, tax, 1);

    /// <summary>
    /// Builds the quote number from the year and the id padded to four digits (id 2 gives
    /// QT-yyyy-0002). `CreatedAt` is set id minutes ahead, so a higher id always sorts as newer.
    /// The dashboard's recent list and the search order rely on this.
    /// </summary>
    private static QuoteRecord AddQuote(Store store, int clientId, QuoteStatus status, params QuoteItemRequest[] items)
    {
        var id = store.NextId<QuoteRecord>();
        var quote = new QuoteRecord
        {
            Id = id, TenantId = 1, ClientId = clientId, QuoteNumber = $"QT-{Ist.Today:yyyy}-{id:D4}", Status = status,
            Items = [.. items], CreatedAt = DateTime.UtcNow.AddMinutes(id),
        };
        store.Quotes.Add(quote);
        return quote;
    }

    /// <summary>
    /// `day` is stored as the scheduled date and compared with the IST day. A completed follow-up
    /// stays in the store but is left out of the lists.
    /// </summary>
    private static FollowUpRecord AddFollowUp(Store store, QuoteRecord quote, DateTime day, bool completed = false)
    {
        var followUp = new FollowUpRecord
        {
            Id = store.NextId<FollowUpRecord>(), TenantId = 1, QuoteId = quote.Id, ScheduledDate = day, IsCompleted = completed,
        };
        store.FollowUps.Add(followUp);
        return followUp;
    }
}
