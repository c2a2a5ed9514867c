using System.Reactive;

namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// A row of the advanced search page's lists known by a name (programme, client, bloc, floor,
/// mode, facade, type; AdvancedProjectSearch.axaml): it shows its name and its selection status,
/// and pressing it ticks or unticks it; the owner is told so that it recounts its selection.
/// </summary>
public class AdvancedNameAndStatusSearchViewModel : ReactiveObject
{
    public AdvancedNameAndStatusSearchViewModel(string name, Action selectionChanged)
    {
        Name = name;
        SelectCommand = ReactiveCommand.Create(() =>
        {
            IsSelected = !IsSelected;
            selectionChanged?.Invoke();
        });
    }

    public string Name { get; }
    [Reactive] public bool IsSelected { get; set; }
    public ReactiveCommand<Unit, Unit> SelectCommand { get; }
}
