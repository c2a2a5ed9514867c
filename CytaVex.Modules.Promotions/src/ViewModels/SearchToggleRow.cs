using System.Reactive;

namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// A row of the advanced search page's lists: pressing it ticks or unticks it, and the owner is
/// told so that it recounts its selection.
/// </summary>
public abstract class SearchToggleRow : ReactiveObject
{
    protected SearchToggleRow(Action selectionChanged)
    {
        SelectCommand = ReactiveCommand.Create(() =>
        {
            IsSelected = !IsSelected;
            selectionChanged?.Invoke();
        });
    }

    [Reactive] public bool IsSelected { get; set; }
    public ReactiveCommand<Unit, Unit> SelectCommand { get; }
}
