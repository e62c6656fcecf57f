// Stand-in for MAUI Essentials: the store behind SecureStorage and Preferences. A small JSON file in the app
// data folder, so a signed-in session survives a restart of the device as it does on a phone (App.OnStart
// goes straight to the user's home page when a token is stored). Not a MAUI type.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

internal sealed class KeyValueFile(string fileName)
{
    private readonly Lock gate = new();

    /// <summary>Resolved on each use: the app data folder can change between tests.</summary>
    private string FilePath => Path.Combine(FileSystem.AppDataDirectory, fileName);

    public string? Get(string key)
    {
        lock (gate) return Read().GetValueOrDefault(key);
    }

    public void Set(string key, string value)
    {
        lock (gate)
        {
            var all = Read();
            all[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }
    }

    public bool Remove(string key)
    {
        lock (gate)
        {
            var all = Read();
            if (!all.Remove(key)) return false;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            return true;
        }
    }

    private Dictionary<string, string> Read() => File.Exists(FilePath)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? []
        : [];
}
