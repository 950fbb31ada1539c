// Stand-in for Microsoft.Maui.Storage.Preferences from .NET MAUI Essentials: only the members
// CyvaTra calls. Values are kept in preferences.json beside the program, so they survive a restart.
using System.Globalization;
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    private static readonly string FilePath = Path.Combine(AppContext.BaseDirectory, "preferences.json");
    private static readonly object Gate = new();
    /// <summary>
    /// Values are read from the file once, at first use. Unlike MAUI, which uses the platform's own
    /// store, a malformed file here fails the type initializer and every later call throws.
    /// </summary>
    private static readonly Dictionary<string, string> Values = Load();

    public static bool ContainsKey(string key)
    {
        lock (Gate)
            return Values.ContainsKey(key);
    }

    public static void Remove(string key)
    {
        lock (Gate)
        {
            Values.Remove(key);
            Save();
        }
    }

    public static void Clear()
    {
        lock (Gate)
        {
            Values.Clear();
            Save();
        }
    }

    public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

    public static bool Get(string key, bool defaultValue) =>
        bool.TryParse(Read(key), out var value) ? value : defaultValue;

    public static int Get(string key, int defaultValue) =>
        int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

    public static DateTime Get(string key, DateTime defaultValue) =>
        long.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? DateTime.FromBinary(value) : defaultValue;

    /// <summary>
    /// A null value removes the key, as in MAUI.
    /// </summary>
    public static void Set(string key, string? value) => Write(key, value);

    public static void Set(string key, bool value) => Write(key, value.ToString());

    public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

    public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

    private static string? Read(string key)
    {
        lock (Gate)
            return Values.TryGetValue(key, out var value) ? value : null;
    }

    private static void Write(string key, string? value)
    {
        lock (Gate)
        {
            if (value == null)
                Values.Remove(key);
            else
                Values[key] = value;
            Save();
        }
    }

    private static Dictionary<string, string> Load() =>
        File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new()
            : new();

    private static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
}
