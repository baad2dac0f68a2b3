/*
 * Reads a resource embedded in the given type's assembly, as text or as bytes. Both paths open it
 * through one lookup by namespace and name, which throws FileNotFoundException when the name is
 * absent.
 */
namespace App.Utils;

/// <summary>
/// Reads resources embedded in the assembly of the given type, named "{type.Namespace}.{name}".
/// </summary>
public static class ResourceHelper
{
    public static string GetResource(Type type, string name)
    {
        // StreamReader detects a BOM and otherwise reads UTF-8.
        using var reader = new StreamReader(OpenResource(type, name));
        return reader.ReadToEnd();
    }

    public static byte[] GetResourceAsBytes(Type type, string name)
    {
        // Copied through a MemoryStream because the stream's length may not be known.
        using var stream = OpenResource(type, name);
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    private static Stream OpenResource(Type type, string name)
    {
        var resourceName = $"{type.Namespace}.{name}";
        return type.Assembly.GetManifestResourceStream(resourceName)
               ?? throw new FileNotFoundException("Ресурс не найден", resourceName);
    }
}
