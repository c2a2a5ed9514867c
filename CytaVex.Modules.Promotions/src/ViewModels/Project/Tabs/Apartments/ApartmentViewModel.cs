using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Models;
using CytaVex.Modules.Promotions.ViewModels.AddEditProject;
using CytaVex.Modules.Promotions.ViewModels.Project.Others;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Projects;
using CytaVex.Projects.Blocs;
using CytaVex.Projects.Blocs.Floors;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.ScheduleAppartments;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

/// <summary>
/// The side panel of one apartment of a programme, opened from the apartments tab, the unit
/// links and the advanced search: the lot's figures, the reservation and sale dialogs, and the
/// merge of the lot with a neighbour of its floor or the floors next to it.
/// </summary>
public class ApartmentViewModel : ViewModelBase
{
    private readonly IApartmentAppService _apartmentAppService;
    private readonly IFloorAppService _floorAppService;
    private readonly IBlocAppService _blocAppService;
    private readonly IScheduleApartmentAppService _scheduleApartmentAppService;

    public ApartmentViewModel(IApartmentAppService apartmentAppService, IFloorAppService floorAppService,
        IBlocAppService blocAppService, IScheduleApartmentAppService scheduleApartmentAppService,
        GetApartmentDto apartment, Guid projectId)
    {
        _apartmentAppService = apartmentAppService;
        _floorAppService = floorAppService;
        _blocAppService = blocAppService;
        _scheduleApartmentAppService = scheduleApartmentAppService;
        Apartment = apartment;
        ProjectId = projectId;

        ReserveCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ReserveAppartment(Apartment)));
        ConfirmCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ConfirmAppartment(Apartment)));
        ScheduleCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ScheduleAppartment(new ClientApartmentDto
        {
            ApartmentId = Apartment.Id, ProjectId = ProjectId, ClientId = Apartment.ClientId,
            Name = Apartment.Name, TotalAmount = Apartment.TotalPrice
        })));
        CancelCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new CancelAppartment(Apartment)));
        TransferCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            await SlidingContentService.Instance.OpenSlidingContentAsync<LotTransferViewModel>(
                ApplicationServiceProvider.CreateInstance(typeof(LotTransferViewModel), new LotTransferContext(Apartment.Id, Apartment.Name)), keepHistory: true);
            await ReloadAsync();
        });
    }

    public Guid ProjectId { get; set; }

    [Reactive] public GetApartmentDto Apartment { get; set; }

    public string Name => Apartment.Name;
    public Status Status => Apartment.Status;
    public decimal? TotalPrice => Apartment.TotalPrice;
    public decimal? RestOfPayment => Apartment.RestOfPayments;
    public bool IsSoldOrReserved => Apartment.IsReservedOrSold;

    [Reactive] public MergeApartmentsViewModel? MergeApartmentsVm { get; set; }
    [Reactive] public bool IsOpenMergeApartmentsView { get; set; }

    /// <summary>Opens the reservation dialog (client, co-buyers, option) on this lot.</summary>
    public ReactiveCommand<Unit, Unit> ReserveCommand { get; }

    /// <summary>Opens the sale confirmation dialog with its first payment.</summary>
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    /// <summary>Opens the lot's payment schedule (generate, add, confirm, cancel and save instalments).</summary>
    public ReactiveCommand<Unit, Unit> ScheduleCommand { get; }

    /// <summary>Asks, then cancels the sale of the lot.</summary>
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>Moves the lot's payments to another lot.</summary>
    public ReactiveCommand<Unit, Unit> TransferCommand { get; }

    /// <summary>
    /// Prepares the merge panel as the wizard does: the candidates come from the lot's floor and
    /// the floors next to it in its bloc.
    /// </summary>
    public async Task OpenMergePanelAsync()
    {
        var floor = await _floorAppService.GetAsync(Apartment.FloorId);
        var blocDto = await _blocAppService.GetAsync(floor.BlocId);
        // The bloc comes without its lots: each floor takes the programme's lots that stand on it.
        var lots = await _apartmentAppService.GetClientApartmentsByProjectIdAsync(ProjectId);
        foreach (var blocFloor in blocDto.Floors ?? [])
            blocFloor.Apartments = lots.Where(a => a.FloorId == blocFloor.Id).ToList();
        var bloc = new BlocModel(blocDto);
        var currentFloorIndex = bloc.Floors.Select(f => f.Id).ToList().IndexOf(Apartment.FloorId);
        if (currentFloorIndex == -1) return;

        var current = bloc.Floors[currentFloorIndex].Apartments.First(a => a.Id == Apartment.Id);
        var apartmentIndexInFloor = bloc.Floors[currentFloorIndex].Apartments.IndexOf(current);
        var adjacentFloors = bloc.Floors
            .Where((_, index) => Math.Abs(index - currentFloorIndex) <= 1)
            .ToList();

        MergeApartmentsVm = new MergeApartmentsViewModel(
            mergeAction: async selected =>
            {
                await MergeAsync(selected);
                IsOpenMergeApartmentsView = false;
            },
            cancelAction: () =>
            {
                IsOpenMergeApartmentsView = false;
                return Task.CompletedTask;
            },
            adjacentFloors,
            current,
            apartmentIndexInFloor);
        IsOpenMergeApartmentsView = true;
    }

    /// <summary>
    /// The lot takes the neighbour's surface, the strongest of the two statuses and its payment
    /// schedule; the neighbour is then removed.
    /// </summary>
    private async Task MergeAsync(ApartmentModel selected)
    {
        var edit = ObjectMapper.Map<EditApartmentDto>(Apartment);
        edit.Size = Apartment.Size + (selected.Size ?? 0);
        if (Apartment.Status is Status.Sold || selected.Status is Status.Sold)
            edit.Status = Status.Sold;
        else if (Apartment.Status is Status.Reserved || selected.Status is Status.Reserved)
            edit.Status = Status.Reserved;

        await _scheduleApartmentAppService.MoveAllScheduleApartmentsToAnotherApartment(selected.Id, Apartment.Id);
        await _apartmentAppService.UpdateAsync(edit);
        await _apartmentAppService.DeleteAsync(selected.Id);
        await ReloadAsync();
    }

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
        Apartment = await _apartmentAppService.GetAppartmentByIdAsync(Apartment.Id) ?? Apartment;
        this.RaisePropertyChanged(nameof(Name));
        this.RaisePropertyChanged(nameof(Status));
        this.RaisePropertyChanged(nameof(TotalPrice));
        this.RaisePropertyChanged(nameof(RestOfPayment));
        this.RaisePropertyChanged(nameof(IsSoldOrReserved));
    }
}
