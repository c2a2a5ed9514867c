/*
 * Shows a confirmation window that cancels a client's link to a premise, apartment or parking,
 * given as an untyped entity. The save command picks the matching application service by the
 * entity's runtime type, awaits the cancellation, raises a statistics update for that project and
 * client, and then closes the window. The other commands close the window or let the user drag it
 * by its top bar. Dragging works through shared state: press records a start point and sets a
 * flag, move repositions the window while the flag is set, and release clears it.
 */
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
using ReactiveUI;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Statistics;

namespace cytaVex.apps.Module.Clients.ViewModels;

public class CancelClientLinkingViewModel : ViewModelBase
{
    private bool _mouseDownForWindowMoving;
    private PointerPoint _originalPoint;

    /// <summary>
    /// Every command takes its window or pointer event as the command parameter from the view, so
    /// the view model keeps no window reference.
    /// </summary>
    public CancelClientLinkingViewModel(object entity)
    {
        Entity = entity;
        SaveButtonCommand = ReactiveCommand.Create<Window>(CancelClientBooking);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        TopbarPointerMovedCommand = ReactiveCommand.Create<PointerEventArgs>(TopbarPointerMoved);
        TopbarPointerPressedCommand = ReactiveCommand.Create<PointerPressedEventArgs>(TopbarPointerPressed);
        TopbarPointerReleasedCommand = ReactiveCommand.Create<PointerReleasedEventArgs>(TopbarPointerReleased);
        CloseWindowCommand = ReactiveCommand.Create<Window>(CloseWindow);
    }

    private object Entity { get; }

    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
    public ReactiveCommand<PointerEventArgs, Unit> TopbarPointerMovedCommand { get; }
    public ReactiveCommand<PointerPressedEventArgs, Unit> TopbarPointerPressedCommand { get; }
    public ReactiveCommand<PointerReleasedEventArgs, Unit> TopbarPointerReleasedCommand { get; }
    public ReactiveCommand<Window, Unit> CloseWindowCommand { get; }

    private async void CancelClientBooking(Window window)
    {
        // Only these three DTO types trigger a cancellation. Any other entity falls through, and
        // the window still closes.
        switch (Entity)
        {
            case GetPremiseDto premise:
                await ApplicationServiceProvider.PremiseAppService.CancelLocalAsync(premise);
                // The statistics event is raised after the cancellation completes. ClientId.Value
                // requires the DTO to carry a client id.
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(premise.ProjectId,
                    premise.ClientId.Value));
                break;
            case GetApartmentDto apartment:
                await ApplicationServiceProvider.ApartmentAppService.CancelApartmentAsync(apartment);
                // Apartments have no project id of their own here, so it is reached through the
                // floor's bloc.
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(apartment.Floor.Bloc.ProjectId,
                    apartment.ClientId.Value));
                break;
            case GetParkingDto parking:
                await ApplicationServiceProvider.ParkingAppService.CancelParkingAsync(parking);
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(parking.ProjectId,
                    parking.ClientId.Value));
                break;
        }

        window.Close();
    }

    private void CancelButton(Window window)
    {
        window.Close();
    }

    private void TopbarPointerMoved(PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving) return;
        // The start and current points are both taken relative to the source control, and that
        // control moves with the window. For example, a start X of 10 and a current X of 25.7
        // shift the window right by 15, because the cast truncates.
        var currentPoint = e.GetCurrentPoint((Visual)((Control)e.Source!)!).Position;
        if (((Control)e.Source!).GetVisualRoot() is Window w)
            w.Position = new PixelPoint(w.Position.X + (int)(currentPoint.X - _originalPoint.Position.X),
                w.Position.Y + (int)(currentPoint.Y - _originalPoint.Position.Y));
    }

    private void TopbarPointerReleased(PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void TopbarPointerPressed(PointerPressedEventArgs e)
    {
        // Dragging starts only for a window that is neither maximized nor full screen. Otherwise
        // the flag stays false and moves are ignored.
        if (((Control)e.Source!).GetVisualRoot() is Window window && window.WindowState != WindowState.Maximized &&
            window.WindowState != WindowState.FullScreen)
        {
            _mouseDownForWindowMoving = true;
            // Stored only here, so TopbarPointerMoved reads it only after a press has set the
            // flag.
            _originalPoint = e.GetCurrentPoint((Visual)((Control)e.Source!)!);
        }
    }

    private void CloseWindow(Window window)
    {
        window.Close();
    }
}
