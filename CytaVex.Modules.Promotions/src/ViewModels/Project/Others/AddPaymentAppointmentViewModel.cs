/*
 * Holds the state of a dialog that adds one scheduled payment to the apartment, parking or local
 * shown by a parent detail view model. Two subscriptions set up in the constructor keep Amount and
 * Percentage in step, where Percentage is a share of the parent's TotalPrice, so editing either
 * one recomputes the other. Saving builds a schedule DTO and model that match the parent's exact
 * runtime type. It passes that model to the parent's SavePaymentAppointment and then asks the
 * parent to close the dialog.
 */
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Projects.ScheduleAppartments.Dtos;
using CytaVex.Projects;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;


namespace CytaVex.Modules.Promotions.ViewModels.Project.Others
{
    public class AddPaymentAppointmentViewModel : ReactiveValidationObject
    {
        private readonly IEntityDetailViewModel _vm;

        /// <summary>
        /// Every PaymentType value, in enum order, feeds the type picker, and StatusTypes does the
        /// same for PaymentStatus.
        /// </summary>
        public ObservableCollection<PaymentType> PaymentTypes { get; } = new ObservableCollection<PaymentType>(Enum.GetValues<PaymentType>());
        public ObservableCollection<PaymentStatus> StatusTypes { get; }
            = new ObservableCollection<PaymentStatus>(Enum.GetValues<PaymentStatus>());

        public AddPaymentAppointmentViewModel(IEntityDetailViewModel vm)
        {
            _vm = vm;
            // These defaults are set before the subscriptions below exist, so setting them
            // triggers no recomputation.
            Status = PaymentStatus.Pending;
            PaymentType = PaymentType.Cash;
            Date = DateTime.Now;
            Amount = 0;
            Percentage = 0;
            // These flags break the feedback loop between the two subscriptions. Each flag marks
            // that the next change of the other property was made by this code, so that change is
            // swallowed instead of recomputing back.
            bool isPercentageJustEdited = false;
            bool isAmountJustEdited = false;

            // Amount is subscribed first; its initial emission runs AdjustPercentage on Amount 0.
            this.WhenAnyValue(x => x.Amount)
                .Subscribe(_ =>
                {
                    if (isAmountJustEdited)
                    {
                        isAmountJustEdited = false;
                        return;
                    }
                    // The flag is raised before AdjustPercentage so that the Percentage handler,
                    // which runs during that assignment, returns without recomputing Amount. It is
                    // cleared again afterwards in case no Percentage change came back.
                    isPercentageJustEdited = true;
                    AdjustPercentage();
                    isPercentageJustEdited = false;
                });

            this.WhenAnyValue(x => x.Percentage)
                .Subscribe(_ =>
                {
                    if (isPercentageJustEdited)
                    {
                        isPercentageJustEdited = false;
                        return;
                    }
                    // This mirrors the Amount handler: it marks the coming Amount change as made
                    // here, so AdjustPercentage is not run back.
                    isAmountJustEdited = true;
                    AdjustAmount();
                    isAmountJustEdited = false;
                });
        }

        private void AdjustAmount()
        {
            // A null Percentage counts as 0. For example, 12.5 percent of a TotalPrice of 200000
            // gives 25000.00, rounded to two decimals.
            Amount = Math.Round((decimal)(Percentage ?? 0) / 100 * _vm.TotalPrice, 2);
        }
        private void AdjustPercentage()
        {
            // A zero total would make the decimal division below throw, so Percentage is left as
            // it is.
            if (_vm.TotalPrice == 0)
            {
                return;
            }
            // A null Amount counts as 0. For example, Amount 50000 of a TotalPrice of 200000 gives
            // 25, and Amount 1 of 3 gives 33.33.
            Percentage = Math.Round((double)((Amount ?? 0) / _vm.TotalPrice * 100), 2);
        }

        #region Properties
        [Reactive]
        public DateTime Date { get; set; }
        [Reactive]
        public decimal? Amount { get; set; }
        [Reactive]
        public double? Percentage { get; set; }
        [Reactive]
        public string ChequeReference { get; set; }
        [Reactive]
        public PaymentType PaymentType { get; set; }
        [Reactive]
        public bool IsPaymentTypeToggleOpen { get; set; }
        [Reactive]
        public PaymentStatus Status { get; set; }
        [Reactive]
        public bool IsStatusToggleOpen { get; set; }

