/*
 * Holds one floor of a bloc and owns its ApartmentModel list. Floor removal goes to the parent
 * bloc, while renaming and confirmation prompts go to the project-level view-model. The
 * constructors build apartments from copied models, from a blank count or from a GetFloorDto;
 * generated names join the floor name with a two-digit, 1-based number. Adding an apartment picks
 * the next free number and, with auto-fill on, copies settings from an apartment at the same
 * position. Removal refuses the floor's last apartment and any reserved or sold one, and otherwise
 * shifts later names and indices down so numbering stays contiguous.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Dtos;
using ReactiveUI;
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class FloorModel : ReactiveObject
{
    /// <summary>
    /// Stays null when built by the constructor that takes only the bloc and a DTO;
    /// RenameFloorCommand then does nothing.
    /// </summary>
    private AddEditProjectViewModel? _masterParentVm;
    private BlocModel _parentVm;
    private Guid _id;


    public FloorModel(AddEditProjectViewModel? masterParentVm, BlocModel parentVm, string name, List<ApartmentModel> apartments)
    {
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
        Name = name;
        Apartments = new ObservableCollection<ApartmentModel>();
        for (int i = 0; i < apartments.Count; i++)
        {
            // Name must already be set because it prefixes each generated name: floor "A" at index
            // 0 gives "A01". Only the other properties are copied from the source model, not its
            // name.
            var apt = new ApartmentModel(_masterParentVm, this, $"{Name}{i + 1:D2}", i);
            
            apt.IsCurrentlyPopulating = true;
            apt.Size = apartments[i].Size;
            apt.Price = apartments[i].Price;
            apt.SelectedTypeIndex = apartments[i].SelectedTypeIndex;
            apt.SelectedFacadeIndex = apartments[i].SelectedFacadeIndex;
            apt.SelectedModesCount = apartments[i].SelectedModesCount;
            apt.Modes = apartments[i].Modes;
            apt.ModesSelectionCountChanged();
            apt.IsCurrentlyPopulating = false;
            
            Apartments.Add(apt);
        }
    }

    public FloorModel(AddEditProjectViewModel? masterParentVm, BlocModel parentVm, string name, int apartmentsCount)
    {
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
        Name = name;
        Apartments = new ObservableCollection<ApartmentModel>();

        for (int i = 0; i < apartmentsCount; i++)
        {
            Apartments.Add(new ApartmentModel(_masterParentVm, this, $"{Name}{i + 1:D2}", i));
        }
    }

    public FloorModel(AddEditProjectViewModel? masterParentVm, BlocModel parentVm, GetFloorDto floorDto)
    {
        _masterParentVm = masterParentVm;
        _parentVm = parentVm;
        Id = floorDto.Id;
        Name = floorDto.Name;
        Apartments = new ObservableCollection<ApartmentModel>();
        
        if (floorDto.Apartments != null)
        {
            for (var index = 0; index < floorDto.Apartments.Count; index++)
            {                
                Apartments.Add( new ApartmentModel(masterParentVm, this, floorDto.Apartments[index], index));
            }
        }
    }

    /// <summary>
    /// Leaves the project-level view-model unset and uses the ApartmentModel constructor that takes
    /// no such view-model.
    /// </summary>
    public FloorModel(BlocModel parentVm, GetFloorDto floorDto)
    {
        _parentVm = parentVm;
        Id = floorDto.Id;
        Name = floorDto.Name;
        Apartments = new ObservableCollection<ApartmentModel>();
        
        if (floorDto.Apartments != null)
        {
            for (var index = 0; index < floorDto.Apartments.Count; index++)
            {                
                Apartments.Add( new ApartmentModel(this, floorDto.Apartments[index], index));
            }
        }
    }

    public bool IsAutoFillEnabled => _parentVm.IsAutoFillEnabled;
    public bool IsEditMode => _parentVm.IsEditMode;
    public Guid BlocId => _parentVm.Id;

    public Guid Id
    {
        // An empty id is replaced by a new Guid on first read and stored, so later reads return
        // the same value.
        get => _id == Guid.Empty ? _id = Guid.NewGuid() : _id;
        set => _id = value;
    }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public ObservableCollection<ApartmentModel> Apartments { get; set; }
    
    /// <summary>
    /// Expression-bodied, so each read of this property builds a new command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RemoveFloorCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        await _parentVm.RemoveFloor(this);
    });

    public ReactiveCommand<Unit, Unit> RenameFloorCommand => ReactiveCommand.Create((() =>
    {
        _masterParentVm?.OpenRenameUnit("RenameFloor", Name,  (renamed) =>
        {
            Name = renamed;
        });
    }));


    [Reactive]
    public int SelectedApartmentIndex { get; set; }

    public ReactiveCommand<Unit, Unit> AddApartmentCommand => ReactiveCommand.Create((() =>
    {
        // Takes the highest numeric suffix after the floor name and ignores names that don't
        // parse: with A01 and A03 the new name is "A04"; with no match it starts from 0 and gives
        // "A01".
        var baseNumber = Apartments
            .Where(a => a.Name.StartsWith(Name) && int.TryParse(a.Name.AsSpan(Name.Length), out _))
            .Select(a => int.Parse(a.Name.Substring(Name.Length)))
            .DefaultIfEmpty(0).Max();
        var name = $"{Name}{(baseNumber + 1):D2}";

        // Same bloc & same apartment index
        var myIndexInFloor = Apartments.Count;
        // Looks for an apartment in this bloc whose MyIndexInFloorsCount equals the position the
        // new one will take, which is this floor's current count.
        var refApt = _parentVm.Floors
            .SelectMany(f => f.Apartments)
            .OrderByDescending(a => a.MyIndexInFloorsCount)
            .FirstOrDefault(a => a.MyIndexInFloorsCount == myIndexInFloor);

        // Other blocs & same apartment index
        if (refApt == null)
        {
            // Falls back to the other blocs of the project, stopping at the first bloc that has an
            // apartment at that position.
            foreach (var blocVm in _masterParentVm!.BlocsFloorsAndApartmentsPageVm!.Blocs)
            {
                if (blocVm != _parentVm)
                {
                    refApt = blocVm.Floors
                        .SelectMany(f => f.Apartments)
                        .OrderByDescending(a => a.MyIndexInFloorsCount)
                        .FirstOrDefault(a => a.MyIndexInFloorsCount == myIndexInFloor);
                    if (refApt != null)
                        break;
                }
            }
        }

        // Settings are copied only when a reference was found and the bloc has auto-fill on;
        // otherwise a blank apartment is added.
        if (refApt != null && IsAutoFillEnabled)
        {
            var apt = new ApartmentModel(_masterParentVm, this, name, Apartments.Count);
            apt.IsCurrentlyPopulating = true;
            apt.Size = refApt.Size;
            apt.Price = refApt.Price;
            apt.SelectedTypeIndex = refApt.SelectedTypeIndex;
            apt.SelectedFacadeIndex = refApt.SelectedFacadeIndex;
            apt.SelectedModesCount = refApt.SelectedModesCount;
            apt.Modes = refApt.Modes; 
            apt.ModesSelectionCountChanged();
            apt.IsCurrentlyPopulating = false;
            Apartments.Add(apt);
        }
        else
        {
            Apartments.Add(new ApartmentModel(_masterParentVm, this, name, Apartments.Count));
        }
        // Selects the apartment just added.
        SelectedApartmentIndex = Apartments.Count - 1;
    }));

    public async Task RemoveApartment(ApartmentModel apartment)
    {
        // A floor keeps at least one apartment; the request is ignored silently.
        if(Apartments.Count == 1)
            return;
        
        if (apartment.Status is Status.Reserved or Status.Sold)
        {
            var alertWindowVm = new AlertWindowViewModel(LanguageLocalizer.Instance["YouCannotDeleteSoldOrReservedApartmentPleaseCancelItInOrderToDeleteIt"]);
            // The alert is shown only under a classic desktop lifetime; otherwise the method
            // returns without showing anything.
            if (Application.Current!.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;
            var window = new AlertWindow { DataContext = alertWindowVm };
            await window.ShowDialog(lifetime.MainWindow!);
            return;
        }
        
        // The removal runs only if the user confirms, inside the callback given to the helper
        // along with the prompt's localization key.
        _masterParentVm!.ShowConfirmStatusChangeHelper(() =>
        {
            // If the removed apartment is selected, selection moves to the one before it, or stays
            // at 0 for the first: removing selected index 2 selects 1.
            if (SelectedApartmentIndex == Apartments.IndexOf(apartment))
                SelectedApartmentIndex = Apartments.IndexOf(apartment) - 1 >= 0 ? Apartments.IndexOf(apartment) - 1 : 0;
            RemoveAndAdjustApartmentsNamingAndIndex(apartment);
            return Task.CompletedTask;
        }, null, "AreYouSureYouWantToDeleteTheApartment");
    }

    private void RemoveAndAdjustApartmentsNamingAndIndex(ApartmentModel apartment)
    {
        var previousName = apartment.Name;
        var previousIndex = apartment.MyIndexInFloorsCount;
        // Each later apartment takes the name and index of the one before it, which keeps
        // numbering contiguous. Removing A02 from A01, A02, A03 renames A03 to "A02" with index 1.
        // The removal comes last because the loop's start uses the apartment's current position.
        for (var i = Apartments.IndexOf(apartment) + 1; i < Apartments.Count; i++)
        {
            Apartments[i].IsCurrentlyPopulating = true;
            var currentName = Apartments[i].Name;
            var currentIndex = Apartments[i].MyIndexInFloorsCount;
            Apartments[i].Name = previousName;
            Apartments[i].MyIndexInFloorsCount = previousIndex;
            previousName = currentName;
            previousIndex = currentIndex;
            Apartments[i].IsCurrentlyPopulating = false;
        }
        Apartments.Remove(apartment);
    }
}
