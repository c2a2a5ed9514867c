using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// A banner over the bottom of a page with the last save error of its data context
/// (ViewModelBase.SaveErrorText, set by DisplayError); hidden while there is none.
/// </summary>
public class SaveErrorBanner : TemplatedControl
{
}
