/*
 * Holds one bloc of the add/edit project screen as a collection of FloorModel items, built from a
 * name and floor count, from a GetBlocDto, or from the floors of another bloc. Its commands add
 * floors, rename or remove the bloc, and floors are removed through RemoveFloor, with dialogs and
 * bloc removal passed to the two parent view models held in fields. Removing a floor goes through
 * a confirmation, then renumbers every later floor and its apartments so names stay consecutive.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;

using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using System.Threading.Tasks;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;

namespace CytaVex.Modules.Promotions.Models;

public class BlocModel : ReactiveObject
{
    private AddEditProjectViewModel _masterParentVm;
    private AddEditProjectBlocsFloorsAndApartmentsViewModel _parentVm;
    private Guid _id;
    /// <summary>
    /// Both flags are read from the parent view model on each access rather than stored here.
    /// </summary>
    public bool IsAutoFillEnabled => _parentVm.IsAutoFillEnabled;
	public bool IsEditMode => _parentVm.IsEditMode;


	public BlocModel(AddEditProjectViewModel masterParentVm, AddEditProjectBlocsFloorsAndApartmentsViewModel parentVm, string name, int floorsCount)
    {
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
		Name = name;
        Floors = new ObservableCollection<FloorModel>();
        // Floors are named from "1" up to floorsCount; for example, 3 gives "1", "2" and "3".
        for (int i = 0; i < floorsCount; i++)
        {
            Floors.Add(
                new FloorModel(_masterParentVm, this,
                    $"{i + 1}", 1));
        }
    }

    public BlocModel(AddEditProjectViewModel masterParentVm, AddEditProjectBlocsFloorsAndApartmentsViewModel parentVm, GetBlocDto blocDto)
    {
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
		Id = blocDto.Id;
        Name = blocDto.Name;
        Floors = new ObservableCollection<FloorModel>();
        if (blocDto.Floors != null)
        {
            foreach (var floor in blocDto.Floors)
            {
                Floors.Add(new FloorModel(masterParentVm, this, floor));
            }
        }
    }

    /// <summary>
    /// Builds the bloc from a DTO with no parent view models; its floors use the FloorModel
    /// overload that takes no master view model.
    /// </summary>
    public BlocModel(GetBlocDto blocDto)
    {
        Id = blocDto.Id;
        Name = blocDto.Name;
        Floors = new ObservableCollection<FloorModel>();
        if (blocDto.Floors != null)
        {
            foreach (var floor in blocDto.Floors)
            {
                Floors.Add(new FloorModel(this, floor));
            }
        }
    }
    public BlocModel(AddEditProjectViewModel masterParentVm, AddEditProjectBlocsFloorsAndApartmentsViewModel parentVm, string name,
        List<FloorModel> floors)
    {
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
        Name = name;
        Floors = new ObservableCollection<FloorModel>();
        // Floors are renumbered from "1" by position, whatever the source names are, and each gets
        // a list copy of the source floor's apartments made by ToList.
        for (int i = 0; i < floors.Count; i++)
        {
            Floors.Add(
                new FloorModel(masterParentVm, this,
                    $"{i + 1}", floors[i].Apartments.ToList()));
        }
    }

    public Guid Id
    {
        // On the first read of an empty id, generates a Guid and stores it, so later reads return
        // the same value until it is set.
        get => _id == Guid.Empty ? _id = Guid.NewGuid() : _id;
        set => _id = value;
    }
    [Reactive] public string Name { get; set; }
    [Reactive] public ObservableCollection<FloorModel> Floors { get; set; }

    /// <summary>
    /// These command properties are expression-bodied, so each read creates a new ReactiveCommand
    /// instance.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RemoveBlocCommand =>
        ReactiveCommand.CreateFromTask(async () => { await _parentVm.RemoveBloc(this); });

    public ReactiveCommand<Unit, Unit> RenameBlocCommand =>
        ReactiveCommand.Create(() =>
        {
            // The call is null-conditional: with no master view model, the rename dialog is not
            // opened and Name stays as it is.
            _masterParentVm?.OpenRenameUnit("RenameBloc", Name, (renamed) =>
			{
				Name = renamed;
			});
        });

    [Reactive] public int SelectedFloorIndex { get; set; }

    public ReactiveCommand<Unit, Unit> AddFloorCommand => ReactiveCommand.Create(() =>
    {
        var newFloorName = "1";
        var apartments = (Floors.LastOrDefault()?.Apartments ?? new ObservableCollection<ApartmentModel>()).ToList();

        // Scans back from the last floor to the first numeric name, so floors "1", "2" and "Roof"
        // give "3"; if no name is numeric, the new floor is "1".
        for (int i = Floors.Count - 1; i >= 0; i--)
        {
            if (int.TryParse(Floors[i].Name, out int num))
            {
                newFloorName = (num + 1).ToString();
                break;
            }
        }

        // With auto-fill on, the new floor starts from the last floor's apartments; otherwise it
        // uses the overload that takes 1.
        if(IsAutoFillEnabled)
            Floors.Add(new FloorModel(_masterParentVm, this, newFloorName, apartments));
        else
            Floors.Add(new FloorModel(_masterParentVm, this, newFloorName, 1));
        // Selects the new floor, which is last in Floors.
        SelectedFloorIndex = Floors.Count - 1;
    });

    public async Task RemoveFloor(FloorModel floor)
    {
        // The last remaining floor is never removed.
        if (Floors.Count == 1) { return; }

        if (floor.Apartments.Any(apartment => apartment.Status is Status.Reserved or Status.Sold))
        {
            var alertWindowModalViewModel =
                new CytaVex.Apps.MVVM.Controls.ViewModels.AlertWindowViewModel(LanguageLocalizer.Instance[
                    "YouCannotDeleteTheFloorBecauseItHasSoldOrReservedApartments"]);
            // The alert is shown only under a classic desktop lifetime; in either case the floor
            // is kept.
            if (Avalonia.Application.Current.ApplicationLifetime is
                IClassicDesktopStyleApplicationLifetime desktop)
            {
                var dialog = new AlertWindow();

                dialog.DataContext = alertWindowModalViewModel;

                await dialog.ShowDialog(desktop.MainWindow);
            }
            return;
        }
        _masterParentVm.ShowConfirmStatusChangeHelper(() =>
        {
            // Runs before the removal, so indexes still refer to the current list: removing the
            // selected floor at index 2 selects index 1, and index 0 stays 0.
            if (SelectedFloorIndex == Floors.IndexOf(floor))
            {
                SelectedFloorIndex = Floors.IndexOf(floor) - 1 >= 0 ? Floors.IndexOf(floor) - 1 : 0;
            }

            RemoveAndAdjustFloorsNamingAndIndex(floor);
            return Task.CompletedTask;
        }, null, "AreYouSureYouWantToDeleteTheFloor");
    }

    // This method will remove a floor in that bloc and adjust the names
    // of the floors that are after that one because the numbering changed
    // and also for that, we need to adjust the apartment names because they
    // use the floor based on their names
    private void RemoveAndAdjustFloorsNamingAndIndex(FloorModel floor)
    {
        // Implemented for taking actual Floors, because apartments of floor1 will need to have the floor2 floor name, floor2 need to have floor3 and so on
        // therefore we take actual along process and change them
        string actualFloorName = floor.Name;
        // Example: with floors "1" to "4", removing "2" renames "3" to "2" and "4" to "3"; the
        // names are reassigned before the floor is removed.
        for (int i = Floors.IndexOf(floor) + 1; i < Floors.Count; i++)
        {
            string clone = Floors[i].Name;
            Floors[i].Name = actualFloorName;
            for (int j = 0; j < Floors[i].Apartments.Count; j++)
            {
                // An apartment name is the floor name plus its two-digit 1-based position, so the
                // third apartment on floor "2" becomes "203".
                Floors[i].Apartments[j].Name =
                    $"{actualFloorName}{j + 1:D2}";
            }

            actualFloorName = clone;
        }

        Floors.Remove(floor);
    }
}
