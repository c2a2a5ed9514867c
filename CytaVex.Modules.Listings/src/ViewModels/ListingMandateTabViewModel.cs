/*
 * This view model backs a listing's mandate tab. After lazy loading, it fetches the listing's
 * mandates as rows plus the current mandate, and exposes derived flags and an expiry warning.
 * Commands open an editor in a sliding panel for a new or existing mandate, print a row's mandate,
 * or terminate one after confirmation. Editing and terminating finish by calling RefreshAsync,
 * which re-raises notifications for the computed properties. A semaphore admits one editor at a
 * time.
 */
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Onglet « Mandat & Honoraires » : mandat en vigueur, historique, et création d'un
/// nouveau mandat via le formulaire de droite.
/// </summary>
public class ListingMandateTabViewModel : LazyLoadedViewModelBase
{
    private readonly IListingMandateAppService _mandates;
    private readonly ListingDto _listing;
    /// <summary>
    /// Single-slot lock. OpenEditorAsync tries it without waiting, so a second click while the
    /// editor is open is dropped rather than queued.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    [Reactive] public List<ListingMandateRow> Rows { get; set; } = [];
    public bool HasRows => Rows.Count > 0;
    [Reactive] public ListingMandateDto? Current { get; set; }

    /// <summary>
    /// Stays false until loading has finished, so the no-mandate state is not shown while data is
    /// still arriving.
    /// </summary>
    public bool HasNoCurrentMandate => IsLoaded && Current is null;
    public bool IsExpiringSoon => Current?.IsExpiringSoon == true;

    public string ExpiryWarningText
    {
        get
        {
            var current = Current;
            // DaysLeft is clamped at zero, so a mandate already past its last day reads as zero
            // days rather than a negative count.
            return current is null ? string.Empty : string.Format(LanguageLocalizer.Instance["MandateExpiresInFormat"], Plural.Format(Math.Max(0, current.DaysLeft), "CountDayOne", "CountDayMany"), FrenchTypography.ShortDate(current.LastDay));
        }
    }

    public ReactiveCommand<Unit, Unit> NewMandateCommand { get; }
    public ReactiveCommand<ListingMandateRow, Unit> EditCommand { get; }
    public ReactiveCommand<ListingMandateRow, Unit> TerminateCommand { get; }
    public ReactiveCommand<ListingMandateRow, Unit> PrintCommand { get; }

    public ListingMandateTabViewModel(IListingMandateAppService mandates, ListingDto listing)
    {
        _mandates = mandates;
        _listing = listing;
        NewMandateCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        EditCommand = ReactiveCommand.CreateFromTask<ListingMandateRow>(row => OpenEditorAsync(row.Dto));
        TerminateCommand = ReactiveCommand.CreateFromTask<ListingMandateRow>(TerminateAsync);
        PrintCommand = ReactiveCommand.CreateFromTask<ListingMandateRow>(PrintAsync);
        // Starts the lazy load. OnLoadAsync then fills the rows and current mandate before marking
        // the tab loaded.
        BeginLoading();
    }

    protected override async Task OnLoadAsync() { await RefreshAsync(); Loaded(true); }

    private async Task RefreshAsync()
    {
        var mandates = await _mandates.GetForListingAsync(_listing.Id);
        Rows = [.. mandates.Select(dto => new ListingMandateRow(dto))];
        Current = await _mandates.GetCurrentAsync(_listing.Id);
        // These getters derive from Rows, Current and IsLoaded but raise no notifications of their
        // own, so they are raised here after both fetches complete.
        this.RaisePropertyChanged(nameof(HasRows));
        this.RaisePropertyChanged(nameof(HasNoCurrentMandate));
        this.RaisePropertyChanged(nameof(IsExpiringSoon));
        this.RaisePropertyChanged(nameof(ExpiryWarningText));
    }

    private async Task OpenEditorAsync(ListingMandateDto? edit)
    {
        // A zero timeout makes WaitAsync return false at once when the lock is held, in which case
        // nothing is opened.
        if (!await _navigationLock.WaitAsync(0))
            return;
        try
        {
            var vm = (AddEditMandateViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditMandateViewModel), new MandateEditorContext(_listing.Id, edit));
            await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditMandateViewModel>(vm, false, false, true, true);
            // Reloads once the sliding-panel call completes, so the list and current mandate
            // reflect whatever the editor saved.
            await RefreshAsync();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Éditeur de mandat");
            // The exception message is used as a localization key for the text shown to the user.
            DisplayError(LanguageLocalizer.Instance[exception.Message]);
        }
        finally
        {
            // Released in finally so that a failed editor does not block later openings.
            _navigationLock.Release();
        }
    }

    /// <summary>Impression du mandat de la ligne.</summary>
    private async Task PrintAsync(ListingMandateRow row)
    {
        if (row is null) return;
        try { await ApplicationServiceProvider.CreatePerCallService<IMandateDocumentService>().OpenAsync(row.Dto.Id); }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Impression du mandat {Number}", row.Number);
            DisplayError(LanguageLocalizer.Instance[exception.Message]);
        }
    }

    /// <summary>Résiliation explicite (bouton par ligne, actif uniquement), confirmée.</summary>
    private async Task TerminateAsync(ListingMandateRow row)
    {
        if (row is null || !row.CanTerminate) return;
        // The confirmation dialog needs the desktop main window as its owner. Under any other
        // lifetime the command does nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lt) return;
        var dialog = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(async () =>
            {
                // Termination and reload run inside the confirmation callback, so they happen only
                // once the user confirms. Failures here are displayed but not logged.
                try { await _mandates.TerminateAsync(row.Dto.Id, LanguageLocalizer.Instance["MandateTerminatedByAgency"]); await RefreshAsync(); }
                catch (Exception exception) { DisplayError(LanguageLocalizer.Instance[exception.Message]); }
            }, LanguageLocalizer.Instance["MandateTerminateConfirm"], ConfirmationNature.Delete, LanguageLocalizer.Instance["MandateTerminate"])
        };
        await dialog.ShowDialog(lt.MainWindow!);
    }
}
