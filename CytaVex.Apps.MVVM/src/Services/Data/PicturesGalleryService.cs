using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Reactive;

namespace CytaVex.Apps.MVVM.Services.Data;

/// <summary>
/// Opens pictures in the main window's full-screen viewer, which listens to
/// <see cref="OnOpenPicturesInFullScreenEvent"/>.
/// </summary>
public class PicturesGalleryService
{
    public delegate Task OpenPicturesInFullScreenEventHandler(object sender, List<Bitmap> pictures, int index,
        ReactiveCommand<Bitmap, Unit> deletePictureCommand);

    public static PicturesGalleryService Instance { get; } = new();

    public event OpenPicturesInFullScreenEventHandler OnOpenPicturesInFullScreenEvent;

    /// <summary>
    /// True while the viewer is open.
    /// </summary>
    public bool IsThereFullScreenView { get; set; }

    /// <summary>
    /// Shows <paramref name="pictures"/> from <paramref name="index"/>; with a delete command the
    /// viewer offers to delete the picture shown.
    /// </summary>
    public void OpenPicturesInFullScreen(List<Bitmap> pictures, int index,
        ReactiveCommand<Bitmap, Unit> deletePictureCommand = null)
    {
        if (pictures is null || pictures.Count == 0) return;
        IsThereFullScreenView = true;
        OnOpenPicturesInFullScreenEvent?.Invoke(this, pictures, Math.Clamp(index, 0, pictures.Count - 1), deletePictureCommand);
    }
}
