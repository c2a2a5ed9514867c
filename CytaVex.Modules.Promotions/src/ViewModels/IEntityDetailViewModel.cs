/*
 * Defines what a project entity's detail view model offers beyond adding clients: client
 * selection, saving and deleting payment appointments, status change confirmation, payment totals
 * and cancellation.
 */
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Clients.Dtos;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Projects;
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace CytaVex.Modules.Promotions.ViewModels;
public interface IEntityDetailViewModel : IClientAdderViewModel
{
    Guid ProjectId { get; set; }
    decimal TotalPrice { get; set; }
    decimal TotalPaymentAmount { get; set; }
    GetClientDto? SelectedClient { get; set; }

    ReactiveCommand<GetClientDto, Unit> SearchedClientClickCommand { get; }

    /// <summary>
    /// Both flags default to false, so a plain call sets neither fill-the-rest nor adding-new.
    /// </summary>
    Task SavePaymentAppointment(IScheduleEntityModel scheduleEntityModel, bool isFillTheRest = false, bool isAddingNew = false);
    Task DeletePaymentAppointment(IScheduleEntityModel scheduleEntityModel);
    void CloseAddMorePaymentAppointment();
    void ShowConfirmStatusChangeView(Status status);
    void ShowConfirmStatusChangeView(IScheduleEntityModel scheduleEntityModel, PaymentStatus status);
    Task SetTotalPayment(bool isFetchFromDb = true);
    /// <summary>
    /// With no arguments, it cancels with Status.Cancelled, detaches the client and refunds
    /// payments.
    /// </summary>
    Task CancelEntity(Status status = Status.Cancelled, bool isDetachClient = true,bool refundPayments=true);
    void CloseCancelEntityView();
}
