namespace CytaVex.Apps.MVVM.Controls;

/// <summary>The edge a <see cref="SlidingFlyoutPanel"/> slides in from.</summary>
public enum SlideDirection
{
    Right,
    Left,
    Up,
    Bottom
}
