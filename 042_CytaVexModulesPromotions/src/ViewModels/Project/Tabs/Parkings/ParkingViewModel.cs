using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Crm;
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
        CancelCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new CancelAppartment(Parking)));
        SelectStatusCommand = ReactiveCommand.CreateFromTask<Status>(status =>
        {
            IsStatusToggleOpen = false;
            return status switch
            {
                Status.Booked => ShowDialogAsync(new ReserveAppartment(Parking)),
                Status.Sold => ShowDialogAsync(new ConfirmAppartment(Parking)),
                Status.Available when IsSoldOrReserved => ShowDialogAsync(new CancelAppartment(Parking)),
                _ => Task.CompletedTask
            };
        });
        EditSaveCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (IsEditing)
            {
                await _parkingAppService.UpdateAsync(ObjectMapper.Map<EditParkingDto>(Parking));
                await ReloadAsync();
            }
            IsEditing = !IsEditing;
        });
        CancelSaveCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsEditing = false;
            await ReloadAsync();
        });
        PrintContractCommand = ReactiveCommand.CreateFromTask(() =>
            ApplicationServiceProvider.CreatePerCallService<IContractDocumentService>().OpenUnitReservationAsync(PropertyKind.Parking, Parking.Id));
        ClosePageCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));
    }

    public Guid ProjectId { get; set; }

    [Reactive] public GetParkingDto Parking { get; set; }

    public string Name { get => Parking.Name; set => Parking.Name = value; }
    public Status Status => Parking.Status;
    public decimal? TotalPrice { get => Parking.TotalPrice; set => Parking.TotalPrice = value; }
    public decimal? TotalPaymentAmount => Parking.TotalPaymentAmount;
    public decimal? RestOfPayment => Parking.RestOfPayment;
    public decimal? ReferencePrice => Parking.ReferencePrice;
    public bool HasReferencePrice => Parking.ReferencePrice != null;
    public bool IsSoldOrReserved => Parking.IsReservedOrSold;

    /// <summary>The client section shows the buyer; the reservation dialog picks the client, so the section never flags a missing one.</summary>
    public CytaVex.Clients.Dtos.GetClientDto? SelectedClient => Parking.Client;
    public bool IsThereSelectedClient => Parking.ClientId != null;
    public bool IsClientNecessaryError => false;

    /// <summary>Edit mode opens the name, price and status of the header; nothing covers the panel.</summary>
    [Reactive] public bool IsEditing { get; set; }
    [Reactive] public bool IsFreezeView { get; set; }
    [Reactive] public bool IsStatusToggleOpen { get; set; }

    /// <summary>The header's status list: each status opens the dialog that brings the parking to it.</summary>
    public Status[] StatusTypes { get; } = [Status.Available, Status.Booked, Status.Sold];

    public ReactiveCommand<Unit, Unit> ReserveCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Status, Unit> SelectStatusCommand { get; }

    /// <summary>Edit in view mode; in edit mode, saves the parking's fields and goes back to view mode.</summary>
    public ReactiveCommand<Unit, Unit> EditSaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelSaveCommand { get; }
    public ReactiveCommand<Unit, Unit> ClosePageCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintContractCommand { get; }

    private async Task ShowDialogAsync(Window dialog)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            await dialog.ShowDialog(owner);
        else
            dialog.Show();
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        Parking = await _parkingAppService.GetParkingByIdAsync(Parking.Id) ?? Parking;
        foreach (var name in new[] { nameof(Name), nameof(Status), nameof(TotalPrice), nameof(TotalPaymentAmount), nameof(RestOfPayment), nameof(IsSoldOrReserved), nameof(SelectedClient), nameof(IsThereSelectedClient) })
            this.RaisePropertyChanged(name);
    }
}
