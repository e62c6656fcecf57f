using System.Net;
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>Staff, logins and permissions, from the admin's phone and the phones of the people they add.</summary>
[Collection(AppCollection.Name)]
public class StaffTests(AppFixture app)
{
    /// <summary>
    /// The current launch's app-data directory, captured by LaunchAsync; PhoneAsync builds each
    /// phone's folder beneath it.
    /// </summary>
    private string home = "";

    [Fact]
    public async Task Added_people_sign_in_to_the_shell_their_role_picks()
    {
        await LaunchAsync();
        await PhoneAsync("admin");
        await SignInAsync();
        await MenuAsync("Staff");
        // Role values are picker positions in the add form; the second loop expects 0 to open
        // //fieldtoday, 2 //deliveries and 1 //mgrboard.
        foreach (var (name, role) in new[] { ("Ravi Kumar", 0), ("Dinesh Rao", 2), ("Meena Shah", 1) })
        {
            await TapAsync("Add person");
            await DoAsync(() =>
            {
                // The name is split on its single space into first and last; Email and PhoneOf
                // derive the person's sign-in details from the same name that
                // SignInOnTheirPhoneAsync uses later.
                var form = Vm<AdminStaffEditViewModel>();
                (form.FirstName, form.LastName) = (name.Split(' ')[0], name.Split(' ')[1]);
                (form.Email, form.Phone, form.TempPassword) = (Email(name), PhoneOf(name), Password);
                form.SelectedRoleIndex = role;
            });
            await TapAsync("Add");
        }
        Assert.Equal("//mgrboard/adminstaff", (await ScreenAsync()).Location);
        // The list is expected in name order, with the seeded Demo Admin among the three new
        // people.
        Assert.Equal(["Demo Admin", "Dinesh Rao", "Meena Shah", "Ravi Kumar"],
            await ReadAsync(() => Vm<AdminStaffViewModel>().Staff.Select(s => s.FullName).ToList()));
        // The temporary password must have gone to the new person's WhatsApp.
        Assert.Contains(app.WhatsApp.Sent, m => m.PhoneNumber == PhoneOf("Ravi Kumar") && m.Text.Contains(Password));

        // Each person signs in on their own phone folder, so no sign-in replaces another's stored
        // session.
        foreach (var (name, shell) in new[] { ("Ravi Kumar", "//fieldtoday"), ("Dinesh Rao", "//deliveries"), ("Meena Shah", "//mgrboard") })
        {
            await SignInOnTheirPhoneAsync(name);
            Assert.Equal(shell, (await ScreenAsync()).Location);
        }
    }

    [Fact]
    public async Task A_temporary_password_must_pass_the_password_rule()
    {
        await LaunchAsync();
        await SignInAsync();
        await MenuAsync("Staff");
        await TapAsync("Add person");
        var form = await ReadAsync(() => Vm<AdminStaffEditViewModel>());
        (form.FirstName, form.LastName, form.Email, form.Phone) = ("Ravi", "Kumar", "ravi@demo.local", "+919800000011");

        // Two bad temporary passwords in turn: one under 8 characters, then one long enough but
        // ending in a space; each is refused with its own message.
        await DoAsync(() => form.TempPassword = "Ravi");
        await TapAsync("Add");
        Assert.Contains("The temporary password must be at least 8 characters.", (await ScreenAsync()).Texts);
        await DoAsync(() => form.TempPassword = "Ravi@2026 ");
        await TapAsync("Add");
        Assert.Contains("A password cannot start or end with a space.", (await ScreenAsync()).Texts);
        // The store still holds one user, so neither refused form created a person on the server.
        lock (app.Store.Gate)
            Assert.Single(app.Store.Users);
    }

