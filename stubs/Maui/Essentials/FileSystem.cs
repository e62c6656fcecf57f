// Stand-in for MAUI Essentials: FileSystem, FileBase and FileResult (Microsoft.Maui.Storage). The headless
// device keeps its app data and cache under one folder: SALESPORTAL_APPDATA, or salesportal-device in the
// temporary folder.
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    /// <summary>Read on every access, so a test can point the device at a folder of its own.</summary>
    private static string Root =>
        Environment.GetEnvironmentVariable("SALESPORTAL_APPDATA") is { Length: > 0 } root
            ? root
            : Path.Combine(Path.GetTempPath(), "salesportal-device");

    /// <summary>Where the app's own data lives (SecureStorage and Preferences keep their files here).</summary>
    public static string AppDataDirectory => Folder("data");

    public static string CacheDirectory => Folder("cache");

    /// <summary>The app package's files are the files beside the program (Resources/Raw copied to the output).</summary>
    public static Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        var path = Path.Combine(AppContext.BaseDirectory, filename);
        if (!File.Exists(path))
            throw new FileNotFoundException($"No app package file '{filename}'.", path);
        return Task.FromResult<Stream>(File.OpenRead(path));
    }

    private static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
}

/// <summary>A file on the device handed to or from the platform (picked photo, shared file).</summary>
public abstract class FileBase(string fullPath)
{
    public string FullPath { get; } = fullPath;

    public string FileName => Path.GetFileName(FullPath);

    /// <summary>From the extension, as uploads need a MIME type.</summary>
    public string ContentType => Path.GetExtension(FullPath).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".webp" => "image/webp",
        ".gif" => "image/gif",
        ".pdf" => "application/pdf",
        _ => "application/octet-stream",
    };

    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
}

public class FileResult(string fullPath) : FileBase(fullPath);
