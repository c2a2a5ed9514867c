/*
 * Wraps a contact group for display with three commands that each take the AddClientViewModel as
 * parameter and pass this model back to it. Select calls the view model's SelectContactGroup
 * method, while Edit and Delete execute the view model's own commands, so the actual work stays in
 * the view model.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.Models;

public class ContactGroupModel: ReactiveObject
{
    public ContactGroupModel()
    {
        // The commands are created here, and each must be executed with a view model parameter,
        // since each handler dereferences it.
        this.SelectCommand =
            ReactiveCommand.CreateFromTask<AddClientViewModel>(vm => _select(vm));

        this.EditCommand =
            ReactiveCommand.CreateFromTask<AddClientViewModel>(vm => _edit(vm));

        this.DeleteCommand =
            ReactiveCommand.CreateFromTask<AddClientViewModel>(vm => _delete(vm));
    }


    [Reactive]
    public string Name { get; set; }
    [Reactive]
    public GroupDto Dto { get; set; }
    
    [Reactive]
    public ReactiveCommand<AddClientViewModel, Unit> SelectCommand { get; set; }
    
    [Reactive]
    public ReactiveCommand<AddClientViewModel, Unit> EditCommand { get; set; }
    
    [Reactive]
    public ReactiveCommand<AddClientViewModel, Unit> DeleteCommand { get; set; }

    private async Task _select(AddClientViewModel vm)
    {
        await vm.SelectContactGroup(this);
    }
    
    private async Task _edit(AddClientViewModel vm)
    {
        // Awaiting Execute waits for the view model's command to finish before this command
        // completes.
        await vm.OpenEditContactGroupViewCommand.Execute(this);
    }
    
    private async Task _delete(AddClientViewModel vm)
    {
        await vm.DeleteClientGroupCommand.Execute(this);
    }

}