    [Fact]
    public async Task Switching_someone_off_signs_them_out_until_switched_on()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        // Ravi is signed in on his phone before he is switched off, so the later restart of his
        // phone meets a session the server no longer honours.
        await SignInOnTheirPhoneAsync("Ravi Kumar");

        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Disable", r => r.FullName == "Ravi Kumar");
        await AnswerAsync("Disable");
        Assert.Contains("Ravi Kumar disabled.", (await ScreenAsync()).Texts);
        // Picking up Ravi's phone restarts the app, which must drop him to sign-in with a single
        // "Signed out" dialog.
        await PhoneAsync("Ravi Kumar");
        Assert.Equal("//login", (await ScreenAsync()).Location);
        Assert.Equal(["Signed out"], await DialogsAsync());
        await AnswerAsync("OK");
        // His password is still right, yet the sign-in is refused with the switched-off message
        // rather than the invalid-password one.
        await SignInAsync(Email("Ravi Kumar"), Password);
        Assert.Contains("Your account has been switched off. Ask your administrator.", (await ScreenAsync()).Texts);

        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Enable", r => r.FullName == "Ravi Kumar");
        await AnswerAsync("Enable");
        await SignInOnTheirPhoneAsync("Ravi Kumar");
        Assert.Equal("//fieldtoday", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_changed_role_applies_at_the_next_sign_in()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await SignInOnTheirPhoneAsync("Ravi Kumar");

        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Change role", r => r.FullName == "Ravi Kumar");
        await AnswerAsync("Delivery person");
        Assert.Contains("Delivery person", (await ScreenAsync()).Texts);

        // The session already on his phone keeps the sales shell after the role change; only a
        // fresh sign-in takes him to //deliveries.
        await PhoneAsync("Ravi Kumar");
        Assert.Equal("//fieldtoday", (await ScreenAsync()).Location);
        await MenuAsync("Log out");
        await AnswerAsync("Log out");
        await SignInAsync(Email("Ravi Kumar"), Password);
        Assert.Equal("//deliveries", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_reset_password_goes_to_whatsapp_and_is_shown()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Password", r => r.FullName == "Ravi Kumar");
        await AnswerAsync("Send them a random one");

        // The temporary password is the third line of the dialog titled "Temporary password"; it
        // must appear in the latest WhatsApp message to Ravi's phone and let him sign in.
        var shown = await ReadAsync(() => Headless.OpenDialogs.Single(d => d.Title == "Temporary password").Message!.Split('\n')[2]);
        Assert.Contains(shown, app.WhatsApp.Sent.Last(m => m.PhoneNumber == PhoneOf("Ravi Kumar")).Text);
        await AnswerAsync("Done");
        await SignInOnTheirPhoneAsync("Ravi Kumar", shown);
        Assert.Equal("//fieldtoday", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_typed_password_is_checked_then_set_without_whatsapp_unless_asked()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Password", r => r.FullName == "Ravi Kumar");
        await AnswerAsync("Type a password");
        // "short" fails the password rule, so a "That will not do" dialog appears; Try again opens
        // the prompt once more.
        await PromptAsync("short");
        Assert.Equal(["That will not do"], await DialogsAsync());
        await AnswerAsync("Try again");
        await PromptAsync("Typed@2026");
        // Declining WhatsApp sets the password without sending anything, as the next checks
        // confirm.
        await AnswerAsync("No, I will tell them");

        Assert.Contains("Password set for Ravi Kumar. Tell them what it is.", (await ScreenAsync()).Texts);
        Assert.DoesNotContain(app.WhatsApp.Sent, m => m.PhoneNumber == PhoneOf("Ravi Kumar"));
        await SignInOnTheirPhoneAsync("Ravi Kumar", "Typed@2026");
        Assert.Equal("//fieldtoday", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_removed_person_leaves_the_list_and_cannot_sign_in()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Delete", r => r.FullName == "Ravi Kumar");
        await AnswerAsync("Delete");

        var texts = (await ScreenAsync()).Texts;
        Assert.Contains("Ravi Kumar deleted.", texts);
        // DoesNotContain compares whole texts, so this checks that no label reads exactly "Ravi
        // Kumar", while the confirmation above still holds his name.
        Assert.DoesNotContain("Ravi Kumar", texts);
        await SignInOnTheirPhoneAsync("Ravi Kumar");
        Assert.Contains("Invalid email or password", (await ScreenAsync()).Texts);
    }

    [Fact]
    public async Task Blocking_field_orders_sends_a_salesman_to_quotations_at_his_next_sign_in()
    {
        await LaunchAsync();
        var ravi = app.Person("Ravi Kumar", UserRole.SalesPerson);
        await AsAdminAsync();
        await TapOnAsync<StaffRow>("Permissions", r => r.FullName == "Ravi Kumar");
        // Blocking one feature must store exactly one override, field_orders false, and send Ravi
        // to //dashboard instead of the //fieldtoday his role gives.
        await TapOnAsync<UserFeatureRow>("Block", r => r.Key == "field_orders");
        await TapAsync("Save permissions");

        Assert.Contains("Saved — 1 exception(s) to their role.", (await ScreenAsync()).Texts);
        lock (app.Store.Gate)
            Assert.Equal(new Dictionary<string, bool> { ["field_orders"] = false }, app.Store.Users.Single(u => u.Id == ravi).FeatureOverrides);
        await SignInOnTheirPhoneAsync("Ravi Kumar");
        Assert.Equal("//dashboard", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_roles_defaults_reach_those_who_follow_it_but_not_an_allowed_exception()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        var sita = app.Person("Sita Devi", UserRole.SalesPerson);
        // Sita carries a personal exception allowing field_orders, set straight in the store, so
        // the role-wide change below must not reach her.
        lock (app.Store.Gate)
            app.Store.Users.Single(u => u.Id == sita).FeatureOverrides["field_orders"] = true;
        await AsAdminAsync();
        await OpenHubAsync("Role permissions");
        await DoAsync(() => Shown().OfType<Switch>().Single(s => s.BindingContext is RoleFeatureRow { Key: "field_orders" }).IsToggled = false);
        // Changing the picker while the switch change is unsaved raises a dialog; Stay must keep
        // index 0 and the switch off, which the next assertion reads back.
        await DoAsync(() => Shown().OfType<Picker>().Single().SelectedIndex = 1);   // Manager, with the change unsaved
        Assert.Equal("What sales people can do has been changed but not saved.", await ReadAsync(() => Headless.OpenDialogs.Single().Message));
        await AnswerAsync("Stay");
        Assert.Equal((0, false), await ReadAsync(() => (Vm<AdminRolePermissionsViewModel>().SelectedRoleIndex,
            Shown().OfType<Switch>().Single(s => s.BindingContext is RoleFeatureRow { Key: "field_orders" }).IsToggled)));
        await TapAsync("Save permissions");
        // After saving, Ravi follows the role and loses field orders (//dashboard), while Sita's
        // allowed exception still gives her //fieldtoday.
        Assert.Contains("Saved — sales people get 13 feature(s). Personal exceptions still apply.", (await ScreenAsync()).Texts);

        await SignInOnTheirPhoneAsync("Sita Devi");
        Assert.Equal("//fieldtoday", (await ScreenAsync()).Location);
        await SignInOnTheirPhoneAsync("Ravi Kumar");
        Assert.Equal("//dashboard", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task The_people_pickers_list_the_tenants_field_staff_switched_off_ones_marked()
    {
        await LaunchAsync();
        app.Person("Ravi Kumar", UserRole.SalesPerson);
        var dinesh = app.Person("Dinesh Rao", UserRole.DeliveryPerson);
        var gone = app.Person("Gopal Das", UserRole.SalesPerson);
        // Dinesh is switched off and Gopal deleted directly in the store, both under the Gate
        // lock.
        lock (app.Store.Gate)
        {
            app.Store.Users.Single(u => u.Id == dinesh).IsActive = false;
            app.Store.Users.Single(u => u.Id == gone).IsDeleted = true;
        }
        await AsAdminAsync();
        await OpenHubAsync("Staff activity");

        var people = await ReadAsync(() => Vm<AdminActivityViewModel>().Staff
            .Select(s => (s.FullName, s.Role, s.IsActive)).ToList());
        // The deleted person is left out, the switched-off one is listed with IsActive false, and
        // the admin is not listed.
        Assert.Equal([("Ravi Kumar", UserRole.SalesPerson, true), ("Dinesh Rao", UserRole.DeliveryPerson, false)], people);
    }

    [Fact]
    public async Task Only_the_three_staff_roles_are_given_and_only_by_the_office()
    {
        await LaunchAsync();
        var ravi = app.Person("Ravi Kumar", UserRole.SalesPerson);
        await SignInAsync();
        // The app's own IApiService calls the endpoints directly, so the server's checks are
        // tested apart from the screens; refusals arrive as HttpRequestException carrying the
        // server's message.
        var api = app.App.Services.GetRequiredService<IApiService>();

        var admin = await Assert.ThrowsAsync<HttpRequestException>(() => api.PutAsync<object>($"admin/users/{ravi}/role", new { role = (int)UserRole.TenantAdmin }));
        Assert.Equal("A person can only be made a sales person, a manager or a delivery person.", admin.Message);
        // User id 1 is the signed-in admin's own account here, so this tries a role change on
        // oneself.
        var self = await Assert.ThrowsAsync<HttpRequestException>(() => api.PutAsync<object>("admin/users/1/role", new { role = (int)UserRole.Manager }));
        Assert.Equal("You cannot change the role of your own account.", self.Message);
        // Making Ravi a manager is one of the three allowed roles and must not throw.
        await api.PutAsync<object>($"admin/users/{ravi}/role", new { role = (int)UserRole.Manager });

        await MenuAsync("Log out");
        await AnswerAsync("Log out");
        app.Person("Sita Devi", UserRole.SalesPerson);
        // After signing out and in as Sita, the same api service calls as her, and the server
        // answers an attempt to create a person with 403 Forbidden.
        await SignInAsync(Email("Sita Devi"), Password);
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => api.PostAsync<object>("admin/users",
            new { firstName = "Gopal", lastName = "Das", email = "gopal@demo.local", phone = "+919800000099", tempPassword = Password, role = 3 }));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    private async Task LaunchAsync()
    {
        // Must be the first call in each test: it starts the app and records the launch's app-data
        // directory, which PhoneAsync needs.
        await app.LaunchAsync();
        home = Environment.GetEnvironmentVariable("SALESPORTAL_APPDATA")!;
    }

    /// <summary>Picks up someone's phone: its own app data (inside this launch's folder), the app started on it.</summary>
    private async Task PhoneAsync(string owner)
    {
        // The app is restarted after the variable changes, so it starts on this owner's folder.
        Environment.SetEnvironmentVariable("SALESPORTAL_APPDATA", Path.Combine(home, owner));
        await app.RestartAppAsync();
    }

    /// <summary>Someone signs in on their own phone.</summary>
    private async Task SignInOnTheirPhoneAsync(string name, string password = Password)
    {
        await PhoneAsync(name);
        await SignInAsync(Email(name), password);
    }

    /// <summary>The admin's phone, signed in, on the Staff list.</summary>
    private async Task AsAdminAsync()
    {
        await PhoneAsync("admin");
        // A restarted admin phone may still hold a session, so it signs in only when it opens on
        // //login.
        if ((await ScreenAsync()).Location == "//login")
            await SignInAsync();
        await MenuAsync("Staff");
    }

    private static Task TapOnAsync<T>(string button, Func<T, bool> which) =>
        DoAsync(() => Shown().OfType<Button>().First(b => b.Text == button && b.BindingContext is T row && which(row)).SendClicked());

    /// <summary>Taps a door of the Depot setup hub.</summary>
    private static async Task OpenHubAsync(string door)
    {
        await MenuAsync("Depot setup");
        // The hub's door is the first Frame containing a Label with exactly that text.
        await DoAsync(() => Shown().OfType<Frame>().First(f => Shown(f).OfType<Label>().Any(l => l.Text == door)).Tap());
    }

    /// <summary>
    /// Closes the one open prompt with the text as its answer; Single fails if there is no prompt
    /// or more than one.
    /// </summary>
    private static Task PromptAsync(string text) => DoAsync(() => Headless.OpenDialogs.Single(d => d.Kind == "prompt").Close(text));
}
