/*
 * Backs a dialog for adding a new category or renaming an existing one, opened and closed through
 * the AddSupplierViewModel it receives. Assigning Category copies its name into the editable Name.
 * Saving sends Name to the supplier service, turns a duplicate-name error or a repeated failure
 * into flags that feed the Name validation rules, and on success writes the name back to Category
 * and closes the dialog.
 */
using System;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.Module.Suppliers.Models;
using CytaVex.Suppliers;
using CytaVex.Exceptions;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;

namespace CytaVex.Apps.Module.Suppliers.ViewModels
{
    public class AddEditCategoryViewModel : ReactiveValidationObject
    {
        private readonly ISupplierAppService _supplierAppService;
        private readonly AddSupplierViewModel _vm;
        public bool IsSaved = false;

        public AddEditCategoryViewModel(ISupplierAppService supplierAppService, AddSupplierViewModel vm, bool isEdit = false)
        {
            _supplierAppService = supplierAppService;
            _vm = vm;
            IsEdit = isEdit;

            // The copy happens only on assignment, so later edits to Name do not change Category
            // until a save succeeds.
            this.WhenAnyValue(x => x.Category).Subscribe(_ =>
            {
                if (Category == null) return;
                Name = Category.Name;
            });

            // Both rules are attached to Name, so the flags set by Save appear as Name validation
            // errors and clear when the flags return to false.
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsNameAlreadyExist, isIncorrect => !isIncorrect), "The category name already exists.");
            this.ValidationRule(x => x.Name, this.WhenAnyValue(x => x.IsUnknownError, isIncorrect => !isIncorrect), "Unknown error occurred. Try  again.");
        }

        [Reactive] public bool IsEdit { get; set; } = false;
        [Reactive] public CategoryModel? Category { get; set; }
        [Reactive] public string? Name { get; set; }
        [Reactive] public bool IsNameAlreadyExist { get; set; } = false;
        [Reactive] public bool IsUnknownError { get; set; } = false;

        /// <summary>
        /// Resetting the flags here means a reopened dialog starts without stale error messages.
        /// </summary>
        public void CloseCommand()
        {
            _vm?.CloseAddEditCategoryView();
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            IsSaved = false;
        }

        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveCommand.CreateFromTask(async () => await Save());

        private async Task Save(bool tryOneMore = true)
        {
            // Blank or whitespace-only names are ignored without setting any error flag.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name)) return;
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            try
            {
                if (IsEdit)
                {
                    // The typed name is what the category is renamed to.
                    Category.Dto.Name = Name;
                    await _supplierAppService.UpdateCategoryAsync(Category.Dto);
                }
                else
                    await _supplierAppService.AddCategoryAsync(new() { Name = Name });
            }
            catch (AlreadyExistsException)
            {
                IsNameAlreadyExist = true;
                return;
            }
            catch (Exception)
            {
                // Any other failure is retried once with tryOneMore false, so only a second
                // failure sets IsUnknownError.
                if (tryOneMore)
                    await Save(false);
                else
                    IsUnknownError = true;
                return;
            }

            Category.Name = Name;
            // IsSaved is true only while the parent closes the view, then is reset below.
            IsSaved = true;
            _vm?.CloseAddEditCategoryView();
            IsNameAlreadyExist = false;
            IsUnknownError = false;
            IsSaved = false;
        }
    }
}
