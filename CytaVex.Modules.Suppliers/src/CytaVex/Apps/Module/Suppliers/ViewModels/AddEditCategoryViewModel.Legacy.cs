/*
 * A view model for a dialog that either adds a new supplier category or renames an existing one,
 * with errors shown through ReactiveUI validation rules. Setting Category copies its name into the
 * editable Name. SaveCommand runs Save, which sends the name to the supplier application service.
 * A duplicate name raises a conflict flag, and any other exception is retried once before an
 * unknown-error flag is raised. On success, the dialog is closed through the owning
 * AddSupplierViewModel.
 */
using cytaVex.apps.Module.Suppliers.Models;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.Exceptions;
using cytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using System;
using System.Threading.Tasks;

namespace cytaVex.apps.Module.Suppliers.ViewModels;

public class AddEditCategoryViewModel : ReactiveValidationObject
{
    private readonly AddSupplierViewModel _vm;


    [Reactive]
    public bool IsEdit { get; set; } = false;

    [Reactive]
    public CategoryModel Category { get; set; }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public bool IsNameAlreadyExist { get; set; } = false;

    [Reactive]
    public bool IsUnknownError { get; set; } = false;

    public bool IsSaved = false;

    public AddEditCategoryViewModel(AddSupplierViewModel vm, bool isEdit = false)
    {
        _vm = vm;
        this.IsEdit = isEdit;

        this.WhenAnyValue(x => x.Category)
            .Subscribe(_ =>
            {
                // When Category is cleared, Name keeps its previous text.
                if (Category == null) return;

                Name = Category.Name;
            });


        // The rule holds while the flag is false, so this message appears only after Save catches
        // an AlreadyExistsException.
        this.ValidationRule(
            x => x.Name,
            this.WhenAnyValue(x => x.IsNameAlreadyExist,
            isIncorrect => !isIncorrect),
            "The group name already exists.");


        this.ValidationRule(
            x => x.Name,
            this.WhenAnyValue(x => x.IsUnknownError,
            isIncorrect => !isIncorrect),
            "Unknown error occurred. Try  again.");
    }

    /// <summary>
    /// Resetting the flags after closing lets a reused instance open without stale validation
    /// errors.
    /// </summary>
    public void CloseCommand()
    {
        _vm?.CloseAddEditCategoryView();
        IsNameAlreadyExist = false;
        IsUnknownError = false;
         IsSaved = false;
    }
    /// <summary>
    /// Gets a command for saving the category.
    /// </summary>
    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand =>
        ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
        {
            await Save(true);

        });

    private async Task Save(bool tryOneMore = true)
    {
        // Blank or whitespace-only names return without calling the service and leave the dialog
        // open.
        if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name))
            return;
        // Clearing both flags before the attempt re-runs the validation rules, which removes the
        // old messages.
        IsNameAlreadyExist = false;
        IsUnknownError = false;
        try
        {
            if (IsEdit)
            {
                // The typed name is what the category is renamed to.
                Category.Dto.Name = Name;
                await ApplicationServiceProvider.SupplierAppService.UpdateCategoryAsync(Category.Dto);
            }
            else
                await ApplicationServiceProvider.SupplierAppService.AddCategoryAsync(new Category
                {
                    Name = Name,
                });
        }
        catch (AlreadyExistsException)
        {
            IsNameAlreadyExist = true;
            return;
        }
        catch (Exception e)
        {
            // SaveCommand passes true and the retry passes false, so there are at most two
            // attempts; a second failure sets IsUnknownError.
            if (tryOneMore)
                await Save(false);
            else
                IsUnknownError = true;
            return;
        }
        // Copies the saved name back into the bound model so it shows the new value.
        Category.Name = Name;

        // IsSaved is true only while CloseAddEditCategoryView runs, and is reset three lines
        // later.
        IsSaved = true;
        _vm?.CloseAddEditCategoryView();
        IsNameAlreadyExist = false;
        IsUnknownError = false;
        IsSaved = false;
    }
}
