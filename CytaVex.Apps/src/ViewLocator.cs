using Avalonia.Controls;
using CytaVex.Apps.Startup;
using ReactiveUI;

namespace CytaVex.Apps;

/// <summary>
/// ReactiveUI's view locator for the shell: the view of a view model comes from the view registry
/// the modules fill (<see cref="AppBootstrapper.Views"/>: a module's explicit registration, else
/// the naming convention), with the view model as its DataContext. A view that is a plain control
/// rather than an <see cref="IViewFor"/> is handed over in a <see cref="ViewForHost"/>, so the
/// page host and the view-model view hosts show it too.
/// </summary>
public class ViewLocator : IViewLocator
{
    public IViewFor ResolveView<T>(T viewModel, string contract = null)
    {
        if (viewModel is null) return null;
        var view = AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType());
        if (view is Avalonia.StyledElement element) element.DataContext = viewModel;
        if (view is IViewFor viewFor) viewFor.ViewModel = viewModel;
        return view as IViewFor ?? (view is Control control ? new ViewForHost { Content = control, ViewModel = viewModel } : null);
    }

    /// <summary>Carries a plain control where ReactiveUI's hosts ask for an <see cref="IViewFor"/>.</summary>
    public class ViewForHost : ContentControl, IViewFor
    {
        public object ViewModel { get; set; }
    }
}
