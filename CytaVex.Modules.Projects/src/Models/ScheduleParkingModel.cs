/*
 * Holds one editable parking payment schedule row and keeps its amount and percentage consistent
 * with the owning view model's TotalPrice. The constructor copies date, amount, percentage, status
 * and payment type from a ScheduleParkingDto, then wires reactive subscriptions. Any change to
 * amount or status asks the view model to recompute the total payment, and a change of the view
 * model's TotalPaymentAmount recomputes this row's percentage. Deleting, saving and status
 * confirmation are delegated to the view model, and saving first writes the edited fields back
 * into the DTO.
 */
using cytaVex.apps.MVVM.Models.Interfaces;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.apps.MVVM.Services.Statistics;
using cytaVex.Enums;
using cytaVex.Projects;
using cytaVex.Projects.Parkings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;

namespace cytaVex.Modules.Projects.Models
{
    public class ScheduleParkingModel : ReactiveObject, IScheduleEntityModel
    {
        /// <summary>
        /// Owning detail view model. It supplies TotalPrice, TotalPaymentAmount and ProjectId, and
        /// it performs save, delete and status confirmation.
        /// </summary>
        IEntityDetailViewModel _vm;
        /// <summary>
        /// Set when a status change is requested and consumed by the next successful save, which
        /// then publishes a statistics event for the project.
        /// </summary>
        private bool _isStatusChanged = false;

        /// <summary>
        /// Option lists filled with every value of each enum.
        /// </summary>
        public ObservableCollection<PaymentType> PaymentTypes { get; } =
    new ObservableCollection<PaymentType>((PaymentType[])Enum.GetValues(typeof(PaymentType)));

        public ObservableCollection<PaymentStatus> StatusTypes { get; } =
          new ObservableCollection<PaymentStatus>((PaymentStatus[])Enum.GetValues(typeof(PaymentStatus)));

        public ScheduleParkingModel(IEntityDetailViewModel vm, ScheduleParkingDto dto)
        {
            _vm = vm;
            Date = dto.PaymentDate;
            // Decimal rounding defaults to round-half-to-even, so 12.345 loads as 12.34.
            Amount = Math.Round(dto.Amount, 2);
            Percentage = Math.Round(dto.Percentage, 2);
            Status = dto.PaymentStatus;
            PaymentType = dto.PaymentType;
            Dto = dto;
            // WhenAnyValue emits the current values on subscribe, so the total is recomputed once
            // at construction and again after every amount or status change.
            this.WhenAnyValue(x => x.Amount, x => x.Status).Subscribe(async _ =>
            {
                await _vm.SetTotalPayment(false);
            });
            // These flags are shared by the closures below and break the amount/percentage
            // feedback loop. Each adjustment marks the other direction as just edited, so the
            // resulting notification is swallowed instead of recomputing back.
            bool isPercentageJustEdited = false;
            bool isAmountJustEdited = false;
            this.WhenAnyValue(x => x.Amount).Subscribe(_ =>
            {
                if (isAmountJustEdited)
                {
                    isAmountJustEdited = false;
                    return;
                }
                isPercentageJustEdited = true;
                AdjustPercentage();
                // The flag is reset even when the recomputed percentage equals the old one and no
                // notification fired, so the next real percentage edit is not ignored.
                isPercentageJustEdited = false;
            });
            // The first percentage is the one just recomputed from the row's amount, so it is
            // skipped rather than allowed to round the amount back.
            this.WhenAnyValue(x => x.Percentage).Skip(1).Subscribe(_ =>
            {
                if (isPercentageJustEdited)
                {
                    isPercentageJustEdited = false;
                    return;
                }
                isAmountJustEdited = true;
                AdjustAmount();
                isAmountJustEdited = false;
            });
            // When the view model's total payment amount changes, only the percentage is
            // recomputed, with the amount round-trip suppressed.
            this.WhenAnyValue(x => x._vm.TotalPaymentAmount).Subscribe(_ =>
            {
                isPercentageJustEdited = true;
                AdjustPercentage();
                isPercentageJustEdited = false;
            });
        }

        void AdjustAmount()
        {
            // A percentage of 25 on a TotalPrice of 1000 gives 250.00, and a null percentage
            // counts as 0.
            Amount = Math.Round(((decimal)(Percentage.GetValueOrDefault()) / 100) * _vm.TotalPrice, 2);
        }

        void AdjustPercentage()
        {
            // A zero TotalPrice would make the decimal division throw, so the percentage is left
            // as it is.
            if (_vm.TotalPrice == 0) return;

            // An amount of 250 on a TotalPrice of 1000 gives 25.00, and a null amount counts as 0.
            Percentage = Math.Round((double)(Amount.GetValueOrDefault() / _vm.TotalPrice * 100), 2);
        }

        [Reactive]
        public DateTime Date { get; set; }

        [Reactive]
        public decimal? Amount { get; set; }

        [Reactive]
        public double? Percentage { get; set; }

        [Reactive]
        public PaymentType PaymentType { get; set; }

        [Reactive]
        public bool IsPaymentTypePopupOpen { get; set; }

        [Reactive]
        public PaymentStatus Status { get; set; }

        [Reactive]
        public object Dto { get; set; }

        [Reactive]
        public bool IsEditing { get; set; }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ReactiveCommand<Unit, Unit> DeleteCommand
        {
            get
            {
                return ReactiveCommand.CreateFromTask(async () =>
                {
                    await _vm.DeleteScheduleAppointment(this);
                });
            }
        }

        public ReactiveCommand<Unit, Unit> EditCommand
        {
            get
            {
                return ReactiveCommand.CreateFromTask(async () =>
                {
                    IsEditing = true;
                });
            }
        }

        public ReactiveCommand<Unit, Unit> SaveCommand
        {
            get
            {
                return ReactiveCommand.CreateFromTask(async () =>
                {
                    // While either field is empty, the save does nothing and the row stays in edit
                    // mode.
                    if (Amount == null || Percentage == null)
                    {
                        return;
                    }

                    var dto = Dto as ScheduleParkingDto;
                    // The edited values go into the DTO before the view model saves, so the save
                    // sees them.
                    dto.PaymentDate = Date;
                    dto.Amount = Amount.GetValueOrDefault();
                    dto.Percentage = Percentage.GetValueOrDefault();
                    dto.PaymentStatus = Status;
                    dto.PaymentType = PaymentType;
                    Dto = dto;

                    await _vm.SaveScheduleAppointment(this, false, false);
                    if (_isStatusChanged)
                    {
                        _isStatusChanged = false;
                        StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(_vm.ProjectId, null));
                    }
                    IsEditing = false;
                });
            }
        }

        public ReactiveCommand<PaymentStatus, Unit> ChangeStatusCommand
        {
            get
            {
                // Status is not set here. The view model receives the requested status for
                // confirmation, and the flag makes the next save publish statistics.
                return ReactiveCommand.Create<PaymentStatus>((status) =>
                {
                    _vm.ShowConfirmStatusChangeView(this, status);
                    _isStatusChanged = true;
                });
            }
        }

        public ReactiveCommand<PaymentType, Unit> ChangePaymentTypeCommand
        {
            get
            {
                return ReactiveCommand.Create<PaymentType>((paymentType) =>
                {
                    // Choosing a payment type also closes its popup.
                    PaymentType = paymentType;
                    IsPaymentTypePopupOpen = false;
                });
            }
        }
    }
}
