/*
 * Opens a URL or a local file path with the operating system's default handler, and can first copy
 * a stream into a uniquely named temp file so that file can be opened the same way.
 * OpenFileFromStream writes the file, closes it, then hands its path to OpenUrl, which picks a
 * launch method by platform.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CytaVex.Helpers;

public static class UrlUtils
{
    public static void OpenUrl(string url)
    {
        // A null URL is ignored silently rather than throwing; on a platform other than Windows,
        // Linux or macOS nothing is launched either.
        if (url is null)
        {
            return;
        }

        var psi = new ProcessStartInfo
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true
        };

        // On Windows the shell resolves the associated application, and shell execution cannot be
        // combined with stream redirection, which is why both redirect flags are switched back off
        // first.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            psi.FileName = url;
            psi.RedirectStandardOutput = false;
            psi.RedirectStandardError = false;
            psi.UseShellExecute = true;
            Process.Start(psi);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            psi.FileName = "xdg-open";
            psi.UseShellExecute = false;
            // ArgumentList passes the URL as one argument, so spaces or quotes in it need no
            // manual escaping.
            psi.ArgumentList.Add(url);
            Process.Start(psi);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            psi.FileName = "open";
            psi.ArgumentList.Add(url);
            Process.Start(psi);
        }
    }

    /// <summary>
    /// Writes the given stream to a temporary file and opens it in the default application.
    /// </summary>
    /// <param name="stream">Source stream, read from its current position.</param>
    /// <param name="fileExtension">Extension including leading dot (e.g. ".jpg").</param>
    /// <param name="fileNameHint">Optional base name hint.</param>
    public static void OpenFileFromStream(Stream stream, string? fileExtension = null, string? fileNameHint = null)
    {
        ArgumentNullException.ThrowIfNull(stream);

        var extension = fileExtension ?? string.Empty;

        if (string.IsNullOrWhiteSpace(extension))
        {
            extension = ".tmp";
        }

        // The GUID suffix keeps repeated opens from colliding; e.g. hint "C:\docs\report.pdf" with
        // ".pdf" gives "report_<32 hex digits>.pdf", since directory and extension are stripped
        // from the hint.
        var baseName = string.IsNullOrWhiteSpace(fileNameHint)
            ? $"file_{Guid.NewGuid():N}"
            : $"{Path.GetFileNameWithoutExtension(fileNameHint)}_{Guid.NewGuid():N}";

        var fileName = baseName + extension;
        var tempPath = Path.Combine(Path.GetTempPath(), fileName);

        // The file is closed before OpenUrl runs so the launched application finds it fully
        // written.
        using (var destination = File.Create(tempPath))
        {
            stream.CopyTo(destination);
        }

        OpenUrl(tempPath);
    }
}
