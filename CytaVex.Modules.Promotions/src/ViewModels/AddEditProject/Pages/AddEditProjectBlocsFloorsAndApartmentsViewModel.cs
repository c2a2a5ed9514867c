using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DynamicData;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.ScheduleAppartments;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject.Pages;

/// <summary>
/// Backs the blocs page. Blocs never becomes empty through this class: a new project starts with
/// bloc "A", and RemoveBloc refuses to remove the last remaining bloc.
/// </summary>
public class AddEditProjectBlocsFloorsAndApartmentsViewModel : ViewModelBase
{
    
    private readonly IScheduleApartmentAppService _scheduleApartmentAppService;
    private AddEditProjectViewModel _parentVm = null!;
    
    [Reactive] public ObservableCollection<BlocModel> Blocs { get; set; } = null!;
    
    [Reactive] public int SelectedBlocIndex { get; set; }

    public AddEditProjectBlocsFloorsAndApartmentsViewModel(IScheduleApartmentAppService scheduleApartmentAppService, AddEditProjectViewModel parentVm)
    {
        _scheduleApartmentAppService = scheduleApartmentAppService;
        _parentVm = parentVm;
        Blocs = new ObservableCollection<BlocModel>();

        if (!_parentVm.IsEditMode)
            Blocs.Add(new BlocModel(_parentVm, this, "A", 1));
        else
            SetValuesForEdit();
    }

    private void SetValuesForEdit()
    {
        var blocs = _parentVm.ProjectDto.Blocs;
        if (blocs is null)
            return;

        foreach (var bloc in blocs)
            Blocs.Add(new BlocModel(_parentVm, this, bloc));
    }

    public ReactiveCommand<Unit, Unit> AddBlocCommand => ReactiveCommand.Create(() =>
    {
        // "A" is used only when there are no blocs yet. Otherwise the name is the next letter
        // sequence after the last bloc's name.
        var name = "A";
        // Seed the new bloc's floors from the most recent bloc.
        var lastFloors = (Blocs.LastOrDefault()?.Floors
                         ?? new ObservableCollection<FloorModel>()).ToList();
        if(Blocs.Count > 0)
            name = AsciiHelper.IncrementLetterSequence(Blocs.Last().Name);
        
        if(IsAutoFillBetweenBlocsEnabled)
            Blocs.Add(new BlocModel(_parentVm, this, name, lastFloors));
        else
            Blocs.Add(new BlocModel(_parentVm, this, name, 1));
        
        // Selects the new bloc so the view switches to it.
        SelectedBlocIndex = Blocs.Count - 1;
    });
    public bool IsAutoFillEnabled => _parentVm.IsAutoFillEnabled;
    public bool IsAutoFillBetweenBlocsEnabled => _parentVm.IsAutoFillBetweenBlocsEnabled;
    public bool IsEditMode => _parentVm.IsEditMode;

    public async Task RemoveBloc(BlocModel bloc)
    {
        // We can't remove the last remaining bloc
        if (Blocs.Count == 1)
            return;

        // A bloc with any sold or reserved apartment is never deleted; an alert is shown instead
        // of the confirmation.
        if (bloc.Floors.SelectMany(f => f.Apartments).Any(apartment => apartment.Status is Status.Sold or Status.Reserved))
        {
            var alert = new AlertWindowViewModel(LanguageLocalizer.Instance["YouCannotDeleteTheBlocBecauseItHasSoldOrReservedApartments"]);

            var lifetime = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            // Without a classic desktop lifetime there is no owner window, so no alert is shown
            // and the bloc is kept.
            if (lifetime is null)
                return;

            var alertWindow = new AlertWindow
            {
                DataContext = alert
            };

            await alertWindow.ShowDialog(lifetime.MainWindow!);
            return;
        }

        // Removal happens only if the user confirms. The index is adjusted before the removal
        // because IndexOf needs the bloc to still be in Blocs.
        _parentVm.ShowConfirmStatusChangeHelper(() =>
        {
            // Only adjust the selected bloc index IF the deleted bloc is the same one we are currently in view.
            if (SelectedBlocIndex == Blocs.IndexOf(bloc))
                SelectedBlocIndex = (Blocs.IndexOf(bloc) - 1) >= 0 ? (Blocs.IndexOf(bloc) - 1) : 0;

            RemoveAndAdjustBlocsNamingAndIndex(bloc);

            return Task.CompletedTask;
        }, null, "AreYouSureYouWantToDeleteTheBloc");
    }

