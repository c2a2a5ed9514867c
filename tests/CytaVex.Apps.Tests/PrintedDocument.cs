using Xunit;

namespace CytaVex.Apps.Tests;

/// <summary>The documents the program prints, as the user's documents folder receives them.</summary>
public static class PrintedDocument
{
    /// <summary>
    /// The text of the document <paramref name="print"/> writes (the HTML the PDF is made from), found by comparing the
    /// folder before and after. The system opener is replaced by one that does nothing, so no viewer starts.
    /// </summary>
    public static async Task<string> PrintedAsync(Func<Task> print)
    {
        if (!Environment.GetEnvironmentVariable("PATH")!.Contains("cytavex-no-opener"))
        {
            var folder = Directory.CreateTempSubdirectory("cytavex-no-opener-").FullName;
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\nexit 0\n");
            File.SetUnixFileMode(Path.Combine(folder, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        }
        var documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "CytaVexDocuments", "Documents");
        Dictionary<string, DateTime> Html() => Directory.Exists(documents)
            ? Directory.GetFiles(documents, "*.html").ToDictionary(file => file, File.GetLastWriteTimeUtc)
            : [];
        var before = Html();
        await print();
        var written = Html().Where(file => !before.TryGetValue(file.Key, out var at) || at != file.Value).ToList();
        return File.ReadAllText(Assert.Single(written).Key);
    }
}
