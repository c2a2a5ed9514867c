/*
 * Wraps one cashier name for a list, with commands that take the AddCashierViewModel as their
 * parameter and hand this item back to it. Select calls the view model's SelectCashierName
 * directly, while Edit and Delete execute the view model's own commands with this item, so the
 * item holds no reference to the view model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Cashiers.Dtos;
using CytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Cashier.Models
{
    public class CashierNameModel : ReactiveObject
    {
        public CashierNameModel()
        {
            // Each command runs its task asynchronously and needs the view model passed as the
            // parameter on every execution.
            SelectCommand = ReactiveCommand.CreateFromTask<AddCashierViewModel>(_select);
            EditCommand = ReactiveCommand.CreateFromTask<AddCashierViewModel>(_edit);
            DeleteCommand = ReactiveCommand.CreateFromTask<AddCashierViewModel>(_delete);
        }

        /// <summary>
        /// Name is separate from Dto; setting one does not update the other.
        /// </summary>
        [Reactive]
        public string Name { get; set; }

        [Reactive]
        public CashierNameDto Dto { get; set; }


        #region Commands

        private async Task _select(AddCashierViewModel vm) => await vm.SelectCashierName(this);

        [Reactive]
        public ReactiveCommand<AddCashierViewModel, Unit>? SelectCommand { get; set; }

        private async Task _edit(AddCashierViewModel vm)
        {
            // Awaiting Execute is what runs the view model's command, because
            // ReactiveCommand.Execute returns a cold observable that does nothing until it is
            // subscribed to.
            await vm.OpenEditCashierNameViewCommand.Execute(this);
        } 

        [Reactive]
        public ReactiveCommand<AddCashierViewModel, Unit>? EditCommand { get; set; }


        /// <summary>
        /// Same pattern: awaiting Execute runs the view model's delete command with this item and
        /// waits for it to finish.
        /// </summary>
        private async Task _delete(AddCashierViewModel vm) => await vm.DeleteCashierNameCommand.Execute(this);

        [Reactive]
        public ReactiveCommand<AddCashierViewModel, Unit>? DeleteCommand { get; set; }


        #endregion



    }
}
