/*
 * Loads one site's PVs and receptions and turns them into rows for the view. PVs are paged out of
 * the in-memory `_allPvs` list, while receptions are shown in full. Every command either opens an
 * editor or a confirmation dialog, or calls a reception service directly. After a successful
 * change, the command reloads both lists through `LoadAsync`. Failures end up in `ErrorMessage`,
 * which is looked up in the localizer using the exception message as the key.
 */
using System.Collections.ObjectModel;
using System.Reactive;

using Avalonia.Controls.ApplicationLifetimes;

using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Helpers;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Les actes formels d'un chantier : les PV et les réceptions,
/// chacun avec son état et sa signature.
/// </summary>
public class SiteActsViewModel : PagedListViewModelBase
{
    private readonly ISitePvAppService _pvs;
    private readonly ISitePvDocumentService _pvDocuments;
    private readonly IReceptionAppService _receptions;
    /// <summary>
    /// Fixed at construction from the context; every service call and editor context uses this site
    /// reference.
    /// </summary>
    private readonly CarrierRef _site;

    /// <summary>Les PV complets du chantier; la page n'en montre qu'une tranche.</summary>
    private List<SitePvRow> _allPvs = new();

    public CarrierRef Site => _site;

    public SiteActsViewModel(
        ISitePvAppService pvs,
        ISitePvDocumentService pvDocuments,
        IReceptionAppService receptions,
        SiteActsContext context)
    {
        _pvs = pvs;
        _pvDocuments = pvDocuments;
        _receptions = receptions;
        _site = context.Site;

        // A null DTO opens the PV editor in create mode. `EditPvCommand` also passes null when the
        // row is null, so it falls back to creating a new PV.
        AddPvCommand = ReactiveCommand.CreateFromTask(() => EditPvAsync(null));
        EditPvCommand = ReactiveCommand.CreateFromTask<SitePvRow>(row => EditPvAsync(row?.Dto));
        PrintPvCommand = ReactiveCommand.CreateFromTask<SitePvRow>(PrintPvAsync);
        DeletePvCommand = ReactiveCommand.CreateFromTask<SitePvRow>(DeletePvAsync);

        AddReceptionCommand = ReactiveCommand.CreateFromTask(AddReceptionAsync);
        EditReceptionCommand = ReactiveCommand.CreateFromTask<ReceptionRow>(EditReceptionAsync);
        SignCommand = ReactiveCommand.CreateFromTask<ReceptionRow>(SignAsync);
        // Only prepares a pending row for a decision: it clears the previous reason and raises the
        // row's `IsDeciding` flag. The decision itself is sent by `ApproveCommand` or
        // `RefuseCommand`.
        BeginDecideCommand = ReactiveCommand.Create<ReceptionRow>(row =>
        {
            if (row == null || !row.IsPending)
            {
                return;
            }

            row.ReasonInput = string.Empty;
            row.IsDeciding = true;
        });
        ApproveCommand = ReactiveCommand.CreateFromTask<ReceptionRow>(row => DecideAsync(row, true));
        RefuseCommand = ReactiveCommand.CreateFromTask<ReceptionRow>(row => DecideAsync(row, false));
        RectifyCommand = ReactiveCommand.CreateFromTask<ReceptionRow>(RectifyAsync);
        DeleteDraftCommand = ReactiveCommand.CreateFromTask<ReceptionRow>(DeleteDraftAsync);
        // The `?.` together with `== true` skips both a null row and a row without an archive, so
        // `OpenUrl` only receives a row that reports `HasArchive`.
        OpenArchiveCommand = ReactiveCommand.Create<ReceptionRow>(row =>
        {
            if (row?.HasArchive == true)
            {
                UrlUtils.OpenUrl(row.Dto.ArchivePath);
            }
        });

        // Runs after every command is assigned, so anything the load triggers already finds the
        // commands in place.
        BeginLoading();
    }

    [Reactive]
    public ObservableCollection<SitePvRow> Pvs { get; set; } = new();

    /// <inheritdoc />
    /// <remarks>
    /// Les PV viennent d'une lecture bornée dont l'étendue n'entre pas dans la requête
    /// paginée : la page travaille sur la collection chargée.
    /// </remarks>
    protected override Task LoadPageAsync()
    {
        SlicePvs();
        return Task.CompletedTask;
    }

