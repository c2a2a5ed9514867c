/*
 * Lists stranded and lost documents from the repatriation service and offers commands to
 * repatriate every file on this machine, repatriate one, mark one lost or mark one found. Each
 * command clears Error, calls the service, logs any exception and shows its localized message,
 * then reloads both lists through RefreshAsync whether or not the call failed. The Has*, IsDone
 * and HereCount properties are computed from the lists and strings, and bindings only learn of new
 * values when Raise runs at the end of each refresh. OnLoadAsync runs the same refresh for the
 * initial load.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// Page "repatrier les documents égarés". Affiche la liste des fichiers en fuite,
/// permet de les récupérer un par un, de tout récupérer d'un coup, ou de renoncer
/// sur les introuvables.
/// </summary>
public class RepatriateFilesViewModel : LazyLoadedViewModelBase
{
    private readonly IFileRepatriationService _repatriation;

    public RepatriateFilesViewModel(IFileRepatriationService repatriation)
    {
        _repatriation = repatriation;
        RepatriateAllCommand = ReactiveCommand.CreateFromTask(RepatriateAllAsync);
        RepatriateCommand = ReactiveCommand.CreateFromTask<StrandedFileRow>(RepatriateOneAsync);
        MarkLostCommand = ReactiveCommand.CreateFromTask<StrandedFileRow>(MarkLostAsync);
        MarkFoundCommand = ReactiveCommand.CreateFromTask<StrandedFileRow>(MarkFoundAsync);
        BeginLoading();
    }

    /// <summary>Fichiers en fuite.</summary>
    [Reactive] public ObservableCollection<StrandedFileRow> Files { get; set; } = new();

    /// <summary>Introuvables, comptées à part.</summary>
    [Reactive] public ObservableCollection<StrandedFileRow> Lost { get; set; } = new();
    [Reactive] public string Report { get; set; } = string.Empty;
    [Reactive] public string Error { get; set; } = string.Empty;
    /// <summary>
    /// None of these computed properties raises its own change notice; each stays current on screen
    /// only because Raise announces them after every refresh.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool HasReport => !string.IsNullOrEmpty(Report);
    public bool HasFiles => Files.Count > 0;
    public bool HasLost => Lost.Count > 0;
    public bool IsDone => Files.Count == 0;
    /// <summary>
    /// Scans Files on every read: three rows with two on this machine give 2, and HasHere is then
    /// true.
    /// </summary>
    public int HereCount => Files.Count(row => row.IsOnThisMachine);
    public bool HasHere => HereCount > 0;

    public ReactiveCommand<Unit, Unit> RepatriateAllCommand { get; }
    public ReactiveCommand<StrandedFileRow, Unit> RepatriateCommand { get; }
    public ReactiveCommand<StrandedFileRow, Unit> MarkLostCommand { get; }
    public ReactiveCommand<StrandedFileRow, Unit> MarkFoundCommand { get; }

    protected override Task OnLoadAsync() => RefreshAsync();

    private async Task RefreshAsync()
    {
        try
        {
            var strandedDtos = await _repatriation.GetStrandedAsync();
            // The collection is replaced rather than cleared, so the setter notifies bindings. If
            // GetLostAsync throws after this line, Files is already new while Lost keeps its old
            // contents.
            Files = new ObservableCollection<StrandedFileRow>(
                strandedDtos.Select(dto => new StrandedFileRow { Dto = dto }));

            var lostDtos = await _repatriation.GetLostAsync();
            Lost = new ObservableCollection<StrandedFileRow>(
                lostDtos.Select(dto => new StrandedFileRow { Dto = dto }));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Listing the stranded documents");
            // The exception message itself is used as the localizer key.
            Error = LanguageLocalizer.Instance[ex.Message];
        }
        // Placed after the catch so the flags are announced even when listing failed.
        Raise();
    }

    private async Task RepatriateAllAsync()
    {
        try
        {
            // Only Error is cleared here, so the previous Report stays visible until this call
            // replaces it.
            Error = string.Empty;
            var result = await _repatriation.RepatriateFromThisMachineAsync();
            // With Moved 3 and NotHere 1, the moved sentence is followed by a space and the
            // not-here sentence. With NotHere 0, only the moved sentence is shown.
            Report = Plural.Sentence(result.Moved, "FilesRepatriatedOne", "FilesRepatriatedMany")
                     + (result.NotHere > 0
                         ? " " + Plural.Sentence(result.NotHere, "FilesNotHereOne", "FilesNotHereMany")
                         : string.Empty);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Repatriating the stranded documents");
            Error = LanguageLocalizer.Instance[ex.Message];
        }
        // Outside the try, so the lists reload even after a failed repatriation.
        await RefreshAsync();
    }

    private async Task RepatriateOneAsync(StrandedFileRow row)
    {
        try
        {
            Error = string.Empty;
            var moved = await _repatriation.RepatriateAsync(row.Id);
            // A false result means the file is not on this machine; it is reported as an error
            // rather than thrown.
            if (!moved)
                Error = LanguageLocalizer.Instance["FileNotOnThisMachine"];
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Repatriating document {Id}", row.Id);
            Error = LanguageLocalizer.Instance[ex.Message];
        }
        await RefreshAsync();
    }

    private async Task MarkLostAsync(StrandedFileRow row)
    {
        try
        {
            Error = string.Empty;
            await _repatriation.MarkLostAsync(row.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Marking document {Id} lost", row.Id);
            Error = LanguageLocalizer.Instance[ex.Message];
        }
        await RefreshAsync();
    }

    private async Task MarkFoundAsync(StrandedFileRow row)
    {
        try
        {
            Error = string.Empty;
            await _repatriation.MarkFoundAsync(row.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Marking document {Id} found", row.Id);
            Error = LanguageLocalizer.Instance[ex.Message];
        }
        await RefreshAsync();
    }

    /// <summary>
    /// HasError and HasReport derive from Error and Report but are announced only here, so their
    /// bindings update only once the refresh that follows each command completes.
    /// </summary>
    private void Raise()
    {
        this.RaisePropertyChanged(nameof(HasFiles));
        this.RaisePropertyChanged(nameof(HasLost));
        this.RaisePropertyChanged(nameof(IsDone));
        this.RaisePropertyChanged(nameof(HereCount));
        this.RaisePropertyChanged(nameof(HasHere));
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(HasReport));
    }
}
