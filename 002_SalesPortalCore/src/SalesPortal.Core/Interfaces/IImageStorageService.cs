namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Persists image uploads. Implementations MUST reject non-image content and anything
/// over the configured size cap, and return only server-generated relative URLs.
/// </summary>
public interface IImageStorageService
{
    /// <summary>Saves the image and returns its relative public URL (e.g. "/uploads/abc.png").</summary>
    Task<string> SaveAsync(Stream content, string originalFileName, string subFolder);

    /// <summary>Deletes a previously-saved image by its relative URL (no-op if absent).</summary>
    void Delete(string relativeUrl);

    /// <summary>
    /// Reads a saved image's bytes back by its relative URL.
    /// Returns an empty array when missing.
    /// </summary>
    byte[] ReadBytes(string relativeUrl);
}
