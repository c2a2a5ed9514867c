/*
 * Exposes two commands for a sort popup. Each one closes the popup passed as its parameter and
 * then asks the parent client list view model to sort its clients by name, one ascending and one
 * descending.
 */
using Avalonia.Controls.Primitives;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.Module.Clients.ViewModels;
using cytaVex.Clients;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Completion;
using ReactiveUI.Validation.Helpers;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace cytaVex.apps.Module.Clients.ViewModels;

public class SortClientPopupViewModel : ViewModelBase
{
    private readonly ClientListViewModel _clientVm;

    [Reactive]
    public ReactiveCommand<Popup, Unit> SortByNameAscendingCommand { get; set; }

    [Reactive]
    public ReactiveCommand<Popup, Unit> SortByNameDescendingCommand { get; set; }

    public SortClientPopupViewModel(ClientListViewModel clientVm)
    {
        _clientVm = clientVm;

        SortByNameAscendingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByNameAscendingCommand);

        SortByNameDescendingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByNameDescendingCommand);
    }

    /// <summary>
    /// Close is called with no null check, so the command parameter must be a popup. The popup
    /// closes before the sort request goes to the parent.
    /// </summary>
    async Task _sortByNameAscendingCommand(Popup window)
    {
        window.Close();

        _clientVm.SortClients(Models.SortType.NameAscending);
    }

    async Task _sortByNameDescendingCommand(Popup window)
    {
        window.Close();

        _clientVm.SortClients(Models.SortType.NameDescending);
    }
}
