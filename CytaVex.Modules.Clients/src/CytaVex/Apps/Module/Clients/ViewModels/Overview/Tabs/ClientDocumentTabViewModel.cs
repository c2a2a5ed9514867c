using System.Collections.ObjectModel;
using CytaVex.Files;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using File = CytaVex.Files.File;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
///     Onglet <c>Documents</c> du contact : ses fichiers, paginés en mémoire.
/// </summary>
public class ClientDocumentTabViewModel : PagedListViewModelBase
{
    private readonly IFilesService _filesService;
    private readonly ClientOverviewViewModel _parentVm;

    /// <summary>Fichiers du contact (pagination en mémoire).</summary>
    private List<File> _filtered = [];

    public ClientDocumentTabViewModel(IFilesService filesService, ClientOverviewViewModel parentVm)
    {
        _filesService = filesService;
        _parentVm = parentVm;
        BeginLoading();
    }

    /// <inheritdoc />
    protected override async Task OnLoadAsync()
    {
        // The contact's whole file list is fetched once here; page changes later only slice this
        // list in memory.
        _filtered = await _filesService.GetAllFileByClient(_parentVm.Client.Dto.Id);
        CurrentPage = 1;                  // un rechargement repart de la première page
        Slice();
    }

    /// <summary>Documents du contact.</summary>
    [Reactive]
    public ObservableCollection<File> DocumentsList
    {
        get;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    /// <summary>Au moins un document du contact — pilote l'état vide de l'onglet.</summary>
    public bool HasDocuments => _filtered.Count > 0;

    /// <summary>
    ///     Changement de page : re-tranche la liste déjà chargée, sans rappel au service.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>Tranche la liste complète, affiche la page courante.</summary>
    private void Slice()
    {
        // If the list shrank and the current page now starts past its end, go back to page one.
        // With 12 files, a page size of 10 and page 3, the skip is 20, which is at least 12, so
        // page 1 is shown.
        if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
            CurrentPage = 1;

        var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        DocumentsList = new ObservableCollection<File>(page);
        UpdatePagingTotals(_filtered.Count, page.Count);
        // HasDocuments reads _filtered, so it is announced again after each slice.
        this.RaisePropertyChanged(nameof(HasDocuments));
    }
}
