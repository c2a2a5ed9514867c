/*
 * Wraps a profession for display by pairing its name with its ProfessionDto. Its commands receive
 * the AddClientViewModel as their parameter and pass this instance back to it to select, edit or
 * delete the profession.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;

namespace CytaVex.Apps.Module.Clients.Models;

public class ProfessionModel : ReactiveObject
{
    public ProfessionModel()
    {
        // Each command delegates to a private handler that calls into the view model passed at
        // execution.
        SelectCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_select);
        EditCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_edit);
        DeleteCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_delete);
    }

    [Reactive] public string Name { get; set; }
    [Reactive] public ProfessionDto Dto { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> SelectCommand { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> EditCommand { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> DeleteCommand { get; set; }


    private async Task _select(AddClientViewModel vm)
    {
        await vm.SelectProfession(this);
    }

    private async Task _edit(AddClientViewModel vm)
    {
        await vm.OpenEditProfessionsViewCommand.Execute(this);
    }

    private async Task _delete(AddClientViewModel vm)
    {
        // Awaiting the observable from Execute subscribes to it, so the view model's delete
        // command actually runs.
        await vm.DeleteProfessionCommand.Execute(this);
    }
}