        /// <summary>
        /// Each read of this property builds a new command, and choosing a status also closes its
        /// dropdown.
        /// </summary>
        public ReactiveCommand<PaymentStatus, System.Reactive.Unit> SelectStatusCommand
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

        public ReactiveCommand<PaymentType, System.Reactive.Unit> SelectPaymentTypeCommand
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

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand
        {
            get
            {
                return ReactiveCommand.CreateFromTask(async () =>
                {
                    await Save();
                });
            }
        }
        #endregion
        /// <summary>
        /// Save the payment appointment and close the view.
        /// </summary>
        /// <returns>Threading task.</returns>
        private async Task Save()
        {
            // A zero or negative amount stops the save silently and leaves the dialog open. A null
            // Amount passes this check and is stored as 0 in the DTO.
            if (Amount != null && Amount <= 0)
            {
                return;
            }
            var apartmentModel = await GetEntityModel();
            // The model is null when the parent is none of the three matched view model types, so
            // nothing is saved and the dialog stays open.
            if (apartmentModel == null)
            {
                return;
            }

            await _vm.SavePaymentAppointment(apartmentModel);
            CloseCommand();
        }
        private async Task<IScheduleEntityModel?> GetEntityModel()
        {
            // The cheque reference is kept only for ChequeDeBanque, and text typed under any other
            // type is cleared before it reaches the DTO.
            if (PaymentType != PaymentType.ChequeDeBanque)
            {
                ChequeReference = string.Empty;
            }

            // Determine which child ViewModel type the parent is.
            if (_vm.GetType() == typeof(ApartmentViewModel))
            {
                // The match uses the exact type, so a subclass of these view models falls through
                // to null. Only the apartment DTO sets IsCreate.
                var dto = new ScheduleApartmentDto
                {
                    IsCreate = true,
                    PaymentDate = Date,
                    Amount = Amount ?? 0,
                    Percentage = Percentage ?? 0,
                    PaymentStatus = Status,
                    PaymentType = PaymentType,
                    ChequeReference = ChequeReference
                };
                // A pending payment also copies the amount, date and reference into the Pending
                // fields. PendingAmount takes Amount as it is, without the null-to-zero step.
                if (dto.PaymentStatus == PaymentStatus.Pending)
                {
                    dto.PendingAmount = Amount;
                    dto.PendingPaymentDate = Date;
                    dto.PendingReference = ChequeReference;
                }

                return new ScheduleApartmentModel(_vm, dto);
            }
            else if (_vm.GetType() == typeof(ParkingViewModel))
            {
                var dto = new ScheduleParkingDto
                {
                    PaymentDate = Date,
                    Amount = Amount ?? 0,
                    Percentage = Percentage ?? 0,
                    PaymentStatus = Status,
                    PaymentType = PaymentType,
                    ChequeReference = ChequeReference
                };
                if (dto.PaymentStatus == PaymentStatus.Pending)
                {
                    dto.PendingAmount = Amount;
                    dto.PendingPaymentDate = Date;
                    dto.PendingReference = ChequeReference;
                }

                return new ScheduleParkingModel(_vm, dto);
            }
            else if (_vm.GetType() == typeof(LocalViewModel))
            {
                var dto = new SchedulePremiseDto
                {
                    PaymentDate = Date,
                    Amount = Amount ?? 0,
                    Percentage = Percentage ?? 0,
                    PaymentStatus = Status,
                    PaymentType = PaymentType,
                    ChequeReference = ChequeReference
                };
                if (dto.PaymentStatus == PaymentStatus.Pending)
                {
                    dto.PendingAmount = Amount;
                    dto.PendingPaymentDate = Date;
                    dto.PendingReference = ChequeReference;
                }

                return new ScheduleLocalModel(_vm, dto);
            }
            return null;
        }
        public void CloseCommand()
        {
            // The call is null-conditional, so with no parent it does nothing.
            _vm?.CloseAddMorePaymentAppointment();
        }
    }
}
