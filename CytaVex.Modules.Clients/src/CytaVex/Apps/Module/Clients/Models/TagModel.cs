/*
 * Wraps a tag DTO with a display name, brush and selection flag, and exposes select, edit and
 * delete commands that each take the client-editing view model as their parameter. Selecting
 * toggles the flag and then tells the view model. Edit and delete pass this tag on to that view
 * model's own commands.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.Models;

public class TagModel : ReactiveObject
{
    public TagModel()
    {
        SelectCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_select);
        EditCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_edit);
        DeleteCommand = ReactiveCommand.CreateFromTask<AddClientViewModel>(_delete);
        // Gray until a color is assigned.
        Color = new SolidColorBrush(Colors.Gray);
    }

    [Reactive] public string Name { get; set; }
    [Reactive] public SolidColorBrush Color { get; set; }
    [Reactive] public TagDto Dto { get; set; }

    [Reactive] public bool IsSelected { get; set; }

    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> SelectCommand { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> EditCommand { get; set; }
    [Reactive] public ReactiveCommand<AddClientViewModel, Unit> DeleteCommand { get; set; }

    private async Task _select(AddClientViewModel vm)
    {
        // Flipped before the notification so the view model sees the new state.
        IsSelected = !IsSelected;
        await vm.TagsSelectionCountChanged();
    }

    private async Task _edit(AddClientViewModel vm)
    {
        await vm.OpenEditTagViewCommand.Execute(this);
    }

    private async Task _delete(AddClientViewModel vm)
    {
        await vm.DeleteTagCommand.Execute(this);
    }
}
