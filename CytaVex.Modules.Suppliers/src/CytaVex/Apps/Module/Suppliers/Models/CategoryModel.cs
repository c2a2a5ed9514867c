/*
 * A category row in the supplier dialog that holds its name, its record and a selection flag, and
 * exposes select, edit and delete commands. Each command gets the dialog's view model when it
 * runs. Selecting toggles IsSelected and tells the view model to recount. Edit and delete hand
 * this entry to the dialog's own commands.
 */
using System.Reactive.Linq;
using System.Reactive;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Suppliers.Models;

public class CategoryModel : ReactiveObject
{
    public CategoryModel()
    {
        // Each command takes its view model as a parameter, so the model keeps no reference to it.
        SelectCommand = ReactiveCommand.CreateFromTask<ISupplierAdderViewModel>(_select);
        // Edit and delete need the concrete AddSupplierViewModel because they call its commands;
        // select needs only the interface.
        EditCommand = ReactiveCommand.CreateFromTask<AddSupplierViewModel>(_edit);
        DeleteCommand = ReactiveCommand.CreateFromTask<AddSupplierViewModel>(_delete);
    }

    [Reactive]
    public string? Name { get; set; }

    [Reactive]
    public Category? Dto { get; set; }

    [Reactive]
    public bool IsSelected { get; set; }
    
    [Reactive]
    public ReactiveCommand<ISupplierAdderViewModel, Unit> SelectCommand { get; set;}
    
    [Reactive]
    public ReactiveCommand<AddSupplierViewModel, Unit> EditCommand { get; set;}

    [Reactive]
    public ReactiveCommand<AddSupplierViewModel, Unit> DeleteCommand { get; set;}
    
    private async Task _select(ISupplierAdderViewModel vm)
    {
        // Flipped before notifying, so the view model counts the new state.
        IsSelected = !IsSelected;
        await vm.CategoriesSelectionCountChanged();
    }

    private async Task _edit(AddSupplierViewModel vm)
    {
        // This runs the dialog's own command with this entry, so that command's can-execute state
        // applies.
        await vm.OpenEditCategoryViewCommand.Execute(this);
    }

    private async Task _delete(AddSupplierViewModel vm)
    {
        await vm.DeleteCategoryCommand.Execute(this);
    }
}
