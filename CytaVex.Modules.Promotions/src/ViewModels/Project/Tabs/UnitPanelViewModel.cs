using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Crm;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs;

/// <summary>
/// What the side panels of a local and of a parking space share: the reservation, sale and
/// cancellation dialogs (which take any unit), the header's edit mode and status list, the
/// contract print and the close button. The panel itself reads and saves its unit.
/// </summary>
public abstract class UnitPanelViewModel : ViewModelBase
{
    protected UnitPanelViewModel(Guid projectId, PropertyKind kind)
    {
        ProjectId = projectId;
        ReserveCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ReserveAppartment(UnitDto)));
        ConfirmCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new ConfirmAppartment(UnitDto)));
        CancelCommand = ReactiveCommand.CreateFromTask(() => ShowDialogAsync(new CancelAppartment(UnitDto)));
        SelectStatusCommand = ReactiveCommand.CreateFromTask<Status>(status =>
        {
            IsStatusToggleOpen = false;
            return status switch
            {
                Status.Booked => ShowDialogAsync(new ReserveAppartment(UnitDto)),
                Status.Sold => ShowDialogAsync(new ConfirmAppartment(UnitDto)),
                Status.Available when IsSoldOrReserved => ShowDialogAsync(new CancelAppartment(UnitDto)),
                _ => Task.CompletedTask
            };
        });
        EditSaveCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (IsEditing)
            {
                await SaveAsync();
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
            ApplicationServiceProvider.CreatePerCallService<IContractDocumentService>().OpenUnitReservationAsync(kind, UnitId));
        ClosePageCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));
    }

    public Guid ProjectId { get; set; }

    /// <summary>The unit's DTO, as the dialogs take it.</summary>
    protected abstract object UnitDto { get; }
    protected abstract Guid UnitId { get; }
    public abstract bool IsSoldOrReserved { get; }

    /// <summary>Saves the header's fields.</summary>
    protected abstract Task SaveAsync();

    /// <summary>Reads the unit again and tells the view its figures changed.</summary>
    protected abstract Task ReloadAsync();

    /// <summary>Edit mode opens the header's fields; nothing covers the panel.</summary>
    [Reactive] public bool IsEditing { get; set; }
    [Reactive] public bool IsFreezeView { get; set; }
    [Reactive] public bool IsStatusToggleOpen { get; set; }

    /// <summary>The header's status list: each status opens the dialog that brings the unit to it.</summary>
    public Status[] StatusTypes { get; } = [Status.Available, Status.Booked, Status.Sold];

    public ReactiveCommand<Unit, Unit> ReserveCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Status, Unit> SelectStatusCommand { get; }

    /// <summary>Edit in view mode; in edit mode, saves the unit's fields and goes back to view mode.</summary>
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
}
