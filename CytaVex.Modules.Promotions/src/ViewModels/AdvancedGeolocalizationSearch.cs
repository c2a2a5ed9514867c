using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// A row of the advanced search page's status list (AdvancedProjectSearch.axaml): it shows its
/// status by the status's language key.
/// </summary>
public class AdvancedGeolocalizationSearch(Status status, Action selectionChanged) : SearchToggleRow(selectionChanged)
{
    public Status Status { get; } = status;
}
