namespace CytaVex.Files;

/// <summary>
/// Which stored representation can be opened directly in a browser tab, and the
/// media type and file extension a stored content type maps to.
/// </summary>
public static class DocumentMedia
{
    /// <summary>
    /// Each test accepts either a full media type or a bare extension, because Kind strips
    /// parameters and a leading dot.
    /// </summary>
    public static bool IsPdf(string? contentType) => Kind(contentType) is "application/pdf" or "pdf";
    public static bool IsHtml(string? contentType) => Kind(contentType) is "text/html" or "html" or "htm";
    /// <summary>
    /// "md" and "csv" count as plain text here, yet Extension has no explicit case for them and
    /// maps them to ".md" and ".csv".
    /// </summary>
    public static bool IsPlainText(string? contentType) => Kind(contentType) is "text/plain" or "txt" or "text" or "md" or "csv";
    /// <summary>
    /// Only images with a known MediaType count, so "image/svg+xml" is not an image here.
    /// </summary>
    public static bool IsImage(string? contentType) => MediaType(contentType)?.StartsWith("image/", StringComparison.Ordinal) == true;

    public static string? MediaType(string? contentType) => Kind(contentType) switch
    {
        "application/pdf" or "pdf" => "application/pdf",
        "image/jpeg" or "jpeg" or "jpg" => "image/jpeg",
        "image/png" or "png" => "image/png",
        "image/webp" or "webp" => "image/webp",
        "image/gif" or "gif" => "image/gif",
        _ => null,
    };

    /// <summary>The file extension for a content type; a bare extension is kept as it is.</summary>
    public static string? Extension(string? contentType) => Kind(contentType) switch
    {
        "application/pdf" or "pdf" => ".pdf",
        "text/html" or "html" or "htm" => ".html",
        "text/plain" or "txt" or "text" => ".txt",
        "image/jpeg" or "jpeg" or "jpg" => ".jpg",
        "image/png" or "png" => ".png",
        "image/webp" or "webp" => ".webp",
        "image/gif" or "gif" => ".gif",
        { } value when !value.Contains('/') => "." + value,
        _ => null,
    };

    private static string? Kind(string? contentType)
    {
        if (string.IsNullOrWhiteSpace(contentType)) return null;

        var value = contentType.Trim().ToLowerInvariant();
        var parameter = value.IndexOf(';');
        // "text/html; charset=utf-8" becomes "text/html"; a leading ";" leaves the value whole,
        // because the index is 0.
        if (parameter > 0) value = value[..parameter].Trim();
        // ".PDF" becomes "pdf", so a stored extension and a media type compare alike.
        return value.TrimStart('.');
    }
}
