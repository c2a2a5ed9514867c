namespace CytaVex.Apps.MVVM.Models;

/// <summary>
/// One request to show a view model in the sliding panel of the main window.
/// </summary>
public class SlidingContent
{
    public object ContentVm { get; set; }

    public bool IsHorizontallyStretched { get; set; }

    /// <summary>
    /// A click outside the panel closes it.
    /// </summary>
    public bool IsCloseWithDoubleTabOfOutsideContent { get; set; }
}
