using System.Collections;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// A row of picture thumbnails (<see cref="Pictures"/>, bitmaps); clicking one runs
/// <see cref="PictureClickCommand"/> with it (e.g. to show the pictures full screen).
/// </summary>
public class PicturesGallery : TemplatedControl
{
    public static readonly StyledProperty<IEnumerable> PicturesProperty =
        AvaloniaProperty.Register<PicturesGallery, IEnumerable>(nameof(Pictures));

    public static readonly StyledProperty<ICommand> PictureClickCommandProperty =
        AvaloniaProperty.Register<PicturesGallery, ICommand>(nameof(PictureClickCommand));

    public IEnumerable Pictures
    {
        get => GetValue(PicturesProperty);
        set => SetValue(PicturesProperty, value);
    }

    public ICommand PictureClickCommand
    {
        get => GetValue(PictureClickCommandProperty);
        set => SetValue(PictureClickCommandProperty, value);
    }
}
