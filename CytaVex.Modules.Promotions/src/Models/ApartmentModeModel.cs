/*
 * Holds one mode option for an apartment, pairing its name and dto with a selected flag; the
 * select command flips the flag and has the passed apartment recount its selected modes.
 */
using System.Reactive;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class ApartmentModeModel : ReactiveObject
{
    public string Name { get; set; }
    [Reactive] public bool IsSelected { get; set; }

    [Reactive] public ReactiveCommand<ApartmentModel, Unit> SelectCommand { get; set; }

    public ApartmentModeModel()
    {
        SelectCommand = ReactiveCommand.Create<ApartmentModel>(_select);
    }

    private void _select(ApartmentModel vm)
    {
        IsSelected = !IsSelected;
        vm.ModesSelectionCountChanged();
    }
    public GetModeDto Dto { get; set; }
}
