/*
 * Runs a small dialog that cancels a client's link to a premise, apartment or parking, chosen by
 * the runtime type of the object passed in. Save calls the matching app service, raises a
 * statistics update for the project and client, then closes the window; an exception instead shows
 * an alert over the desktop main window. The other commands close the window or drag it by its top
 * bar: press records a start point, move shifts the window by the offset, release ends the drag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace CytaVex.Apps.Module.Clients.ViewModels;

public class CancelClientLinkingViewModel : ViewModelBase
{
    private readonly IPremiseAppService _premiseAppService;
    private readonly IApartmentAppService _apartmentAppService;
    private readonly IParkingAppService _parkingAppService;
    /// <summary>
    /// Set by a press on the top bar and cleared on release; pointer moves do nothing while it is
    /// false.
    /// </summary>
    private bool _mouseDownForWindowMoving = false;
    /// <summary>
    /// Pointer position at press, relative to the pressed control; each move measures its offset
    /// from this point.
    /// </summary>
    private PointerPoint _originalPoint;
    public CancelClientLinkingViewModel(IPremiseAppService premiseAppService, IApartmentAppService apartmentAppService, IParkingAppService parkingAppService, object entity)
    {
        _premiseAppService = premiseAppService;
        _apartmentAppService = apartmentAppService;
        _parkingAppService = parkingAppService;
        Entity = entity;
        SaveButtonCommand = ReactiveCommand.CreateFromTask<Window>(CancelClientBooking);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        TopbarPointerMovedCommand = ReactiveCommand.Create<PointerEventArgs>(TopbarPointerMoved);
        TopbarPointerPressedCommand = ReactiveCommand.Create<PointerPressedEventArgs>(TopbarPointerPressed);
        TopbarPointerReleasedCommand = ReactiveCommand.Create<PointerReleasedEventArgs>(TopbarPointerReleased);
        CloseWindowCommand = ReactiveCommand.Create<Window>(CloseWindow);
    }

    /// <summary>
    /// Kept as object because its runtime type alone selects which service CancelClientBooking
    /// calls.
    /// </summary>
    private object Entity { get; }
    #region Command
    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public ReactiveCommand<PointerEventArgs, Unit> TopbarPointerMovedCommand { get; }
    public ReactiveCommand<PointerPressedEventArgs, Unit> TopbarPointerPressedCommand { get; }
    public ReactiveCommand<PointerReleasedEventArgs, Unit> TopbarPointerReleasedCommand { get; }
    public ReactiveCommand<Window, Unit> CloseWindowCommand { get; }
    #endregion
    #region Methods
    private async Task CancelClientBooking(Window window)
    {
        try
        {
            // If Entity matches none of the three DTO types, nothing is cancelled, but the window
            // still closes.
            switch (Entity)
            {
                case Projects.Premises.Dtos.GetPremiseDto premise:
                    await _premiseAppService.CancelLocalAsync(premise);
                    // If ClientId has no value, Value throws after the cancel call has already
                    // run, and the catch shows the alert.
                    MVVM.Services.Statistics.StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new MVVM.Services.Statistics.StatisticsEvent(premise.ProjectId, premise.ClientId.Value));
                    break;
                case Projects.Blocs.Floors.Appartments.Dtos.GetApartmentDto apartment:
                    await _apartmentAppService.CancelApartmentAsync(apartment);
                    // The apartment's project id is reached through its Floor and Bloc, so both
                    // must be loaded on the DTO.
                    MVVM.Services.Statistics.StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new MVVM.Services.Statistics.StatisticsEvent(apartment.Floor.Bloc.ProjectId, apartment.ClientId.Value));
                    break;
                case Projects.Parkings.Dtos.GetParkingDto parking:
                    await _parkingAppService.CancelParkingAsync(parking);
                    MVVM.Services.Statistics.StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new MVVM.Services.Statistics.StatisticsEvent(parking.ProjectId, parking.ClientId.Value));
                    break;
            }
            // Reached only when the cancel and the statistics event both succeed; on failure the
            // dialog stays open under the alert.
            window.Close();
        }
        catch (Exception ex)
        {
            // Without a classic desktop lifetime there is no main window to own the alert, so the
            // error is dropped without notice.
            if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                return;
            var alert = new MVVM.Controls.Views.AlertWindow
            {
                DataContext = new MVVM.Controls.ViewModels.AlertWindowViewModel(ex.Message)
            };

            await alert.ShowDialog(desktop.MainWindow);
        }

    }
    private void CancelButton(Window window)
    {
        window.Close();
    }
    private void TopbarPointerMoved(PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving) return;
        var control = e.Source as Control;
        PointerPoint currentPoint = e.GetCurrentPoint(control);

        if (control?.GetVisualRoot() is Window window)
        {
            // Example: pressed at (10,5) and now at (30,2), the window moves by (+20,-3) pixels;
            // the int casts drop fractional offsets.
            window.Position = new PixelPoint(window.Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X), window.Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
        }
    }
    private void TopbarPointerReleased(PointerReleasedEventArgs e)
    {
        // Ends the drag; _originalPoint is left as is and the next press overwrites it.
        _mouseDownForWindowMoving = false;
    }
    private void TopbarPointerPressed(PointerPressedEventArgs e)
    {
        // A drag starts only inside a window in normal state; maximized or full-screen windows are
        // never moved.
        if (e.Source is not Control control) return;
        var window = control.GetVisualRoot() as Window;
        if (window != null && !(window.WindowState == WindowState.Maximized ||
            window.WindowState == WindowState.FullScreen))
        {
            _mouseDownForWindowMoving = true;
            _originalPoint = e.GetCurrentPoint(control);
        }
    }
    /// <summary>
    /// Behaves the same as CancelButton: the window closes with nothing cancelled.
    /// </summary>
    private void CloseWindow(Window window)
    {
        window.Close();
    }
    #endregion
}
