using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Le journal de chantier trié par jour : chaque ligne est un jour rédigé, le compte
/// rendu du jour s'ouvre d'un clic, ou s'imprime.
/// </summary>
/// <param name="journals">Les journaux de chantier.</param>
/// <param name="construction">L'opération chantier.</param>
public partial class SiteJournalViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly ISiteJournalService _journals;
    private readonly IConstructionAppService _construction;

    /// <summary>Le chantier en cours de suivi.</summary>
    [Reactive]
    public CarrierRef? SelectedCarrier { get; set; }

    /// <summary>Le jour sur lequel on rédige — aujourd'hui par défaut.</summary>
    [Reactive]
    public DateTime? SelectedDate { get; set; } = DateTime.Today;

    /// <summary>Les jours déjà rédigés.</summary>
    [Reactive]
    public ObservableCollection<SiteJournalRow> Rows { get; set; } = new();

    /// <summary>S'il y a des comptes rendus.</summary>
    public bool HasRows => Rows.Count > 0;

    public bool HasSite => SelectedCarrier is not null;

    /// <summary>La synthèse affichée au-dessus de la liste.</summary>
    [Reactive]
    public string SummaryText { get; set; } = string.Empty;

    /// <summary>Recharge les comptes rendus.</summary>
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>Rédige le compte rendu du jour choisi.</summary>
    public ReactiveCommand<Unit, Unit> WriteDayCommand { get; }

    /// <summary>Ouvre un compte rendu.</summary>
    public ReactiveCommand<SiteJournalRow, Unit> OpenCommand { get; }

    /// <summary>Imprime un compte rendu.</summary>
    public ReactiveCommand<SiteJournalRow, Unit> PrintCommand { get; }

    public SiteJournalViewModel(ISiteJournalService journals, IConstructionAppService construction, IScreen? screen = null, CarrierRef? preselectedCarrier = null)
    {
        _journals = journals;
        _construction = construction;
        HostScreen = screen;

        SelectedCarrier = preselectedCarrier;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // If the date picker is cleared, today's report is written.
        WriteDayCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(SelectedDate ?? DateTime.Today));
        // A null row does nothing. Opening and writing both go through OpenAsync, keyed by the
        // day's date.
        OpenCommand = ReactiveCommand.CreateFromTask<SiteJournalRow>(row => row is null ? Task.CompletedTask : OpenAsync(row.Dto.Date));
        PrintCommand = ReactiveCommand.CreateFromTask<SiteJournalRow>(PrintAsync);

        // Skip(1) ignores the value emitted at subscription, the preselected site, because
        // BeginLoading already loads it. Later site changes reload the list.
        this.WhenAnyValue(x => x.SelectedCarrier).Skip(1).Subscribe(_ => LoadAsync());
        BeginLoading();
    }

    /// <inheritdoc />
    public string UrlPathSegment => "site-journal";

    /// <inheritdoc />
    public IScreen HostScreen { get; }

    /// <inheritdoc />
    protected override Task OnLoadAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // With no site, the list and the summary are emptied and the flags refreshed so the view
        // shows the empty state.
        if (SelectedCarrier is not { } carrier)
        {
            Rows = new ObservableCollection<SiteJournalRow>();
            SummaryText = string.Empty;
            RaiseState();
            return;
        }
        ClearLoadError();
        try
        {
            var journals = await _journals.GetForSiteAsync(carrier);
            // A site left while its days load drops them.
            if (SelectedCarrier != carrier) return;
            // The collection is replaced, not refilled. HasRows reads Rows.Count and does not
            // notify by itself, so RaiseState must follow.
            Rows = new ObservableCollection<SiteJournalRow>(journals.Select(j => new SiteJournalRow(j)));
            SummaryText = Plural.Sentence(journals.Count, "JournalDayOne", "JournalDayMany");
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
            // The exception message is also used as the localization key for the inline load
            // error.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        // This runs after success and after failure, so HasRows and HasSite always match the
        // current Rows.
        RaiseState();
    }

    private void RaiseState()
    {
        // These computed properties have no notifying setter and must be raised by hand.
        foreach (var name in new[] { nameof(HasRows), nameof(HasSite) })
            this.RaisePropertyChanged(name);
    }

    private async Task OpenAsync(DateTime date)
    {
        if (SelectedCarrier is not { } carrier)
            return;
        try
        {
            var dto = await _journals.ComposeAsync(carrier, date);
            var vm = (AddEditSiteJournalViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditSiteJournalViewModel), new SiteJournalEditorContext(dto));
            await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditSiteJournalViewModel>(vm, false, false, true, true);
            // The list is reloaded after the panel call returns, so a day written or changed there
            // shows up.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task PrintAsync(SiteJournalRow row)
    {
        if (row is null)
            return;
        try
        {
            await _journals.PrintAsync(row.Dto.Id);
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }
}
