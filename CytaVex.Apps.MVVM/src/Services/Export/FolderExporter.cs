using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace CytaVex.Apps.MVVM.Services.Export;

/// <summary>
/// One file of an exported folder.
/// </summary>
public sealed record ExportedFile(string Name, byte[] Content);

/// <summary>
/// Writes a set of files into a new folder inside the folder the user picks.
/// </summary>
public static class FolderExporter
{
    /// <summary>
    /// The path of the folder written, or null when the user cancels or no window can show the
    /// dialog. A folder of that name already there is written into; files of the same name are
    /// replaced.
    /// </summary>
    public static async Task<string> ExportAsync(string folderName, IReadOnlyList<ExportedFile> files, string pickerTitle)
    {
        var topLevel = TopLevel.GetTopLevel(
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (topLevel is null) return null;

        var picked = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = pickerTitle,
            AllowMultiple = false
        });
        var parent = picked.FirstOrDefault()?.TryGetLocalPath();
        return parent is null ? null : await WriteAsync(parent, folderName, files);
    }

    public static async Task<string> WriteAsync(string parentFolder, string folderName, IReadOnlyList<ExportedFile> files)
    {
        var folder = Path.Combine(parentFolder, SafeName(folderName));
        Directory.CreateDirectory(folder);
        foreach (var file in files ?? [])
            await File.WriteAllBytesAsync(Path.Combine(folder, SafeName(file.Name)), file.Content ?? []);
        return folder;
    }

    /// <summary>
    /// Characters a file system refuses become '-'.
    /// </summary>
    private static string SafeName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string((name ?? "export").Select(c => invalid.Contains(c) ? '-' : c).ToArray());
    }
}
