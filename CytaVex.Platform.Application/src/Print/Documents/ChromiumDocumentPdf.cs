using System.Diagnostics;

namespace CytaVex.Print.Documents;

/// <summary>
/// HTML to PDF and to a picture through a headless Chromium (Debian's <c>chromium</c>, or Chrome)
/// found on the PATH. Where none is found <see cref="IsAvailable"/> is false and the conversions
/// return null, so documents open as their HTML file.
/// </summary>
public sealed class ChromiumDocumentPdf : IDocumentPdf
{
    private static readonly string[] Browsers = ["chromium", "chromium-browser", "google-chrome", "chrome.exe", "msedge.exe"];

    private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

    private readonly string _browser = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
        .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
        .SelectMany(folder => Browsers.Select(name => Path.Combine(folder, name)))
        .FirstOrDefault(File.Exists);

    public bool IsAvailable => _browser is not null;

    public Task<string> FromHtmlFileAsync(string htmlPath, string pdfPath) =>
        RunAsync(htmlPath, pdfPath, "--print-to-pdf=" + pdfPath, "--no-pdf-header-footer");

    public Task<string> ImageFromHtmlFileAsync(string htmlPath, string imagePath, int width, int height) =>
        RunAsync(htmlPath, imagePath, "--screenshot=" + imagePath, $"--window-size={width},{height}", "--hide-scrollbars");

    /// <summary>The file written, or null when the browser is missing, fails or takes too long.</summary>
    private async Task<string> RunAsync(string htmlPath, string outputPath, params string[] arguments)
    {
        if (_browser is null) return null;
        File.Delete(outputPath);

        var start = new ProcessStartInfo(_browser) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in new[] { "--headless", "--disable-gpu", "--no-sandbox", "--no-first-run" }.Concat(arguments))
            start.ArgumentList.Add(argument);
        start.ArgumentList.Add(new Uri(Path.GetFullPath(htmlPath)).AbsoluteUri);

        using var process = Process.Start(start)!;
        _ = process.StandardOutput.ReadToEndAsync();
        _ = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(Timeout);
        try
        {
            await process.WaitForExitAsync(timeout.Token);
        }
        catch (OperationCanceledException)
        {
            process.Kill(true);
            return null;
        }

        return File.Exists(outputPath) ? outputPath : null;
    }
}
