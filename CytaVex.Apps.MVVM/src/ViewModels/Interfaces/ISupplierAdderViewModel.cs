namespace CytaVex.Apps.MVVM.ViewModels.Interfaces;

/// <summary>
/// A screen that edits a supplier's categories; a category row tells it when its selection
/// changed so it can recount the selected categories.
/// </summary>
public interface ISupplierAdderViewModel
{
    Task CategoriesSelectionCountChanged();
}
