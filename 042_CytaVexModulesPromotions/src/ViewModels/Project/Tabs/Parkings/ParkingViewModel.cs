using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Projects;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;

/// <summary>
/// The side panel of one parking space of a programme, opened from the parkings tab and the unit
/// links: its figures and the reservation and sale dialogs, which take any unit.
/// </summary>
public class ParkingViewModel : ViewModelBase
{
    private readonly IParkingAppService _parkingAppService;

    public ParkingViewModel(IParkingAppService parkingAppService, GetParkingDto parking, Guid projectId)
    {
        _parkingAppService = parkingAppService;
        Parking = parking;
        ProjectId = projectId;
        ReserveCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ReserveAppartment(Parking)));
        ConfirmCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ConfirmAppartment(Parking)));
    }

    public Guid ProjectId { get; set; }

    [Reactive] public GetParkingDto Parking { get; set; }

    public string Name => Parking.Name;
    public Status Status => Parking.Status;
    public decimal? TotalPrice => Parking.TotalPrice;
    public bool IsSoldOrReserved => Parking.IsReservedOrSold;

    public ReactiveCommand<Unit, Unit> ReserveCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    private async Task ShowDialogAsync(Window dialog)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            await dialog.ShowDialog(owner);
        else
            dialog.Show();
        Parking = await _parkingAppService.GetParkingByIdAsync(Parking.Id) ?? Parking;
        this.RaisePropertyChanged(nameof(Status));
        this.RaisePropertyChanged(nameof(IsSoldOrReserved));
    }
}
