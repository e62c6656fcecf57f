namespace SalesPortal.MAUI.Services;

public interface IApiService
{
    Task<T?>      GetAsync<T>(string endpoint);
    Task<T?>      PostAsync<T>(string endpoint, object body);
    Task<T?>      PutAsync<T>(string endpoint, object body);
    Task<T?>      PatchAsync<T>(string endpoint, object? body = null);
    Task<bool>    DeleteAsync(string endpoint);

    /// <summary>
    /// GET raw bytes through the same authed HttpClient.
    /// </summary>
    Task<byte[]?> GetBytesAsync(string endpoint);

    /// <summary>
    /// POST a binary file through the same authed HttpClient.
    /// </summary>
    Task<T?>      PostFileAsync<T>(string endpoint, Stream content, string fileName, string? contentType = null);

    event EventHandler SessionExpired;
}
