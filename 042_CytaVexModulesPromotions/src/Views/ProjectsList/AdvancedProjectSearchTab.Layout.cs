namespace CytaVex.Modules.Promotions.Views.ProjectsList;

/// <summary>
/// The project list's search tab: the same form as the advanced search page, bound to the list's
/// AdvancedProjectSearchVm.
/// </summary>
public partial class AdvancedProjectSearchTab
{
    public AdvancedProjectSearchTab() => Content = AdvancedProjectSearch.BuildLayout();
}
