using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// The mobile app's API client. Attaches the stored access token to every
/// call and, when the server answers 401 because that token has expired,
/// quietly trades the refresh token for a fresh pair and repeats the request.
///
/// Only when that refresh is refused does the session end.
/// </summary>
public class ApiService : IApiService
{
    private readonly HttpClient _http;
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    // Two requests can find the token expired at the same moment. Without
    // this gate both would spend the same refresh token at once.
    private readonly SemaphoreSlim _refreshGate = new(1, 1);

    // The token to send, attached to each request message on its own.
    private volatile string? _token;

    public ApiService(string baseUrl)
    {
        _http = new HttpClient(DeviceSecurity.CreateApiHandler())
        {
            BaseAddress = new Uri(baseUrl),
        };
        _http.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json"));
        DeviceSecurity.AddHeaders(_http);
    }

    public void SetBearerToken(string? token)
    {
        _token = token;
    }

    private HttpRequestMessage WithToken(HttpRequestMessage message)
    {
        // Copied to a local once so the null check and the header use the same value even if
        // another thread replaces the token in between.
        var token = _token;
        message.Headers.Authorization = token is null
            ? null
            : new AuthenticationHeaderValue("Bearer", token);
        return message;
    }

    /// <summary>
    /// Reads the current token from secure storage and applies it. Done on
    /// every request rather than cached, so a login replaces it without
    /// this service ever being told.
    /// </summary>
    private async Task AttachTokenAsync()
        => SetBearerToken(await SecureStorage.GetAsync("access_token"));

    /// <summary>
    /// Raised when the 401 cannot be recovered from, because the refresh
    /// token was refused.
    /// </summary>
    public event EventHandler? SessionExpired;

    // What one refresh attempt found. The middle value matters: when the server
    // could not be reached at all, the stored tokens may still be good, so the
    // caller must not treat that the same as a rejected refresh token and sign
    // the user out.
    private enum RefreshResult { Refreshed, Rejected, Unreachable }

    /// <summary>
    /// Exchanges the stored refresh token for a new pair and stores it.
    /// Returns what the attempt found.
    /// </summary>
    private async Task<RefreshResult> TryRefreshAsync()
    {
        await _refreshGate.WaitAsync();
        try
        {
            // Read only after entering the gate, so a caller that waited picks up whatever refresh
            // token the previous holder stored.
            var refreshToken = await SecureStorage.GetAsync("refresh_token");
            if (string.IsNullOrEmpty(refreshToken))
                return RefreshResult.Rejected;

            // A separate client with the same handler and headers, used directly rather than
            // through SendAsync, so a 401 from the refresh endpoint becomes Rejected instead of
            // starting another refresh.
            using (var client = new HttpClient(DeviceSecurity.CreateApiHandler())
            {
                BaseAddress = _http.BaseAddress,
            })
            {
                DeviceSecurity.AddHeaders(client);
                var content = new StringContent(
                    JsonSerializer.Serialize(new { refreshToken }, _json),
                    Encoding.UTF8, "application/json");

                var response = await client.PostAsync("auth/refresh", content);

                // Only an answer the server actually gave counts as a rejection.
                if (!response.IsSuccessStatusCode)
                    // 401 means the server refused the refresh token and only
                    // signing in will do; anything else is a failure the caller can
                    // retry safely.
                    return response.StatusCode == HttpStatusCode.Unauthorized
                        ? RefreshResult.Rejected
                        : RefreshResult.Unreachable;

                var body = await response.Content.ReadAsStringAsync();
                // A body that is not JSON throws here and lands in the catch below as Unreachable.
                using var doc = JsonDocument.Parse(body);
                var access = doc.RootElement.TryGetProperty("accessToken", out var at) ? at.GetString() : null;
                var refresh = doc.RootElement.TryGetProperty("refreshToken", out var rt) ? rt.GetString() : null;

                // A success answer without an access token is treated as a refusal and ends the
                // session.
                if (string.IsNullOrEmpty(access))
                    return RefreshResult.Rejected;

                // Storage must hold the new token, because the next request's AttachTokenAsync
                // reads storage and would otherwise put the expired token back.
                await SecureStorage.SetAsync("access_token", access);
                // When the server sends no new refresh token, the stored one is kept.
                if (!string.IsNullOrEmpty(refresh))
                    await SecureStorage.SetAsync("refresh_token", refresh);
                SetBearerToken(access);
                return RefreshResult.Refreshed;
            }
        }
        catch
        {
            // Distinct from a rejection: a failure here says nothing about the
            // tokens themselves, so the session stays open for a retry rather
            // than being ended for a connection that blinked.
            return RefreshResult.Unreachable;
        }
        finally
        {
            // Released on every path, including exceptions; otherwise every later refresh would
            // wait forever.
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Sends a request, recovering once from an expired access token.
    /// The factory rebuilds the request for the retry: an HttpRequestMessage
    /// can only be sent once, and its content stream is spent on the first try.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage> request)
    {
        // The token travels through the shared _token field; WithToken reads it when the message
        // is built.
        await AttachTokenAsync();
        var response = await _http.SendAsync(WithToken(request()));
        if (response.StatusCode != HttpStatusCode.Unauthorized)
            return response;

        switch (await TryRefreshAsync())
        {
            case RefreshResult.Refreshed:
                // Dispose the 401 before sending again, so its body does not
                // hold a connection for the life of the app.
                response.Dispose();
                // The retry uses the token TryRefreshAsync just set. A second 401 is returned
                // as-is, so each call refreshes at most once.
                return await _http.SendAsync(WithToken(request()));

            // The refresh token really was refused — only signing in will do.
            case RefreshResult.Rejected:
                // The 401 is still returned, so EnsureSuccess throws for the caller after the
                // event has fired.
                SessionExpired?.Invoke(this, EventArgs.Empty);
                return response;

            // Transient: the stored tokens may still be good. Returned as-is
            // for the caller to handle like any other response.
            default:
                return response;
        }
    }

    private static HttpContent JsonBody(object body)
        => new StringContent(JsonSerializer.Serialize(body, _json), Encoding.UTF8, "application/json");

    /// <summary>
    /// Uploads a file as multipart form data. The stream is read into memory
    /// once, so the form can be rebuilt if the request has to be repeated
    /// after a token refresh.
    /// </summary>
    /// <param name="content">The file's data.</param>
    public async Task<T?> PostFileAsync<T>(string endpoint,
        Stream content, string fileName, string? contentType = null)
    {
        // The whole file is held in memory for the request's lifetime. Reading starts at the
        // stream's current position, and the stream is left open for the caller.
        byte[] bytes;
        using (var buffer = new MemoryStream())
        {
            await content.CopyToAsync(buffer);
            bytes = buffer.ToArray();
        }

        HttpResponseMessage resp = await SendAsync(() =>
        {
            var part = new ByteArrayContent(bytes);
            part.Headers.ContentType = new MediaTypeHeaderValue(
                contentType ?? GuessContentType(fileName));

            // The server receives the file under the form field name "file".
            var form = new MultipartFormDataContent { { part, "file", fileName } };
            return new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = form };
        });
        await EnsureSuccess(resp);
        return await ReadAsync<T>(resp);
    }

    private static string GuessContentType(string fileName)
    {
        // Unknown extensions fall back to JPEG.
        return Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".png"  => "image/png",
            ".gif"  => "image/gif",
            ".webp" => "image/webp",
            ".heic" or ".heif" => "image/heic",
            _ => "image/jpeg",
        };
    }

