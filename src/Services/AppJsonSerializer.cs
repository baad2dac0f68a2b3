/*
 * Extension methods turn any value into JSON and parse it back, using one shared options instance
 * so that written and read text follow the same rules.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace App.Services;

public static class AppJsonSerializer
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, null members are left out,
    /// and non-ASCII characters are written without escaping.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerSettings = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static string JsonSerialize<T>(this T settings)
    {
        return JsonSerializer.Serialize(settings, SerializerSettings);
    }

    public static T JsonDeserialize<T>(this string json)
    {
        return JsonSerializer.Deserialize<T>(json, SerializerSettings);
    }
}
