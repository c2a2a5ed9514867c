/*
 * Confirms one pending scheduled payment for an apartment. Save first raises the busy indicator.
 * It then sends the schedule to the schedule service as paid and latest, with the programme id
 * given to the constructor. Next it sets IsSuccess on the main window's view model and closes.
 * Cancel closes the window and sets IsSuccess to false. On failure the busy indicator is cleared,
 * the error is logged and an alert is shown while the window stays open.
 */
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Clients;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.ScheduleAppartments;
using CytaVex.Projects.ScheduleAppartments.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

public class ConfirmationBoxViewModel : ViewModelBase
{   private readonly IScheduleApartmentAppService _scheduleApartmentAppService;
    
    public Window window;
    [Reactive] public string Title    { get; set; }
    
    [Reactive] public CreateScheduleAmountDto Schedule { get; set; }

    // The lot's programme, carried by the cash entry of the confirmed payment.
    private readonly Guid? _projectId;
    
    public ConfirmationBoxViewModel(IScheduleApartmentAppService scheduleApartmentAppService,
                                    CreateScheduleAmountDto schedule = null, IScreen screen = null, Guid? projectId = null)
    {
        _scheduleApartmentAppService = scheduleApartmentAppService;
        _projectId = projectId;
        
        SaveButtonCommand      = ReactiveCommand.Create<Window>(SaveButton);
        CancelButtonCommand    = ReactiveCommand.Create<Window>(CancelButton);
        
        Schedule               = schedule;

        // Without a schedule the title stays null, and Save sends nothing to the service.
        if (schedule is not null)
        {
            Title = "Confirm Payment";
        }
    }
    
    public ReactiveCommand<Window, Unit> SaveButtonCommand   { get; }
    
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }


    private async void SaveButton(Window window)
    {
        try
        {
            // Cleared on the success path below and again in the catch, so the indicator does not
            // stay up after an error.
            ServiceNotifications.Instance.RaiseIsBusyWithTask();
            // With no schedule, nothing is saved, IsSuccess is left unchanged and the window stays
            // open; only the busy indicator is cleared.
            if (Schedule is not null)
            {
                await UpdateWaitingPayment();
                ((ViewModelBase)Desktop.MainWindow.DataContext).IsSuccess = true;
                window.Close();
            }
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
        }
        catch (Exception exception)
        {
            ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            AppLog.Error(exception, "Failed to confirm the payment schedule {ScheduleId} for apartment {ApartmentId}", Schedule?.Id, Schedule?.AppartmentId);
            await ShowAlertAsync(window, "The payment could not be confirmed. Please try again.");
        }
        
    }

    // Unified alert dialog
    private static async Task ShowAlertAsync(Window owner, string message)
    {
        var alert = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
        await alert.ShowDialog(owner);
    }

    private async Task UpdateWaitingPayment()
    {

        await _scheduleApartmentAppService.CreateOrUpdateScheduleAppartmentAsync(new ScheduleApartmentDto()
        {
            Id               = Schedule.Id ?? Guid.NewGuid(),
            IsCreate         = Schedule.Id is null,
            Amount           = Schedule.Amount,
            IsLatestSchedule = true,
            AppartmentId     = Schedule.AppartmentId,
            ClientId         = Schedule.ClientId,
            PaymentDate      = Schedule.PaymentDate,
            Percentage       = Schedule.Percentage,
            PaymentStatus    = PaymentStatus.Paid
        }, _projectId);
    
    }
    
    private void CancelButton(Window window)
    {
        // The window closes first, then the main view model's IsSuccess is set to false to mark
        // that nothing was confirmed.
        window.Close();
        ((ViewModelBase)Desktop.MainWindow.DataContext).IsSuccess = false;
    }


}
