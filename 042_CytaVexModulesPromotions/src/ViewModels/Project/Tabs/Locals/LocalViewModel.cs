using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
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
    }

    public Guid ProjectId { get; set; }

    [Reactive] public GetPremiseDto Local { get; set; }

    public string Name => Local.Name;
    public int Size => Local.Size;
    public Status Status => Local.Status;
    public decimal? TotalPrice => Local.TotalPrice;
    public bool IsSoldOrReserved => Local.IsReservedOrSold;

    public ReactiveCommand<Unit, Unit> ReserveCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    private async Task ShowDialogAsync(Window dialog)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            await dialog.ShowDialog(owner);
        else
            dialog.Show();
        Local = await _premiseAppService.GetPremiseById(Local.Id) ?? Local;
        this.RaisePropertyChanged(nameof(Status));
        this.RaisePropertyChanged(nameof(IsSoldOrReserved));
    }
}