    /// <summary>
    /// This method is all about removing an unwanted bloc (determined on the previous method call) and updating all
    /// positions of those blocs after this one. So we can have a sequence always from A to Z (example).
    /// </summary>
    private void RemoveAndAdjustBlocsNamingAndIndex(BlocModel bloc)
    {
        string? previousName = bloc.Name;

        // We have to set every bloc that follow this on (after the number of this bloc to be deleted), 
        //    for the one that follows this one.
        //    Ex: A,B,C,D,E,F -> In case D is removed, then E should rename to D, F rename to E etc.
        for (int i = Blocs.IndexOf(bloc) + 1; i < Blocs.Count; i++)
        {
            (Blocs[i].Name, previousName) = (previousName, Blocs[i].Name);
        }

        // Removed after the renaming loop, since the loop's start depends on IndexOf(bloc).
        Blocs.Remove(bloc);
    }
    
    public async Task MergeApartment(ApartmentModel apartment)
    {
        // Find the bloc containing this apartment.
        var bloc = Blocs.FirstOrDefault(bloc => bloc.Id == apartment.BlocId);
        if (bloc is null) return;

        // Find the floor the user clicked from. The merge candidates come from
        // this floor and its adjacent floors (previous + next).
        var currentFloorIndex = bloc.Floors.Select(f => f.Id).ToList().IndexOf(apartment.FloorId);
        // -1 means the apartment's FloorId is not in this bloc, so no merge view is opened.
        if (currentFloorIndex == -1) return;

        // Index of the clicked apartment within its floor's collection.
        var apartmentIndexInFloor = bloc.Floors[currentFloorIndex].Apartments.IndexOf(apartment);

        // Adjacent floors = those whose position is within 1 of the user's
        // floor.
        var adjacentFloors = bloc.Floors
            .Where((_, index) => Math.Abs(index - currentFloorIndex) <= 1)
            .ToList();

        _parentVm.MergeApartmentsVm = new MergeApartmentsViewModel(
            mergeAction: async selectedApartment =>
            {
                await MergeApartmentAction(apartment, selectedApartment);
                // The merge view closes only after the merge has finished.
                _parentVm.IsOpenMergeApartmentsView = false;
            },
            cancelAction: () =>
            {
                _parentVm.IsOpenMergeApartmentsView = false;
                return Task.CompletedTask;
            },
            adjacentFloors,
            apartment,
            apartmentIndexInFloor);

        _parentVm.IsOpenMergeApartmentsView = true;
    }

    private async Task MergeApartmentAction(ApartmentModel currentApartment, ApartmentModel selectedApartment)
    {
        // Adding the sizes
        currentApartment.Size = currentApartment.Size + selectedApartment.Size;

        // Getting priority status level, if any of them selected are sold or reserved, the new cumulated apartment
        // will take this over and must be assigned as sold or reserved
        if (currentApartment.Status is Status.Sold || selectedApartment.Status is Status.Sold)
            currentApartment.Status = Status.Sold;
        else if (currentApartment.Status is Status.Reserved || selectedApartment.Status is Status.Reserved)
            currentApartment.Status = Status.Reserved;

        // The schedule move is queued in PendingActions rather than run here.
        currentApartment.PendingActions.Add(async () =>
        {
            await _scheduleApartmentAppService.MoveAllScheduleApartmentsToAnotherApartment(selectedApartment.Id
            , currentApartment.Id);
        });
        
        var floor =
            Blocs.SelectMany(b => b.Floors)
                .FirstOrDefault(f => f.Apartments.Select(a => a.Id).Contains(selectedApartment.Id));
        
        // If no floor holds the selected apartment, nothing is removed, but the size and status
        // above are already applied.
        floor?.Apartments.Remove(selectedApartment);
    }
}
