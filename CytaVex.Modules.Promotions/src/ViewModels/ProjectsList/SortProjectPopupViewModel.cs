/*
 * Turns a sort choice made in a popup into a re-sort of the project list. Each of the six commands
 * takes the open Popup as its parameter, closes it, then asks the ProjectListViewModel given to
 * the constructor to sort by one fixed SortType. No state is kept here besides that shared list
 * view model, so every command sorts the same list.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.Views.ProjectsList;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Threading.Tasks;

namespace CytaVex.Modules.Promotions.ViewModels.ProjectsList;

public class SortProjectPopupViewModel : ViewModelBase
{

    /// <summary>
    /// Shared list that every command re-sorts; it is set once in the constructor and never
    /// replaced.
    /// </summary>
    private readonly ProjectListViewModel _projectVm;

    /// <summary>
    /// Each command expects the Popup to close as its parameter; a null parameter fails at Close
    /// before any sort runs.
    /// </summary>
    [Reactive] public ReactiveCommand<Popup, Unit> SortByNameAscendingCommand { get; set; }
    [Reactive] public ReactiveCommand<Popup, Unit> SortByNameDescendingCommand { get; set; }
    [Reactive] public ReactiveCommand<Popup, Unit> SortByNumberOfBlocsIncreasingCommand { get; set; }
    [Reactive] public ReactiveCommand<Popup, Unit> SortByNumberOfBlocsDecreasingCommand { get; set; }
    [Reactive] public ReactiveCommand<Popup, Unit> SortByTotalAmountIncreasingCommand { get; set; }
    [Reactive] public ReactiveCommand<Popup, Unit> SortByTotalAmountDecreasingCommand { get; set; }



    public SortProjectPopupViewModel(
        ProjectListViewModel projectVm
    )
    {
        _projectVm = projectVm;

        // CreateFromTask wraps each handler; the handlers contain no await, so closing and sorting
        // both finish synchronously when the command executes.
        SortByNameAscendingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByNameAscendingCommand);
        SortByNameDescendingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByNameDescendingCommand);
        SortByNumberOfBlocsIncreasingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByNumberOfBlocsIncreasingCommand);
        SortByNumberOfBlocsDecreasingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByNumberOfBlocsDecreasingCommand);
        SortByTotalAmountIncreasingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByTotalAmountIncreasingCommand);
        SortByTotalAmountDecreasingCommand = ReactiveCommand.CreateFromTask<Popup>(_sortByTotalAmountDecreasingCommand);
    }

    private async Task _sortByNameAscendingCommand(Popup window)
    {
        // Closing first means the popup is already gone even if the sort that follows throws.
        window.Close();
        _projectVm.SortProjects(SortType.NameAscending);
    }

    private async Task _sortByNameDescendingCommand(Popup window)
    {

        window.Close();
        _projectVm.SortProjects(SortType.NameDescending);
    }

    private async Task _sortByNumberOfBlocsIncreasingCommand(Popup window)
    {

        window.Close();
        _projectVm.SortProjects(SortType.NumberOfBlocsIncreasing);
    }

    private async Task _sortByNumberOfBlocsDecreasingCommand(Popup window)
    {

        window.Close();
        _projectVm.SortProjects(SortType.NumberOfBlocsDecreasing);
    }
    private async Task _sortByTotalAmountIncreasingCommand(Popup window)
    {

        window.Close();
        _projectVm.SortProjects(SortType.TotalAmountIncreasing);
    }
    private async Task _sortByTotalAmountDecreasingCommand(Popup window)
    {

        window.Close();
        _projectVm.SortProjects(SortType.TotalAmountDecreasing);
    }

}
