/*
 * Provides the four sort choices of a supplier sort popup, each as a command that takes the popup
 * as its parameter. Every handler closes the popup first and then asks the supplier list view
 * model given to the constructor to re-sort by one SortType value. Each command maps to exactly
 * one SortType. The handlers await nothing, so they run synchronously inside the task-based
 * commands.
 */
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls.Primitives;
using cytaVex.apps.Module.Suppliers.Models;
using cytaVex.apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.apps.Module.Suppliers.ViewModels
{
    public class SortSupplierPopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives every sort request from this popup; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly SupplierListViewModel _supplierVm;

        [Reactive]
        public ReactiveCommand<Popup, Unit> SortByNameAscendingCommand { get; set; }

        [Reactive]
        public ReactiveCommand<Popup, Unit> SortByNameDescendingCommand { get; set; }

        [Reactive]
        public ReactiveCommand<Popup, Unit> SortByPaymentIncreasingCommand { get; set; }

        [Reactive]
        public ReactiveCommand<Popup, Unit> SortByPaymentDecreasingCommand { get; set; }

        /// <summary>
        /// The commands are built here from the private handlers. Because the properties carry the
        /// Reactive attribute, replacing a command later raises change notifications for any bound
        /// buttons.
        /// </summary>
        public SortSupplierPopupViewModel(SupplierListViewModel supplierVm)
        {
            _supplierVm = supplierVm;
            SortByNameAscendingCommand =
                ReactiveCommand.CreateFromTask<Popup>(_sortByNameAscendingCommand);
            SortByNameDescendingCommand =
                ReactiveCommand.CreateFromTask<Popup>(_sortByNameDescendingCommand);
            SortByPaymentIncreasingCommand =
                ReactiveCommand.CreateFromTask<Popup>(_sortByPaymentIncreasingCommand);
            SortByPaymentDecreasingCommand =
                ReactiveCommand.CreateFromTask<Popup>(_sortByPaymentDecreasingCommand);
        }

        private async Task _sortByNameAscendingCommand(Popup window)
        {
            window.Close();
            _supplierVm.SortSuppliers(SortType.NameAscending);
        }

        private async Task _sortByNameDescendingCommand(Popup window)
        {
            window.Close();
            _supplierVm.SortSuppliers(SortType.NameDescending);
        }

        private async Task _sortByPaymentIncreasingCommand(Popup window)
        {
            window.Close();
            _supplierVm.SortSuppliers(SortType.PaymentIncreasing);
        }

        private async Task _sortByPaymentDecreasingCommand(Popup window)
        {
            window.Close();
            _supplierVm.SortSuppliers(SortType.PaymentDecreasing);
        }
    }
}
