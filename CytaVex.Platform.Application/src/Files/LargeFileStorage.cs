using System;
using System.IO;

namespace CytaVex.Files;

/// <summary>
/// Shared-storage large file rule: any file whose bytes exceed
/// <see cref="InlineLimitBytes"/> is stored in the configured shared storage
/// path instead of inside the database row; the stored path then holds a path
/// *relative to* the shared-storage root. Small files remain inline.
/// </summary>
public static class LargeFileStorage
{
    /// <summary>26,214,400 bytes = 25 MiB.</summary>
    public const long InlineLimitBytes = 25 * 1024 * 1024;

    /// <summary>True when a file of this length must go to shared storage rather
    /// than inline (strictly greater than <see cref="InlineLimitBytes"/>).</summary>
    public static bool GoesToSharedStorage(long lengthInBytes) =>
        lengthInBytes > InlineLimitBytes;

    /// <summary>
    /// Builds the path, relative to the shared-storage root, for a given company
    /// and FileKey: the company's Guid as a <c>N</c>-format (no dashes) folder,
    /// a sanitised FileKey plus a unique suffix as the file name (avoiding
    /// collisions when the same logical FileKey is stored again), and the
    /// sanitised extension derived from <paramref name="contentType"/>.
    /// </summary>
    public static string RelativePathFor(Guid companyId, string fileKey, string contentType)
    {
        // The extension of the content type ("application/pdf" or "pdf" gives ".pdf"); an unknown
        // media type, null or blank gives a file name with no extension.
        var extension = (DocumentMedia.Extension(contentType) ?? string.Empty).Trim();
        // "pdf" becomes ".pdf"; ".pdf" is kept as is.
        if (extension.Length > 0 && !extension.StartsWith('.'))
        {
            extension = "." + extension;
        }

        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            extension = extension.Replace(invalid.ToString(), string.Empty);
        }

        // fileKey must not be null, since Replace is called on it.
        var safeKey = fileKey;
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            safeKey = safeKey.Replace(invalid.ToString(), string.Empty);
        }

        // A key made only of invalid characters falls back to a random Guid.
        if (safeKey.Length == 0)
        {
            safeKey = Guid.NewGuid().ToString("N");
        }

        var folder = companyId.ToString("N");
        // Example: key "lease" with ".pdf" gives "lease-" plus 32 hex digits plus ".pdf".
        var fileName = $"{safeKey}-{Guid.NewGuid():N}{extension}";

        return Path.Combine(folder, fileName);
    }
}
