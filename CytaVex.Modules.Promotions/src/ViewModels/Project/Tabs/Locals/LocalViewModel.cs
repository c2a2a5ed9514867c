using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Projects;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;

/// <summary>
/// The side panel of one local (premises) of a programme, opened from the unit links and the
/// advanced search: its figures and the reservation and sale dialogs, which take any unit.
/// </summary>
public class LocalViewModel : UnitPanelViewModel
{
    private readonly IPremiseAppService _premiseAppService;

    public LocalViewModel(IPremiseAppService premiseAppService, GetPremiseDto local, Guid projectId) : base(projectId, PropertyKind.Premise)
    {
        _premiseAppService = premiseAppService;
        Local = local;
    }

    [Reactive] public GetPremiseDto Local { get; set; }

    public string Name { get => Local.Name; set => Local.Name = value; }
    public int Size { get => Local.Size; set => Local.Size = value; }
    public Status Status => Local.Status;
    public decimal? TotalPrice { get => Local.TotalPrice; set => Local.TotalPrice = value; }
    public decimal? TotalPaymentAmount => Local.TotalPaymentAmount;
    public decimal? RestOfPayment => Local.RestOfPayment;
    public decimal? ReferencePrice => Local.ReferencePrice;
    public bool HasReferencePrice => Local.ReferencePrice != null;
    public override bool IsSoldOrReserved => Local.IsReservedOrSold;

    /// <summary>The client section shows the buyer; the reservation dialog picks the client, so the section never flags a missing one.</summary>
    public CytaVex.Clients.Dtos.GetClientDto? SelectedClient => Local.Client;
    public bool IsThereSelectedClient => Local.ClientId != null;
    public bool IsClientNecessaryError => false;

    protected override object UnitDto => Local;
    protected override Guid UnitId => Local.Id;

    protected override Task SaveAsync() => _premiseAppService.UpdateAsync(ObjectMapper.Map<EditPremiseDto>(Local));

    protected override async Task ReloadAsync()
    {
        Local = await _premiseAppService.GetPremiseById(Local.Id) ?? Local;
        foreach (var name in new[] { nameof(Name), nameof(Size), nameof(Status), nameof(TotalPrice), nameof(TotalPaymentAmount), nameof(RestOfPayment), nameof(IsSoldOrReserved), nameof(SelectedClient), nameof(IsThereSelectedClient) })
            this.RaisePropertyChanged(name);
    }
}
