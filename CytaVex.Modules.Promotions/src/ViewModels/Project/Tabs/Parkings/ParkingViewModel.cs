using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Projects;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;

/// <summary>
/// The side panel of one parking space of a programme, opened from the parkings tab and the unit
/// links: its figures and the reservation and sale dialogs, which take any unit.
/// </summary>
public class ParkingViewModel : UnitPanelViewModel
{
    private readonly IParkingAppService _parkingAppService;

    public ParkingViewModel(IParkingAppService parkingAppService, GetParkingDto parking, Guid projectId) : base(projectId, PropertyKind.Parking)
    {
        _parkingAppService = parkingAppService;
        Parking = parking;
    }

    [Reactive] public GetParkingDto Parking { get; set; }

    public string Name { get => Parking.Name; set => Parking.Name = value; }
    public Status Status => Parking.Status;
    public decimal? TotalPrice { get => Parking.TotalPrice; set => Parking.TotalPrice = value; }
    public decimal? TotalPaymentAmount => Parking.TotalPaymentAmount;
    public decimal? RestOfPayment => Parking.RestOfPayment;
    public decimal? ReferencePrice => Parking.ReferencePrice;
    public bool HasReferencePrice => Parking.ReferencePrice != null;
    public override bool IsSoldOrReserved => Parking.IsReservedOrSold;

    /// <summary>The client section shows the buyer; the reservation dialog picks the client, so the section never flags a missing one.</summary>
    public CytaVex.Clients.Dtos.GetClientDto? SelectedClient => Parking.Client;
    public bool IsThereSelectedClient => Parking.ClientId != null;
    public bool IsClientNecessaryError => false;

    protected override object UnitDto => Parking;
    protected override Guid UnitId => Parking.Id;

    protected override Task SaveAsync() => _parkingAppService.UpdateAsync(ObjectMapper.Map<EditParkingDto>(Parking));

    protected override async Task ReloadAsync()
    {
        Parking = await _parkingAppService.GetParkingByIdAsync(Parking.Id) ?? Parking;
        foreach (var name in new[] { nameof(Name), nameof(Status), nameof(TotalPrice), nameof(TotalPaymentAmount), nameof(RestOfPayment), nameof(IsSoldOrReserved), nameof(SelectedClient), nameof(IsThereSelectedClient) })
            this.RaisePropertyChanged(name);
    }
}
