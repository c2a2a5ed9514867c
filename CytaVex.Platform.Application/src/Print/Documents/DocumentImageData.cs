/*
 * Builds base64 data URIs from stored files, resolving a content type or bare extension to an
 * image media type.
 */
using CytaVex.Files;

namespace CytaVex.Print.Documents;
public sealed record DocumentImageRow(Guid Id, string Name, string FileName, DateTime ChangedOn, byte[] Content);

/// <summary>Converts a stored image file into a data URI.</summary>
public static class DocumentImageData
{
    public static string? DataUri(CytaVex.Files.File? file)
    {
        // A null file, null content or zero-length content returns null rather than an empty data
        // URI.
        if (file?.Content is not { Length: > 0 } content) return null;
        var mediaType = MediaType(file.ContentType);
        return $"data:{mediaType};base64,{Convert.ToBase64String(content)}";
    }

    public static string MediaType(string? contentType)
    {
        // Example: ".JPG" becomes "jpg", giving image/jpeg; values with a slash pass through
        // lowercased, and anything else unknown, empty included, falls back to image/png.
        var value = (contentType ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
        if (value.Contains('/')) return value;
        return value switch { "jpg" or "jpeg" => "image/jpeg", "svg" => "image/svg+xml", "webp" => "image/webp", _ => "image/png" };
    }
}
