using System.Reactive;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// A row of the advanced search page's status list (AdvancedProjectSearch.axaml): it shows its
/// status by the status's language key, and pressing it ticks or unticks the status; the owner
/// is told so that it recounts its selection.
/// </summary>
public class AdvancedGeolocalizationSearch : ReactiveObject
{
    public AdvancedGeolocalizationSearch(Status status, Action selectionChanged)
    {
        Status = status;
        SelectCommand = ReactiveCommand.Create(() =>
        {
            IsSelected = !IsSelected;
            selectionChanged?.Invoke();
        });
    }

    public Status Status { get; }
    [Reactive] public bool IsSelected { get; set; }
    public ReactiveCommand<Unit, Unit> SelectCommand { get; }
}
