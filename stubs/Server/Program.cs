// Stand-in for the SalesPortal REST API: the program's start, and the host a test starts in-process.
using Microsoft.AspNetCore.WebUtilities;

namespace SalesPortal.Server;

/// <summary>The error body the app shows: its <c>error</c> text is what the user reads.</summary>
public record ApiError(string Error)
{
    public static IResult Result(int status, string message) => Results.Json(new ApiError(message), statusCode: status);
}

/// <summary>What a request's free text becomes when stored: trimmed, and null when blank.</summary>
public static class Input
{
    public static string? Clean(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}

/// <summary>
/// Builds the server. Each build has its own fresh in-memory state, so a test fixture can start one on a
/// free port: <c>await ServerHost.StartAsync("--urls=http://127.0.0.1:0", "--AccessTokenMinutes=0.05")</c>.
/// </summary>
public static class ServerHost
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Request logs would bury what the console is for: the address and the WhatsApp stand-in's messages.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);
        builder.Services.AddSingleton(builder.Configuration.Get<ServerSettings>() ?? new());
        builder.Services.AddSingleton<Store>();
        builder.Services.AddSingleton<WhatsAppOutbox>();

        var app = builder.Build();
        // Every failure carries { error }, which is what the app's screens show.
        app.UseExceptionHandler(e => e.Run(http => http.Response.WriteAsJsonAsync(new ApiError("The server ran into a problem."))));
        app.UseStatusCodePages(s => s.HttpContext.Response.WriteAsJsonAsync(
            new ApiError(ReasonPhrases.GetReasonPhrase(s.HttpContext.Response.StatusCode))));

        var api = app.MapGroup("/api");
        api.MapAuth();
        api.MapFeatures();
        api.MapQuotes();
        api.MapCatalogue();
        app.MapMedia();
        api.MapStaff();
        api.MapStockAttendance();
        api.MapShops();
        api.MapFieldDay();
        api.MapOrders();
        api.MapMoney();
        api.MapDeliveries();
        api.MapTracking();
        return app;
    }

    /// <summary>Starts a built server and gives its API base address (ending in <c>/api/</c>) for the app.</summary>
    public static async Task<(WebApplication App, Uri Api)> StartAsync(params string[] args)
    {
        var app = Build(args);
        await app.StartAsync();
        return (app, new Uri(app.Urls.First().TrimEnd('/') + "/api/"));
    }
}
