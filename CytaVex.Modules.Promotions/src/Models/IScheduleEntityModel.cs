/*
 * Contract for schedule entries exposing a DTO, a payment status and commands to change status and
 * payment type; the milestone and counter members default to false or empty.
 */
using CytaVex.Enums;
using CytaVex.Projects;
using ReactiveUI;
using System.Reactive;

namespace CytaVex.Modules.Promotions.Models;

public interface IScheduleEntityModel
{
    object Dto { get; set; }
    PaymentStatus Status { get; set; }
    ReactiveCommand<PaymentStatus, Unit> ChangeStatusCommand { get; }
    ReactiveCommand<PaymentType, Unit> ChangePaymentTypeCommand { get; }
    public bool IsAwaitingMilestone => false;
    public string AwaitingMilestoneText => string.Empty;
    public bool IsFromCounter => false;
}
