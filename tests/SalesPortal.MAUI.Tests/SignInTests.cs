/*
 * Drives the app through its sign-in, password and sign-out screens with the shared AppFixture,
 * checking where the shell lands, which texts and dialogs show, and what the server's store and
 * the device's secure storage hold afterwards. Each test calls app.LaunchAsync first. The
 * statically imported helpers (SignInAsync, ScreenAsync, MenuAsync, TapAsync and the like) then
 * work on whatever app that launch started.
 */
using System.Text.RegularExpressions;
using Maui.StandIn;
using Microsoft.Maui.Storage;
using SalesPortal.MAUI.Pages;
using SalesPortal.Server;
using static SalesPortal.MAUI.Tests.AppFixture;

namespace SalesPortal.MAUI.Tests;

/// <summary>Signing in, out and back, through the pages as a user does, against a fresh server stand-in each.</summary>
[Collection(AppCollection.Name)]
public class SignInTests(AppFixture app)
{
    [Fact]
    public async Task Signing_in_lands_on_the_shell_the_role_and_features_pick()
    {
        await app.LaunchAsync();
        // With no arguments SignInAsync uses the seeded admin's password, which
        // ChangePasswordAsync below relies on as the current one.
        await SignInAsync();

        Assert.Equal("//mgrboard", (await ScreenAsync()).Location);
        Assert.IsType<ManagerBoardPage>(await ReadAsync(() => Phone.CurrentPage));
        // The menu is read on the UI thread through ReadAsync; Outstanding must be offered and
        // Quotes must not.
        var menu = await ReadAsync(() => Phone.Menu().Select(e => e.Text).ToList());
        Assert.Contains("Outstanding", menu);
        Assert.DoesNotContain("Quotes", menu);
    }

    [Fact]
    public async Task A_wrong_password_shows_the_apps_message()
    {
        await app.LaunchAsync();
        await SignInAsync(password: "Wrong@2025");

        var (location, texts) = await ScreenAsync();
        Assert.Equal("//login", location);
        Assert.Contains("Invalid email or password", texts);
    }

    [Fact]
    public async Task An_expired_access_token_is_refreshed_without_the_user_noticing()
    {
        // 0.02 minutes is 1.2 seconds, so the 1.5 s wait below lets the access token taken at
        // sign-in expire before the password change calls the server.
        await app.LaunchAsync("--AccessTokenMinutes=0.02");
        await SignInAsync();
        var token = await SecureStorage.GetAsync("access_token");
        await Task.Delay(TimeSpan.FromSeconds(1.5));

        await ChangePasswordAsync(Seed.AdminPassword, "Fresh@2026");

        // The change has to succeed with no dialog and a different stored access_token, which
        // shows the call went through on a new token without interrupting the user.
        var (location, texts) = await ScreenAsync();
        Assert.Equal("//mgrboard/myprofile", location);
        Assert.Contains("Password changed successfully", texts);
        Assert.Empty(await DialogsAsync());
        Assert.NotEqual(token, await SecureStorage.GetAsync("access_token"));
    }

    [Fact]
    public async Task A_refused_refresh_signs_the_user_out()
    {
        await app.LaunchAsync();
        await SignInAsync();
        lock (app.Store.Gate)   // the server ends this device's sign-in
            app.Store.Sessions.ForEach(s => s.EndedAt = DateTime.UtcNow);

        await app.RestartAppAsync();   // opens on the board from the stored session, then asks the server

        Assert.Equal("//login", (await ScreenAsync()).Location);
        Assert.Equal(["Signed out"], await DialogsAsync());
    }

    [Fact]
    public async Task A_changed_password_signs_in_and_the_old_one_no_longer_does()
    {
        await app.LaunchAsync();
        await SignInAsync();
        await ChangePasswordAsync(Seed.AdminPassword, "Changed@2026");
        Assert.Contains("Password changed successfully", (await ScreenAsync()).Texts);
        await TapAsync("Log out");

        // The old password must now be refused with the same message as any wrong password.
        await SignInAsync(password: Seed.AdminPassword);
        Assert.Contains("Invalid email or password", (await ScreenAsync()).Texts);
        await SignInAsync(password: "Changed@2026");
        Assert.Equal("//mgrboard", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task A_forgotten_password_is_reset_with_the_code_sent_to_whatsapp()
    {
        await app.LaunchAsync();
        await TapAsync("Forgot Password?");
        await TypeAsync("Phone number", Seed.AdminPhone);
        await TapAsync("Send OTP");
        // The code is the six-digit word in the single WhatsApp message sent to the admin's phone;
        // Single fails the test if none or more than one was sent.
        var code = Regex.Match(app.WhatsApp.Sent.Single(m => m.PhoneNumber == Seed.AdminPhone).Text, @"\b\d{6}\b").Value;
        await TypeAsync("OTP", code);
        await TypeAsync("New password", "Reset@2026");
        await TapAsync("Reset password");
        // Dismisses the confirmation shown after the reset, after which the app must be back on
        // sign-in.
        await AnswerAsync("OK");

        Assert.Equal("//login", (await ScreenAsync()).Location);
        await SignInAsync(password: "Reset@2026");
        Assert.Equal("//mgrboard", (await ScreenAsync()).Location);
    }

    [Fact]
    public async Task Logging_out_from_the_menu_returns_to_sign_in_and_ends_the_session()
    {
        await app.LaunchAsync();
        await SignInAsync();
        // Log out from the menu asks for confirmation, answered here by its own "Log out" button.
        await MenuAsync("Log out");
        await AnswerAsync("Log out");

        Assert.Equal("//login", (await ScreenAsync()).Location);
        // Every session in the store must be ended, not only the app's view of it; the restart
        // then shows that nothing stored on the device reopens the board.
        lock (app.Store.Gate)
            Assert.All(app.Store.Sessions, s => Assert.NotNull(s.EndedAt));
        await app.RestartAppAsync();
        Assert.Equal("//login", (await ScreenAsync()).Location);
    }

    /// <summary>
    /// Opens Profile from the menu and submits a change there, leaving the app on the profile page,
    /// where callers read the outcome message.
    /// </summary>
    private static async Task ChangePasswordAsync(string current, string next)
    {
        await MenuAsync("Profile");
        await TypeAsync("Current password", current);
        await TypeAsync("New password", next);
        await TapAsync("Change password");
    }
}
