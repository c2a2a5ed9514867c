using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Crm;
using CytaVex.Projects;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;

/// <summary>
/// The side panel of one local (premises) of a programme, opened from the unit links and the
/// advanced search: its figures and the reservation and sale dialogs, which take any unit.
/// </summary>
public class LocalViewModel : ViewModelBase
{
    private readonly IPremiseAppService _premiseAppService;

    public LocalViewModel(IPremiseAppService premiseAppService, GetPremiseDto local, Guid projectId)
    {
        _premiseAppService = premiseAppService;
        Local = local;
        ProjectId = projectId;
        ReserveCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ReserveAppartment(Local)));
        ConfirmCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ConfirmAppartment(Local)));
        CancelCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new CancelAppartment(Local)));
        SelectStatusCommand = ReactiveCommand.CreateFromTask<Status>(status =>
        {
            IsStatusToggleOpen = false;
            return status switch
            {
                Status.Booked => ShowDialogAsync(new ReserveAppartment(Local)),
                Status.Sold => ShowDialogAsync(new ConfirmAppartment(Local)),
                Status.Available when IsSoldOrReserved => ShowDialogAsync(new CancelAppartment(Local)),
                _ => Task.CompletedTask
            };
        });
        EditSaveCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (IsEditing)
            {
                await _premiseAppService.UpdateAsync(ObjectMapper.Map<EditPremiseDto>(Local));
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
            ApplicationServiceProvider.CreatePerCallService<IContractDocumentService>().OpenUnitReservationAsync(PropertyKind.Premise, Local.Id));
        ClosePageCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));
    }

    public Guid ProjectId { get; set; }

    [Reactive] public GetPremiseDto Local { get; set; }

    public string Name { get => Local.Name; set => Local.Name = value; }
    public int Size { get => Local.Size; set => Local.Size = value; }
    public Status Status => Local.Status;
    public decimal? TotalPrice { get => Local.TotalPrice; set => Local.TotalPrice = value; }
    public decimal? TotalPaymentAmount => Local.TotalPaymentAmount;
    public decimal? RestOfPayment => Local.RestOfPayment;
    public decimal? ReferencePrice => Local.ReferencePrice;
    public bool HasReferencePrice => Local.ReferencePrice != null;
    public bool IsSoldOrReserved => Local.IsReservedOrSold;

    /// <summary>The client section shows the buyer; the reservation dialog picks the client, so the section never flags a missing one.</summary>
    public CytaVex.Clients.Dtos.GetClientDto? SelectedClient => Local.Client;
    public bool IsThereSelectedClient => Local.ClientId != null;
    public bool IsClientNecessaryError => false;

    /// <summary>Edit mode opens the name, size, price and status of the header; nothing covers the panel.</summary>
    [Reactive] public bool IsEditing { get; set; }
    [Reactive] public bool IsFreezeView { get; set; }
    [Reactive] public bool IsStatusToggleOpen { get; set; }

    /// <summary>The header's status list: each status opens the dialog that brings the local to it.</summary>
    public Status[] StatusTypes { get; } = [Status.Available, Status.Booked, Status.Sold];

    public ReactiveCommand<Unit, Unit> ReserveCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Status, Unit> SelectStatusCommand { get; }

    /// <summary>Edit in view mode; in edit mode, saves the local's fields and goes back to view mode.</summary>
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
        Local = await _premiseAppService.GetPremiseById(Local.Id) ?? Local;
        foreach (var name in new[] { nameof(Name), nameof(Size), nameof(Status), nameof(TotalPrice), nameof(TotalPaymentAmount), nameof(RestOfPayment), nameof(IsSoldOrReserved), nameof(SelectedClient), nameof(IsThereSelectedClient) })
            this.RaisePropertyChanged(name);
    }
}
