/*
 * Wraps one cashier name for display in a list, with select, edit and delete commands. Each
 * command takes the AddCashierViewModel as its parameter and hands this model to it. Selection
 * calls the view model's method directly, while edit and delete run the view model's own commands.
 */
using cytaVex.Cashiers.Dtos;
using ReactiveUI.Fody.Helpers;
using System.Threading.Tasks;
using cytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;
using System;
using System.Reactive;

namespace cytaVex.Modules.Cashier.Models
{
    public class CashierNameModel : ReactiveObject
    {
        [Reactive] public string Name { get; set; }

        [Reactive] public CashierNameDto Dto { get; set; }

        [Reactive] public ReactiveCommand<AddCashierViewModel, Unit> SelectCommand { get; set; }

        [Reactive] public ReactiveCommand<AddCashierViewModel, Unit> EditCommand { get; set; }

        [Reactive] public ReactiveCommand<AddCashierViewModel, Unit> DeleteCommand { get; set; }

        public CashierNameModel()
        {
            // CreateFromTask commands report they cannot execute while their task is still
            // running.
            SelectCommand = ReactiveCommand.CreateFromTask<AddCashierViewModel>(_select);


            EditCommand = ReactiveCommand.CreateFromTask<AddCashierViewModel>(_edit);
            DeleteCommand = ReactiveCommand.CreateFromTask<AddCashierViewModel>(_delete);
        }
        private async Task _select(AddCashierViewModel vm)
        {
            await vm.SelectCashierName(this);
        }
        private async Task _edit(AddCashierViewModel vm)
        {
            // Awaiting the observable from Execute finishes when the inner command completes, and
            // its errors surface here.
            await vm.OpenEditCashierNameViewCommand.Execute(this);
        }
        private async Task _delete(AddCashierViewModel vm)
        {
            await vm.DeleteCashierNameCommand.Execute(this);
        }
    }

   
}
