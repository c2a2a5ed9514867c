/*
 * Wraps a client group for display by pairing its name with its GroupDto. Its three commands take
 * the AddClientViewModel as parameter and hand this instance back to it for selection, editing or
 * deletion.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using cytaVex.apps.Module.Clients.ViewModels;
using cytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;

namespace cytaVex.apps.Module.Clients.Models;

public class ContactGroupModel : ReactiveObject
{
    public ContactGroupModel()
    {
        // Each command forwards to a private handler that calls the view model's own method or
        // command.
        SelectCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_select);
        EditCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_edit);
        DeleteCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_delete);
    }

    [Reactive] public string Name { get; set; }
    [Reactive] public GroupDto Dto { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> SelectCommand { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> EditCommand { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> DeleteCommand { get; set; }


    private async Task _select(AddClientViewModel vm)
    {
        await vm.SelectContactGroup(this);
    }

    private async Task _edit(AddClientViewModel vm)
    {
        // Awaiting the observable from Execute subscribes to it, which is what runs the view
        // model's command.
        await vm.OpenEditContactGroupViewCommand.Execute(this);
    }

    private async Task _delete(AddClientViewModel vm)
    {
        await vm.DeleteClientGroupCommand.Execute(this);
    }
}
