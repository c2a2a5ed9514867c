namespace CytaVex.Modules.Promotions.ViewModels;

/// <summary>
/// A row of the advanced search page's lists known by a name (programme, client, bloc, floor,
/// mode, facade, type; AdvancedProjectSearch.axaml): it shows its name and its selection status.
/// </summary>
public class AdvancedNameAndStatusSearchViewModel(string name, Action selectionChanged) : SearchToggleRow(selectionChanged)
{
    public string Name { get; } = name;
}