    /// <summary>Découpe la collection chargée à la page affichée.</summary>
    private void SlicePvs()
    {
        // When the page's skip count reaches or passes the loaded count, that page would be empty,
        // so the view falls back to page 1. Example: a skip of 20 with 15 PVs resets to page 1.
        // Page 1 itself is never reset, so an empty list still sits on page 1.
        if (CurrentPage > 1 && PageSkipCount >= _allPvs.Count)
        {
            CurrentPage = 1;
        }

        var window = _allPvs.Skip(PageSkipCount).Take(PageSize).ToList();
        // Assigns a new collection rather than editing the old one, so the `[Reactive]` setter
        // notifies the view once per slice.
        Pvs = new ObservableCollection<SitePvRow>(window);
        // Passes both the full total and the visible count, so the pager can show the overall size
        // even though only one window is held in `Pvs`.
        UpdatePagingTotals(_allPvs.Count, window.Count);
        // `HasPvs` is computed from `_allPvs` and has no setter, so its change has to be raised by
        // hand.
        this.RaisePropertyChanged(nameof(HasPvs));
    }

    [Reactive]
    public ObservableCollection<ReceptionRow> Receptions { get; set; } = new();

    /// <summary>
    /// Reads the full list, not the current window, so it stays true on any page as long as the
    /// site has PVs.
    /// </summary>
    public bool HasPvs => _allPvs.Count > 0;

    public bool HasReceptions => Receptions.Count > 0;

    [Reactive]
    public string ErrorMessage { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public ReactiveCommand<Unit, Unit> AddPvCommand { get; }

    public ReactiveCommand<SitePvRow, Unit> EditPvCommand { get; }

    public ReactiveCommand<SitePvRow, Unit> PrintPvCommand { get; }

    public ReactiveCommand<SitePvRow, Unit> DeletePvCommand { get; }

    public ReactiveCommand<Unit, Unit> AddReceptionCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> EditReceptionCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> SignCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> BeginDecideCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> ApproveCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> RefuseCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> RectifyCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> DeleteDraftCommand { get; }

    public ReactiveCommand<ReceptionRow, Unit> OpenArchiveCommand { get; }

    protected override async Task OnLoadAsync()
    {
        await LoadAsync();
        Loaded();
    }

    private async Task LoadAsync()
    {
        try
        {
            ErrorMessage = string.Empty;

            // PVs are fetched before receptions. If the PV call throws, the reception fetch is
            // skipped and `Receptions` keeps its previous contents.
            var pvs = await _pvs.GetAsync(_site);
            _allPvs = pvs.Select(dto => new SitePvRow(dto)).ToList();

            // Un rechargement recommence en première page : les actes changent souvent
            // le compte, et une page calée sur un total ancien serait une page vide.
            CurrentPage = 1;
            SlicePvs();

            var receptions = await _receptions.GetAsync(_site);
            Receptions = new ObservableCollection<ReceptionRow>(receptions.Select(dto => new ReceptionRow(dto)));
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Chargement des actes du chantier");
            // The exception message is used as the localization key, so the text shown depends on
            // that message matching an entry.
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
        }

        // These notifications are raised whether the load succeeded or failed, because all three
        // properties are computed and have no notifying setter.
        this.RaisePropertyChanged(nameof(HasPvs));
        this.RaisePropertyChanged(nameof(HasReceptions));
        this.RaisePropertyChanged(nameof(HasError));
    }

    private async Task EditPvAsync(SitePvDto? edit)
    {
        // The editor context carries the site and the DTO being edited; a null DTO means a new PV.
        var viewModel = (AddEditSitePvViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditSitePvViewModel), new SitePvEditorContext(_site, edit));

        var created = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditSitePvViewModel>(
            viewModel);

        // A null result means the panel closed without producing an entry, so the lists are not
        // reloaded.
        if (created == null)
        {
            return;
        }

        await LoadAsync();
    }

    private async Task PrintPvAsync(SitePvRow? row)
    {
        if (row == null)
        {
            return;
        }

        // Errors from opening the document are caught and reported through `RunAsync`, like any
        // other action.
        await RunAsync(() => _pvDocuments.OpenAsync(row.Dto.Id));
    }

