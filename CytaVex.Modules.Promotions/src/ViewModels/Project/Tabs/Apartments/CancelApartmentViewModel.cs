/*
 * Undoes a sale or deletes a scheduled payment for whatever entity the dialog was opened with.
 * Save checks the entity's runtime type and sends it to the matching service: apartment, parking
 * and premise are cancelled, a scheduled amount is hard-deleted. The lot cases also record the
 * project id and raise a statistics event for the project and client. The project statistics are
 * then refreshed, the shared button-click flag is set to "Save" and the window closes. Any
 * exception shows an alert owned by the dialog and leaves it open.
 */
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Statistics;
using CytaVex.Clients;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Projects.Statistics;
using CytaVex.Projects.ScheduleAppartments;
using ReactiveUI;
using System;
using System.Reactive;
using Avalonia.Threading;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

public class CancelApartmentViewModel : ViewModelBase
{
    private readonly IApartmentAppService               _apartmentAppService;
    private readonly IClientStatsAppService             _clientStatsAppService;
    private readonly IParkingAppService                 _parkingAppService;
    private readonly IPremiseAppService                 _premiseAppService;
    private readonly IProjectStatisticsAppService       _projectStatisticsAppService;
    private readonly IScheduleApartmentAppService       _scheduleApartmentAppService;
    
    /// <summary>
    /// The entity stays typed as object until Save runs; if it is none of the handled types, Save
    /// cancels nothing but still sets the flag, refreshes statistics with a null project and
    /// closes.
    /// </summary>
    public CancelApartmentViewModel(IApartmentAppService      apartmentAppService,
                               IClientStatsAppService           clientStatsAppService,
                               IParkingAppService               parkingAppService,
                               IPremiseAppService               premiseAppService,
                               IProjectStatisticsAppService     projectStatisticsAppService,
                               IScheduleApartmentAppService     scheduleApartmentAppService,
                               object entity)
    {
        _apartmentAppService          = apartmentAppService;
        _clientStatsAppService        = clientStatsAppService;
        _parkingAppService            = parkingAppService;
        _premiseAppService            = premiseAppService;
        _projectStatisticsAppService  = projectStatisticsAppService;
        _scheduleApartmentAppService  = scheduleApartmentAppService;
    
        Entity = entity;
    
        SaveButtonCommand   = ReactiveCommand.Create<Window>(CancelAppartment);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
    }


    /// <summary>
    /// Written only by the apartment, parking and premise branches, so it is null when the entity
    /// was a schedule or an unhandled type.
    /// </summary>
    private Guid? ProjectId { get; set; }
    
    private object Entity { get; }


    public ReactiveCommand<Window, Unit> SaveButtonCommand   { get; }
    
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

    private async void CancelAppartment(Window window)
    {
        try
        {

            // Cases are tried in order against the entity's runtime type; the first match wins.
            switch (Entity)
            {
                case GetApartmentDto apartment:
                    await _apartmentAppService.CancelApartmentAsync(apartment);
                    ProjectId = apartment.Floor.Bloc.ProjectId;
                    // Raised only after the cancellation call returns without throwing, so
                    // listeners never see a cancellation that failed.
                    StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(apartment.Floor.Bloc.ProjectId, apartment.ClientId));
                    break;
                case GetParkingDto parking:
                    await _parkingAppService.CancelParkingAsync(parking);
                    ProjectId = parking.ProjectId;
                    StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(parking.ProjectId, parking.ClientId));

                    break;
                case GetPremiseDto premise:
                    await _premiseAppService.CancelLocalAsync(premise);
                    ProjectId = premise.ProjectId;
                    StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(premise.ProjectId, premise.ClientId));

                    break;
                // The guard drops schedules that were never saved; with no Id there is no row to
                // delete, so this branch is skipped.
                case CreateScheduleAmountDto schedule when schedule.Id.HasValue:
                    await _scheduleApartmentAppService.HardDeleteScheduleAmountById(schedule.Id.Value);
                    // The client's payment figures are recalculated right after the delete; unlike
                    // the lot branches, no statistics event is raised here.
                    await _clientStatsAppService.CalculatePayment(schedule.ClientId);
                    break;
            }

            // Both buttons write this shared flag before the window closes, so it tells which
            // button ended the dialog.
            ApplicationLocalDataProvider.ButtonClick = "Save";

            // A deleted scheduled payment leaves ProjectId null: its row names no programme.
            await _projectStatisticsAppService.UpdateProjectStatisticsAsync(ProjectId);
        }
        catch (Exception)
        {
            // The dialog is modal to the cancel window, so execution resumes only after the user
            // dismisses it; the return then leaves the cancel window open for another try.
            var alert = new AlertWindow
            {
                DataContext = new AlertWindowViewModel("An error occurred while cancelling. Please try again."),
            };
            await alert.ShowDialog(window);
            return;
        }
        window.Close();
    }

    private void CancelButton(Window window)
    {
        // Sets "Cancel" so the shared flag does not keep the value from an earlier Save.
        ApplicationLocalDataProvider.ButtonClick = "Cancel";
        window.Close();
    }
}
