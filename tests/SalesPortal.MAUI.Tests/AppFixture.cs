using System.Collections.Concurrent;
using Maui.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using SalesPortal.Core.Enums;
using SalesPortal.Server;

namespace SalesPortal.MAUI.Tests;

/// <summary>Job tests share one UI thread, one Application.Current and the server's port, so they run one at a time.</summary>
[CollectionDefinition(Name)]
public sealed class AppCollection : ICollectionFixture<AppFixture>
{
    public const string Name = "app";
}

/// <summary>
/// The app as the device runs it (MauiProgram.CreateMauiApp(), launched on the UI thread) against the server
/// stand-in started in-process on the build's ApiBaseUrl. A test that changes data or needs other server
/// settings calls <see cref="LaunchAsync"/>: a fresh server, app data and app, as a phone fresh from install.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    private readonly List<string> folders = [];

    public WebApplication Server { get; private set; } = null!;
    public MauiApp App { get; private set; } = null!;

    /// <summary>What the running server holds, and the WhatsApp messages it sent.</summary>
    public Store Store => Server.Services.GetRequiredService<Store>();
    public WhatsAppOutbox WhatsApp => Server.Services.GetRequiredService<WhatsAppOutbox>();

    /// <summary>Exceptions nothing in the app caught on the UI thread (a phone would crash).</summary>
    public static ConcurrentQueue<Exception> Crashes { get; } = new();

    public AppFixture() => UiThread.Unhandled += Crashes.Enqueue;

    public Task InitializeAsync() => LaunchAsync();

    public async Task LaunchAsync(params string[] settings)
    {
        // The new server binds the same port, so the old one must be stopped first.
        await StopServerAsync();
        var data = Directory.CreateTempSubdirectory("salesportal-tests-").FullName;
        folders.Add(data);
        // This is set before the app is created, so the new app reads and writes only the fresh
        // folder.
        Environment.SetEnvironmentVariable("SALESPORTAL_APPDATA", data);
        var site = new Uri(AppConfig.ApiBaseUrl).GetLeftPart(UriPartial.Authority);
        (Server, _) = await ServerHost.StartAsync([$"--urls={site}", "--Logging:LogLevel:Default=Warning", .. settings]);
        await RestartAppAsync();
    }

    /// <summary>The phone starts the app again, keeping its stored data (a signed-in session survives).</summary>
    public async Task RestartAppAsync()
    {
        // Dialogs left open by the previous app would otherwise be found by AnswerAsync and
        // DialogsAsync.
        foreach (var dialog in Headless.OpenDialogs) dialog.Close(null);
        App = MauiProgram.CreateMauiApp();
        await Phone.LaunchAsync(App);
        await IdleAsync();
    }

    public async Task DisposeAsync()
    {
        await StopServerAsync();
        // Every folder from every launch is kept until here.
        foreach (var folder in folders) Directory.Delete(folder, recursive: true);
    }

    private async Task StopServerAsync()
    {
        // Server is null until the first launch.
        if (Server is null) return;
        await Server.StopAsync();
        await Server.DisposeAsync();
    }

    /// <summary>Waits until the app is quiet; fails on anything that escaped the app meanwhile.</summary>
    public static async Task IdleAsync()
    {
        Assert.True(await UiThread.WaitIdleAsync(TimeSpan.FromSeconds(20)), "the app stays busy");
        // Only one crash is rethrown per call. Any others stay queued and fail the next wait.
        if (Crashes.TryDequeue(out var crash)) throw new InvalidOperationException("The app crashed.", crash);
    }

    /// <summary>Does something on the UI thread as a finger would, then waits until the app is quiet.</summary>
    public static async Task DoAsync(Action action)
    {
        await UiThread.InvokeAsync(action);
        await IdleAsync();
    }

    public static Task<T> ReadAsync<T>(Func<T> read) => UiThread.InvokeAsync(read);

    /// <summary>The view model of the page on screen.</summary>
    public static T Vm<T>() => (T)Phone.CurrentPage!.BindingContext!;

    /// <summary>The password of everyone <see cref="Person"/> adds.</summary>
    public const string Password = "Staff@2026";

    /// <summary>
    /// Only the first word is used, so "Ravi Kumar" and "Ravi Shah" would get the same email.
    /// </summary>
    public static string Email(string name) => $"{name.Split(' ')[0].ToLowerInvariant()}@demo.local";
    /// <summary>
    /// The number comes from the first letter's character code, so 'R' (82) gives +919800000082.
    /// Names with the same initial share a number.
    /// </summary>
    public static string PhoneOf(string name) => $"+919800000{(int)name[0]:D3}";

    /// <summary>Someone added earlier (set-up data): "Ravi Kumar" signs in as ravi@demo.local with <see cref="Password"/>.</summary>
    public int Person(string name, UserRole role = UserRole.SalesPerson)
    {
        // NextId and Add stay together under the store's lock, so a request served meanwhile
        // cannot take the same id.
        lock (Store.Gate)
        {
            var id = Store.NextId<UserAccount>();
            Store.Users.Add(new UserAccount
            {
                Id = id, TenantId = 1, FullName = name, Email = Email(name), PhoneNumber = PhoneOf(name), Role = role,
                PasswordHash = Passwords.Hash(Password),
            });
            return id;
        }
    }

    public static Task TypeAsync(string placeholder, string text) =>
        DoAsync(() => Shown().OfType<InputView>().Single(v => v.Placeholder == placeholder).Text = text);

    public static Task TapAsync(string text) => DoAsync(() => Shown().OfType<Button>().First(b => b.Text == text).SendClicked());

    public static Task AnswerAsync(string button) =>
        DoAsync(() => Headless.OpenDialogs.First(d => d.Buttons.Contains(button)).Close(button));

    public static async Task MenuAsync(string item)
    {
        await (await ReadAsync(() => Phone.Menu().First(e => e.Text == item))).Open();
        await IdleAsync();
    }

    /// <summary>Where the app is (`//route/pushed`) and the texts its labels show.</summary>
    public static Task<(string Location, List<string> Texts)> ScreenAsync() => ReadAsync(() =>
        (Phone.Location, Shown().OfType<Label>().Select(l => l.Text ?? "").ToList()));

    public static Task<List<string>> DialogsAsync() => ReadAsync(() => Headless.OpenDialogs.Select(d => d.Title ?? "").ToList());

    public static async Task SignInAsync(string email = Seed.AdminEmail, string password = Seed.AdminPassword)
    {
        await TypeAsync("you@company.com", email);
        await TypeAsync("••••••••", password);
        await TapAsync("Sign In");
    }

    /// <summary>The visible views of the page on screen, parents before children.</summary>
    public static IEnumerable<VisualElement> Shown(Element? root = null)
    {
        // A hidden view's children are skipped even if they are visible themselves.
        foreach (var child in (root ?? Phone.CurrentPage!).VisualChildren().Where(v => v.IsVisible))
        {
            yield return child;
            foreach (var below in Shown(child)) yield return below;
        }
    }
}
