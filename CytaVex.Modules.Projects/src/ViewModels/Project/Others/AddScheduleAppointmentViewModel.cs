/*
 * View model for a form that adds one scheduled payment to the entity held by the parent detail
 * view model. Amount and Percentage are kept in step against the parent's TotalPrice by two
 * subscriptions set up in the constructor, which share local flags so that a computed value does
 * not feed back into the field that caused it. Save builds a model matching the parent's concrete
 * type, hands it to the parent's SaveScheduleAppointment and then asks the parent to close the
 * form. The two selection commands set a value and close its dropdown toggle.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Fody.Helpers;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using cytaVex.apps.MVVM.Models.Interfaces;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.Enums;
using cytaVex.Projects;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;
using cytaVex.Projects.ScheduleAppartments.Dtos;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Modules.Projects.Models;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Parkings;
using cytaVex.Projects.Premises.Dtos;
namespace cytaVex.Modules.Projects.ViewModels.Project.Others
{
    public class AddScheduleAppointmentViewModel : ReactiveValidationObject
    {
        #region Props

        /// <summary>
        /// Parent view model: it supplies TotalPrice for the amount/percentage conversion and
        /// receives both the save and the close request.
        /// </summary>
        private readonly IEntityDetailViewModel _vm;
        public ObservableCollection<PaymentType> PaymentTypes { get; } = new ObservableCollection<PaymentType>(Enum.GetValues<PaymentType>());
        public ObservableCollection<PaymentStatus> StatusTypes { get; } = new ObservableCollection<PaymentStatus>(Enum.GetValues<PaymentStatus>());

        [Reactive]
        public DateTime Date { get; set; }

        [Reactive]
        public decimal? Amount { get; set; }

        [Reactive]
        public double? Percentage { get; set; }

        [Reactive]
        public string? ChequeReference { get; set; }

        [Reactive]
        public PaymentType PaymentType { get; set; }

        [Reactive]
        public bool IsPaymentTypeToggleOpen { get; set; }

        [Reactive]
        public PaymentStatus Status { get; set; }

        [Reactive]
        public bool IsStatusToggleOpen { get; set; }

        /// <summary>
        /// Each read of this property builds a new command; running it sets the status and closes
        /// the status dropdown.
        /// </summary>
        public ReactiveCommand<PaymentStatus, Unit> SelectStatusCommand
        {
            get
            {
                return ReactiveCommand.Create((PaymentStatus status) =>
                {
                    Status = status;
                    IsStatusToggleOpen = false;
                });
            }
        }

        public ReactiveCommand<PaymentType, Unit> SelectPaymentTypeCommand
        {
            get
            {
                return ReactiveCommand.Create((PaymentType status) =>
                {
                    PaymentType = status;
                    IsPaymentTypeToggleOpen = false;
                });
            }
        }

        /// <summary>
        /// Wraps Save, so the command finishes only after saving and closing are done or skipped.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveCommand
        {
            get
            {
                return ReactiveCommand.CreateFromTask(async () =>
                {
                    await Save();
                });
            }
        }

        #endregion Props

        #region Handler

        public AddScheduleAppointmentViewModel(IEntityDetailViewModel vm)
        {
            _vm = vm;

            // Set default values here
            Status = PaymentStatus.Due;
            PaymentType = PaymentType.Card;
            Date = DateTime.Now;
            Amount = 0;
            Percentage = 0;

            // Both lambdas below capture these locals. Setting one flag before a computed write
            // tells the other subscription to skip its recalculation once and reset the flag.
            bool isPercentageJustEdited = false;
            bool isAmountJustEdited = false;


            // Subscribe to Amount changes
            this.WhenAnyValue(x => x.Amount)
                .Subscribe(_ =>
                {
                    // WhenAnyValue fires once on subscribe with the current value, so at
                    // construction this runs AdjustPercentage on Amount 0.
                    if (isAmountJustEdited)
                    {
                        isAmountJustEdited = false; // Reset the flag
                        return;
                    }

                    // AdjustPercentage writes Percentage, which fires the Percentage subscription;
                    // that subscription sees this flag, clears it and returns instead of
                    // recomputing Amount.
                    isPercentageJustEdited = true; // Prevent Percentage from updating Amount again
                    AdjustPercentage();
                    // Cleared here as well, because no Percentage notification arrives when
                    // TotalPrice is zero or the computed value equals the current one.
                    isPercentageJustEdited = false;
                });

            // Subscribe to Percentage changes
            this.WhenAnyValue(x => x.Percentage)
                .Subscribe(_ =>
                {
                    if (isPercentageJustEdited)
                    {
                        isPercentageJustEdited = false; // Reset the flag
                        return;
                    }

                    // The same guard in the other direction: the Amount written by AdjustAmount is
                    // not turned back into a Percentage.
                    isAmountJustEdited = true; // Prevent Amount from updating Percentage again
                    AdjustAmount();
                    isAmountJustEdited = false;
                });
        }

        private void AdjustAmount()
        {
            // A null Percentage counts as 0, and the result is rounded to two decimals; e.g.
            // Percentage 10 with TotalPrice 200000 gives 10/100*200000 = 20000.00.
            Amount = Math.Round((decimal)(Percentage ?? 0) / 100 * _vm.TotalPrice, 2);
        }

        private void AdjustPercentage()
        {
            // Skipped so a zero total does not divide by zero; Percentage then keeps its previous
            // value.
            if (_vm.TotalPrice == decimal.Zero)
                return;

            // E.g. Amount 15000 with TotalPrice 200000 gives 15000/200000*100 = 7.5.
            Percentage = Math.Round((double)((Amount ?? 0) / _vm.TotalPrice * 100), 2);
        }

        #endregion Handler

        async Task Save()
        {
            // A zero or negative amount ends here, with nothing saved and the form left open.
            if (Amount <= decimal.Zero)
                return;

            var model = await GetEntityModel();

            // Null means the parent is not one of the three supported view model types.
            if (model is null)
                return;

            await _vm.SaveScheduleAppointment(model, true, true);
            CloseCommand();
        }

        async Task<IScheduleEntityModel?> GetEntityModel()
        {
            // Any reference typed while another payment type was selected is dropped, so the DTO
            // carries an empty string.
            if (PaymentType != PaymentType.Cheque)
            {
                ChequeReference = string.Empty;
            }

            // Exact type comparison, so a subclass of these view models matches none of the
            // branches. Only the apartment DTO sets IsCreate.
            if (_vm.GetType() == typeof(ApartmentViewModel))
                return new ScheduleApartmentModel(_vm, new ScheduleApartmentDto
                {
                    IsCreate = true,
                    PaymentDate = Date,
                    Amount = Amount ?? 0,
                    Percentage = Percentage ?? 0,
                    PaymentStatus = Status,
                    PaymentType = PaymentType,
                    ChequeReference = ChequeReference,
                });


            if (_vm.GetType() == typeof(ParkingViewModel))
                return new ScheduleParkingModel(_vm, new ScheduleParkingDto
                {
                    PaymentDate = Date,
                    Amount = Amount ?? 0,
                    Percentage = Percentage ?? 0,
                    PaymentStatus = Status,
                    PaymentType = PaymentType,
                    ChequeReference = ChequeReference
                });

            if (_vm.GetType() == typeof(LocalViewModel))
                return new ScheduleLocalModel(_vm, new SchedulePremiseDto
                {
                    PaymentDate = Date,
                    Amount = Amount ?? 0,
                    Percentage = Percentage ?? 0,
                    PaymentStatus = Status,
                    PaymentType = PaymentType,
                    ChequeReference = ChequeReference
                });


            // Reached for any other parent type; Save then returns without saving or closing.
            return null;
        }

        #region Actions

        public void CloseCommand()
        {
            // Also called by Save after a successful save.
            _vm?.CloseAddMoreScheduleAppointment();
        }

        #endregion Actions

    }
}
