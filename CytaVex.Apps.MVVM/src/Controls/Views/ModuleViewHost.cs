using Avalonia.Controls;
using Avalonia.ReactiveUI;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// Shows the view registered for a view model that another module provides (e.g. the activity
/// tab of a client): ViewModel is the view model, the view is found through ReactiveUI's view
/// locator, where each module registers its views.
/// </summary>
public class ModuleViewHost : ViewModelViewHost
{
    protected override Type StyleKeyOverride => typeof(TransitioningContentControl);
}
