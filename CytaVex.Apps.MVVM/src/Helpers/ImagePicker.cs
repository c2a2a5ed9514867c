using CytaVex.Files;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Lets the user pick one picture file and reads it.
/// </summary>
public static class ImagePicker
{
    public sealed record PickedImage(string Name, byte[] Content);

    /// <summary>
    /// Null when the user cancels or no window can show the dialog.
    /// </summary>
    public static async Task<PickedImage> PickAsync()
    {
        var topLevel = TopLevel.GetTopLevel(
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (topLevel is null) return null;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [FilePickerFileTypes.ImageAll]
        });
        var file = files.FirstOrDefault();
        if (file is null) return null;

        await using var stream = await file.OpenReadAsync();
        return new PickedImage(file.Name, await stream.ToByteArrayAsync());
    }
}
