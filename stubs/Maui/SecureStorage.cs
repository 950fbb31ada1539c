// Stand-in for Microsoft.Maui.Storage.SecureStorage from .NET MAUI Essentials: only the members
// CyvaTra calls. Values are kept in securestorage.json beside the program, so they survive a
// restart; the file is not encrypted.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public sealed class SecureStorage
{
    public static SecureStorage Default { get; } = new();

    private readonly string filePath = Path.Combine(AppContext.BaseDirectory, "securestorage.json");
    private readonly object gate = new();
    private readonly Dictionary<string, string> values;

    private SecureStorage()
    {
        values = File.Exists(filePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new()
            : new();
    }

    /// <summary>
    /// Resolves to null when nothing is stored under the key.
    /// </summary>
    public Task<string?> GetAsync(string key)
    {
        lock (gate)
            return Task.FromResult(values.TryGetValue(key, out var value) ? value : null);
    }

    public Task SetAsync(string key, string value)
    {
        lock (gate)
        {
            values[key] = value;
            Save();
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (gate)
        {
            var removed = values.Remove(key);
            Save();
            return removed;
        }
    }

    private void Save() => File.WriteAllText(filePath, JsonSerializer.Serialize(values));
}
