/*
 * Backs a sort popup with four commands, one per SortType value, each taking the Popup as its
 * parameter. Running a command closes that popup and then asks the
 * TransactionManagementTabViewModel given at construction to sort its cashiers in the chosen
 * order.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Controls.Primitives;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Modules.Cashier.Models;
using cytaVex.Modules.Cashier.ViewModels.Tabs;

namespace cytaVex.Modules.Cashier.ViewModels;

public class SortCashierPopupViewModel : ViewModelBase
{
    private readonly TransactionManagementTabViewModel _cashierVm;

    public SortCashierPopupViewModel(TransactionManagementTabViewModel cashierVm)
    {
        _cashierVm = cashierVm;
        
        // The commands are built once per instance from the private handlers. Those async methods
        // contain no await, so each runs to completion synchronously when executed.
        this.SortByAmountIncreasingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByAmountIncreasingCommand);
        this.SortByAmountDecreasingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByAmountDecreasingCommand);
        this.SortByDateAscendingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByDateAscendingCommand);
        this.SortByDateDescendingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByDateDescendingCommand);
    }
    
    [Reactive]
    public ReactiveCommand<Popup, Unit> SortByAmountIncreasingCommand { get; set; }
    [Reactive]
    public ReactiveCommand<Popup, Unit> SortByAmountDecreasingCommand { get; set; }
    [Reactive]
    public ReactiveCommand<Popup, Unit> SortByDateAscendingCommand { get; set; }
    [Reactive]
    public ReactiveCommand<Popup, Unit> SortByDateDescendingCommand { get; set; }

    private async Task _sortByAmountIncreasingCommand(Popup window)
    {
        // The Popup passed in must be non-null, since Close is called on it before the sort. The
        // other three handlers follow the same order.
        window.Close();
        _cashierVm.SortCashiers(SortType.AmountIncreasing);
    }

    private async Task _sortByAmountDecreasingCommand(Popup window)
    {
        window.Close();
        _cashierVm.SortCashiers(SortType.AmountDecreasing);
    }

    private async Task _sortByDateAscendingCommand(Popup window)
    {
        window.Close();
        _cashierVm.SortCashiers(SortType.DateAscending);
    }

    private async Task _sortByDateDescendingCommand(Popup window)
    {
        window.Close();
        _cashierVm.SortCashiers(SortType.DateDescending);
    }
}
