using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Financing;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
///     Onglet <c>Crédit</c> : les dossiers de financement du contact
///     (<see cref="ICreditFileService.GetFilesAsync" />), chargés en différé (rôle
///     <see cref="LazyLoadedViewModelBase" />).
/// </summary>
public class ClientCreditTabViewModel : LazyLoadedViewModelBase
{
    private readonly ICreditFileService _credits;

    private readonly ClientOverviewViewModel _parentVm;

    /// <summary>Crée l'onglet du dossier crédit du contact de la vue d'ensemble.</summary>
    /// <param name="credits">Service des dossiers de crédit.</param>
    /// <param name="parentVm">Vue d'ensemble du contact (son identifiant et ses onglets).</param>
    public ClientCreditTabViewModel(ICreditFileService credits, ClientOverviewViewModel parentVm)
    {
        // Files starts empty so HasFiles can read Count before the first load completes, with no
        // null check.
        Files = [];
        _credits = credits;
        _parentVm = parentVm;

        OpenFileCommand = ReactiveCommand.CreateFromTask<ClientCreditRow>(async row =>
        {
            var entities = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // A null row, or a user who may not open credit files, makes the command do nothing
            // and skips the reload.
            if (row is null || !entities.CanOpen("creditfile")) return;

            await entities.OpenDetailAsync(new EntityRef("creditfile", row.Dto.Id));
            await OnLoadAsync();   // au retour de la fiche, les dossiers sont rechargés
        });

        BeginLoading();
    }

    /// <summary>Ouvre la fiche du dossier de crédit dans un onglet dédié.</summary>
    public ReactiveCommand<ClientCreditRow, Unit> OpenFileCommand { get; }

    /// <summary>Dossiers de crédit du contact.</summary>
    [Reactive]
    public ObservableCollection<ClientCreditRow> Files
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>
    ///     Au moins un dossier de crédit — alimente l'état vide de l'onglet.
    /// </summary>
    public bool HasFiles => Files.Count > 0;

    /// <summary>
    ///     Charge les dossiers de crédit du contact.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // Échec attrapé et journalisé.
        try
        {
            var files = await _credits.GetFilesAsync(new CreditFileFilterDto
            {
                ClientId = _parentVm.Id
            });
            // The collection is replaced rather than edited in place, so the view sees a single
            // property change for the whole list.
            Files = new ObservableCollection<ClientCreditRow>(
                files.Select(dto => new ClientCreditRow(dto)));
            // HasFiles is derived from Files and raises nothing itself, so it has to be announced
            // after the swap.
            this.RaisePropertyChanged(nameof(HasFiles));
        }
        catch (Exception ex)
        {
            // On failure the previous Files stay on screen and HasFiles is not raised; the error
            // is only logged.
            AppLog.Error(ex, "Chargement des dossiers de crédit du client {ClientId}", _parentVm.Id);
        }
    }
}
