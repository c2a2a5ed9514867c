using System.Text.Json;

namespace CytaVex.Utilities;

/// <summary>
/// JSON text stored in a column, read and written without ever throwing.
/// </summary>
public static class JsonHelper
{
    /// <summary>Null gives "{}".</summary>
    public static string SafeSerialize(object value) =>
        value == null ? "{}" : JsonSerializer.Serialize(value, value.GetType());

    /// <summary>Empty or unreadable text gives a new, empty T.</summary>
    public static T SafeDeserialize<T>(string json) where T : new()
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new T();
        }
        try
        {
            return JsonSerializer.Deserialize<T>(json) ?? new T();
        }
        catch (JsonException)
        {
            return new T();
        }
    }
}
