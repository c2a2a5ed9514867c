/*
 * Runs a modal that picks a second apartment to merge with a given one; the actual merge and
 * cancel work is done by the two callbacks the caller passes in. The constructor copies the floors
 * and locates the current apartment's floor. A subscription on SelectedFloor then rebuilds
 * AvailableApartments each time the user picks a floor. MergeCommand hands SelectedApartment to
 * the merge callback.
 */
using CytaVex.Modules.Promotions.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject
{
    public class MergeApartmentsViewModel : Apps.MVVM.ViewModels.ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Receives the apartment the user picked; this view model never changes the apartments
        /// itself.
        /// </summary>
        private Func<ApartmentModel, Task> MergeAction { get; }
        private Func<Task> CancelAction { get; }

        [Reactive] public ApartmentModel CurrentApartment { get; set; }
        [Reactive] public FloorModel CurrentFloor { get; set; }
        [Reactive] public ObservableCollection<ApartmentModel> CurrentApartments { get; set; }

        [Reactive] public FloorModel SelectedFloor { get; set; }
        [Reactive] public ObservableCollection<FloorModel> Floors { get; set; }

        [Reactive] public ApartmentModel SelectedApartment { get; set; }
        [Reactive] public ObservableCollection<ApartmentModel> AvailableApartments { get; set; }

        public ReactiveCommand<Unit, Unit> CancelCommand => ReactiveCommand.CreateFromTask(async () => await CancelAction.Invoke());
        public ReactiveCommand<Unit, Unit> MergeCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            // With no apartment picked, the command completes without calling the merge callback.
            if (SelectedApartment == null) return;
            await MergeAction.Invoke(SelectedApartment);
        });
        #endregion

        #region Constructor
        public MergeApartmentsViewModel(
            Func<ApartmentModel, Task> mergeAction,
            Func<Task> cancelAction,
            List<FloorModel> floors,
            ApartmentModel currentApartment,
            int currentApartmentIndex)
        {
            MergeAction = mergeAction;
            CancelAction = cancelAction;

            Floors = new ObservableCollection<FloorModel>(floors);

            CurrentApartment = currentApartment;
            // Holds only the apartment being merged, in the same collection type as
            // AvailableApartments.
            CurrentApartments = new ObservableCollection<ApartmentModel>() { CurrentApartment };
            // The floor whose Id equals the apartment's FloorId, or null when no floor in the list
            // matches.
            CurrentFloor = Floors.FirstOrDefault(floor => floor.Id == CurrentApartment.FloorId);

            // WhenAnyValue emits the current value on subscription, so AvailableApartments starts
            // as an empty collection while SelectedFloor is still null.
            this
                .WhenAnyValue(x => x.SelectedFloor)
                .Subscribe(x =>
                {
                    if (SelectedFloor == null)
                    {
                        AvailableApartments = new();
                        return;
                    }

                    // On the apartment's own floor, every other apartment is offered, matched out
                    // by Id rather than by name.
                    if (SelectedFloor.Id == CurrentFloor.Id)
                    {
                        AvailableApartments = new ObservableCollection<ApartmentModel>(SelectedFloor.Apartments.Where(a => a.Id != CurrentApartment.Id));
                        return;
                    }

                    // On another floor, only apartments carrying the same number
                    // (within their floor) as the one being merged are offered.
                    string wanted = NumberWithinItsFloor(currentApartment.Name, CurrentFloor.Name);
                    // Example: current floor "R1" with apartment "R101" gives "01"; on floor "R2",
                    // "R201" gives "01" and is offered, while "R202" is not; a name lacking its
                    // floor's prefix is compared whole.
                    AvailableApartments = new ObservableCollection<ApartmentModel>(
                        SelectedFloor.Apartments.Where(a => NumberWithinItsFloor(a.Name, SelectedFloor.Name) == wanted));
                });
        }

        // Name without its floor prefix; names untouched when not prefixed by the floor.
        private static string NumberWithinItsFloor(string name, string floorName)
            => name.StartsWith(floorName, StringComparison.Ordinal) ? name[floorName.Length..] : name;

        #endregion
    }
}