    public async Task<T?> GetAsync<T>(string endpoint)
    {
        var resp = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, endpoint));
        await EnsureSuccess(resp);
        return await ReadAsync<T>(resp);
    }

    public async Task<T?> PostAsync<T>(string endpoint, object body)
    {
        // The body is serialized again each time the factory runs, so the retry sends the same
        // JSON.
        var resp = await SendAsync(() => new(HttpMethod.Post, endpoint) { Content = JsonBody(body) });
        await EnsureSuccess(resp);
        return await ReadAsync<T>(resp);
    }

    public async Task<T?> PutAsync<T>(string endpoint, object body)
    {
        var resp = await SendAsync(() => new(HttpMethod.Put, endpoint) { Content = JsonBody(body) });
        await EnsureSuccess(resp);
        return await ReadAsync<T>(resp);
    }

    public async Task<T?> PatchAsync<T>(string endpoint, object? body = null)
    {
        // A null body goes out as an empty JSON object rather than with no content.
        var resp = await SendAsync(() => new(HttpMethod.Patch, endpoint) { Content = JsonBody(body ?? new { }) });
        await EnsureSuccess(resp);
        return await ReadAsync<T>(resp);
    }

    private static async Task<T?> ReadAsync<T>(HttpResponseMessage resp)
    {
        // 204 and an empty or whitespace body both yield default, which is null for reference
        // types and zero for value types.
        if (resp.StatusCode == HttpStatusCode.NoContent)
            return default;
        var text = await resp.Content.ReadAsStringAsync();
        return string.IsNullOrWhiteSpace(text)
            ? default
            : JsonSerializer.Deserialize<T>(text, _json);
    }

    public async Task<bool> DeleteAsync(string endpoint)
    {
        var resp = await SendAsync(() => new HttpRequestMessage(HttpMethod.Delete, endpoint));
        // This never throws. Any non-success answer, including a 401 that survived the refresh,
        // comes back as false.
        return resp.IsSuccessStatusCode;
    }

    public async Task<byte[]?> GetBytesAsync(string endpoint)
    {
        var resp = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, endpoint));
        await EnsureSuccess(resp);
        return await resp.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Converts a non-success response into an exception carrying the server's
    /// `error` message. The REST API returns `{ "error": "..." }` on failure;
    /// surfacing that is what makes validation messages visible in the UI.
    /// </summary>
    private static async Task EnsureSuccess(HttpResponseMessage resp)
    {
        if (resp.IsSuccessStatusCode) return;
        var body = await resp.Content.ReadAsStringAsync();
        // The message comes from the server's error text, then the reason phrase, then a fixed
        // text. The status code is kept so callers can branch on it.
        throw new HttpRequestException(
            TryExtractError(body) ?? resp.ReasonPhrase ?? "Request failed",
            null,
            resp.StatusCode);
    }

    /// <summary>
    /// A non-JSON body or a non-string "error" throws inside the try and yields null.
    /// </summary>
    private static string? TryExtractError(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.TryGetProperty("error", out var e) ? e.GetString() : null;
        }
        catch { return null; }
    }

}
