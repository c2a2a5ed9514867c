using System.Reactive.Disposables;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Runs a view's activation block with its view model once it has one: while the view is shown,
/// for each view model it gets, and undoes what the block registered when either changes.
/// </summary>
public static class ViewActivation
{
    public static void WhenActivatedWith<TViewModel>(IViewFor<TViewModel> view,
        Action<TViewModel, Action<IDisposable>> block) where TViewModel : class
    {
        view.WhenActivated(disposables =>
        {
            var current = new SerialDisposable().DisposeWith(disposables);
            view.WhenAnyValue(v => v.ViewModel).Subscribe(viewModel =>
            {
                var registrations = new CompositeDisposable();
                current.Disposable = registrations;
                if (viewModel is not null)
                    block(viewModel, registrations.Add);
            }).DisposeWith(disposables);
        });
    }
}