    private async Task DeletePvAsync(SitePvRow? row)
    {
        if (row == null)
        {
            return;
        }

        // Without a classic desktop lifetime there is no main window to own the dialog, so the
        // command returns without asking for confirmation and without deleting.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        // The delete and the reload only run if the dialog invokes `deleteTask`. They are wrapped
        // in `RunAsync` so a failure lands in `ErrorMessage`, and the last argument is a no-op
        // callback.
        var confirmation = new ConfirmationViewModel(
            deleteTask: () => RunAsync(async () =>
            {
                await _pvs.DeleteAsync(row.Dto.Id);
                await LoadAsync();
            }),
            message: string.Format(LanguageLocalizer.Instance["PvDeleteConfirmFormat"], row.Number),
            actionType: ConfirmationNature.Warning,
            null,
            () => Task.CompletedTask);

        var window = new ConfirmationWindow { DataContext = confirmation };
        await window.ShowDialog(desktop.MainWindow);
    }

    private async Task AddReceptionAsync()
    {
        await OpenReceptionEditorAsync(null);
    }

    private async Task EditReceptionAsync(ReceptionRow? row)
    {
        // Only draft receptions can be opened in the editor; any other state is ignored.
        if (row == null || !row.IsDraft)
        {
            return;
        }

        await OpenReceptionEditorAsync(row.Dto);
    }

    private async Task OpenReceptionEditorAsync(ReceptionDto? edit)
    {
        var viewModel = (AddEditReceptionViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditReceptionViewModel), new ReceptionEditorContext(_site, edit));

        var created = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditReceptionViewModel>(
            viewModel);

        if (created == null)
        {
            return;
        }

        await LoadAsync();
    }

    private async Task SignAsync(ReceptionRow? row)
    {
        if (row == null || !row.IsDraft)
        {
            return;
        }

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        // Signing reuses the confirmation dialog with an informational nature; here the
        // `deleteTask` slot carries the signing call followed by a reload.
        var confirmation = new ConfirmationViewModel(
            deleteTask: () => RunAsync(async () =>
            {
                await _receptions.SignAsync(row.Dto.Id);
                await LoadAsync();
            }),
            message: string.Format(LanguageLocalizer.Instance["ReceptionSignConfirmFormat"], row.Number),
            actionType: ConfirmationNature.Information,
            null,
            () => Task.CompletedTask);

        var window = new ConfirmationWindow { DataContext = confirmation };
        await window.ShowDialog(desktop.MainWindow);
    }

    private async Task DecideAsync(ReceptionRow? row, bool approved)
    {
        if (row == null || !row.IsPending)
        {
            return;
        }

        await RunAsync(async () =>
        {
            // A blank reason is sent as null and any other reason is trimmed. For example, "  late
            // " becomes "late", and "   " becomes null.
            await _receptions.ApplySignDecisionAsync(
                row.Dto.Id,
                approved,
                string.IsNullOrWhiteSpace(row.ReasonInput) ? null : row.ReasonInput.Trim());
            await LoadAsync();
        });
    }

    private async Task RectifyAsync(ReceptionRow? row)
    {
        // Rectification is offered only for signed receptions; drafts and pending rows are
        // ignored.
        if (row == null || !row.IsSigned)
        {
            return;
        }

        await RunAsync(async () =>
        {
            await _receptions.RectifyAsync(row.Dto.Id);
            await LoadAsync();
        });
    }

    private async Task DeleteDraftAsync(ReceptionRow? row)
    {
        // Unlike PV deletion, removing a draft reception goes through no confirmation dialog.
        if (row == null || !row.IsDraft)
        {
            return;
        }

        await RunAsync(async () =>
        {
            await _receptions.DeleteDraftAsync(row.Dto.Id);
            await LoadAsync();
        });
    }

    /// <summary>
    /// Clears the previous error before running the action, then catches any exception the action
    /// throws and logs it under a shared label. A reload failure inside the action is already
    /// caught by `LoadAsync`, which sets its own message, so nothing reaches this catch in that
    /// case.
    /// </summary>
    private async Task RunAsync(Func<Task> action)
    {
        try
        {
            ErrorMessage = string.Empty;
            await action();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Acte de chantier");
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
        }

        // Raised after both the success and the failure paths, so clearing or setting the error
        // always reaches the view.
        this.RaisePropertyChanged(nameof(HasError));
    }
}
