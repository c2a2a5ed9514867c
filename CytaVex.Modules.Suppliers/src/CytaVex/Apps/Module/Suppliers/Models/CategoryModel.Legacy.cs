/*
 * Wraps one supplier category for a list, holding its display name and its Dto together with three
 * commands. Each command takes the AddSupplierViewModel as its parameter and hands this instance
 * to it: select calls its SelectCategory, while edit and delete execute its
 * OpenEditContactGroupViewCommand and DeleteCategoryCommand. The model keeps no reference to the
 * parent, so every execution must be given it.
 */
using cytaVex.Suppliers;
using System;
using System.Reactive;
using System.Threading.Tasks;
using cytaVex.apps.Module.Suppliers.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.apps.Module.Suppliers.Models
{
    public class CategoryModel : ReactiveObject
    {
        [Reactive]
        public string Name { get; set; }

        [Reactive]
        public Category Dto { get; set; }

        [Reactive]
        public ReactiveCommand<AddSupplierViewModel, Unit> SelectCommand { get; set; }
        [Reactive]
        public ReactiveCommand<AddSupplierViewModel, Unit> EditCommand { get; set; }
        [Reactive]
        public ReactiveCommand<AddSupplierViewModel, Unit> DeleteCommand { get; set; }

        /// <summary>
        /// Each instance builds its own commands; CreateFromTask makes an execution finish only
        /// when the awaited call on the parent view model completes.
        /// </summary>
        public CategoryModel()
        {
            SelectCommand = ReactiveCommand.CreateFromTask<AddSupplierViewModel>(_select);
            EditCommand = ReactiveCommand.CreateFromTask<AddSupplierViewModel>(_edit);
            DeleteCommand = ReactiveCommand.CreateFromTask<AddSupplierViewModel>(_delete);
        }

        private async Task _select(AddSupplierViewModel vm)
        {
            await vm.SelectCategory(this);
        }

        private async Task _edit(AddSupplierViewModel vm)
        {
            await vm.OpenEditContactGroupViewCommand.Execute(this);
        }

        private async Task _delete(AddSupplierViewModel vm)
        {
            await vm.DeleteCategoryCommand.Execute(this);
        }
    }


}
