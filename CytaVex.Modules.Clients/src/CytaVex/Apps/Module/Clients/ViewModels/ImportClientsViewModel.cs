/*
 * Picking a CSV file reads it whole as text, asks the import service for a preview, and keeps
 * every previewed row in a private list. The paging base class then shows that list one page at a
 * time. Running the import sends the DTOs of all rows, not just the visible page, clears the
 * preview and records whether any client was created. Several displayed values are computed
 * properties with no change tracking of their own, so RaiseDerived is called after counts,
 * problems or busy state change. Errors from reading or importing are shown in FileProblem instead
 * of failing the command.
 */
namespace CytaVex.Apps.Module.Clients.ViewModels;

using System.Collections.ObjectModel;
using System.Reactive;
using Apps.MVVM.Services.Localization;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

public class ImportClientsViewModel : Apps.MVVM.ViewModels.PagedListViewModelBase
{
    private readonly IClientImportAppService _import;
    /// <summary>
    /// Holds every previewed row, while Rows holds only the current page. It is replaced, never
    /// edited in place, on reset and after an import.
    /// </summary>
    private List<ImportRowModel> _all = new();

    public ImportClientsViewModel(IClientImportAppService import)
    {
        Rows = new ObservableCollection<ImportRowModel>();
        FileName = string.Empty;
        FileProblem = string.Empty;
        IgnoredColumns = string.Empty;
        ResultSummary = string.Empty;
        _import = import;

        // The picker needs the window so it can find its TopLevel and storage provider.
        ChooseFileCommand = ReactiveCommand.CreateFromTask<Window>(ChooseFileAsync);
        ImportCommand = ReactiveCommand.CreateFromTask(RunImportAsync);
        CloseCommand = ReactiveCommand.Create<Window>(window => window.Close());
    }

    /// <summary>True when something was actually imported, so the list refreshes.</summary>
    public bool AnythingImported { get; private set; }

    [Reactive] public ObservableCollection<ImportRowModel> Rows { get; set; }

    /// <summary>
    /// The rows are already in memory, so a page change only re-slices them synchronously.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>
    /// If the page lies past the end of _all, it falls back to page 1 rather than showing an empty
    /// page. For example, with 45 rows and a skip count of 40, the page holds the last 5 rows.
    /// </summary>
    private void Slice()
    {
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
        {
            CurrentPage = 1;
        }

        Rows = new ObservableCollection<ImportRowModel>(
            _all.Skip(PageSkipCount).Take(PageSize));
        UpdatePagingTotals(_all.Count, Rows.Count);
    }
    [Reactive] public bool HasRows { get; set; }
    [Reactive] public string FileName { get; set; }
    [Reactive] public bool IsBusy { get; set; }

    /// <summary>A file that could not be parsed at all — refused before any row.</summary>
    [Reactive] public string? FileProblem { get; set; }

    /// <summary>
    /// This is computed rather than reactive, so views only see it change when RaiseDerived runs.
    /// </summary>
    public bool HasFileProblem => !string.IsNullOrEmpty(FileProblem);

    [Reactive] public string? IgnoredColumns { get; set; }

    public bool HasIgnoredColumns => !string.IsNullOrEmpty(IgnoredColumns);

    [Reactive] public int NewCount { get; set; }

    [Reactive] public int SkippedCount { get; set; }

    public string PreviewSummary
    {
        get
        {
            var words = LanguageLocalizer.Instance;
            return $"{NewCount} {words["ImportWillCreate"]} · {SkippedCount} {words["ImportWillSkip"]}";
        }
    }

    /// <summary>
    /// Both counts and busy state feed this value, so RaiseDerived must follow any change to them.
    /// </summary>
    public bool CanImport => NewCount > 0 && !IsBusy;
    [Reactive] public string? ResultSummary { get; set; }
    public bool HasResult => !string.IsNullOrEmpty(ResultSummary);

    /// <summary>
    /// Clears everything a previous file left behind, except FileName, which the caller overwrites.
    /// </summary>
    private void Reset()
    {
        _all = new List<ImportRowModel>();
        Rows = new ObservableCollection<ImportRowModel>();
        HasRows = false;
        FileProblem = string.Empty;
        IgnoredColumns = string.Empty;
        ResultSummary = string.Empty;
        NewCount = 0;
        SkippedCount = 0;
        RaiseDerived();
    }

    private void RaiseDerived()
    {
        this.RaisePropertyChanged(nameof(HasFileProblem));
        this.RaisePropertyChanged(nameof(HasIgnoredColumns));
        this.RaisePropertyChanged(nameof(PreviewSummary));
        this.RaisePropertyChanged(nameof(CanImport));
        this.RaisePropertyChanged(nameof(HasResult));
    }

    private async Task ChooseFileAsync(Window window)
    {
        var top = TopLevel.GetTopLevel(window);
        if (top is null)
        {
            return;
        }

        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("CSV") { Patterns = new[] { "*.csv", "*.txt" } } },
        });
        // A cancelled picker returns before Reset, so the previous preview stays on screen.
        if (files.Count == 0)
        {
            return;
        }

        Reset();
        IsBusy = true;
        try
        {
            var file = files[0];
            FileName = file.Name;
            await using var stream = await file.OpenReadAsync();
            // The true argument lets a byte order mark override UTF-8.
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true);
            var csv = await reader.ReadToEndAsync();

            var preview = await _import.PreviewAsync(csv);
            // A non-empty Problem means the whole file was refused, so no rows are loaded; the
            // finally block still clears IsBusy.
            if (!string.IsNullOrEmpty(preview.Problem))
            {
                FileProblem = preview.Problem;
                return;
            }

            _all = preview.Rows.Select(r => new ImportRowModel(r)).ToList();
            // A new file always starts on the first page.
            CurrentPage = 1;
            Slice();
            HasRows = _all.Count > 0;
            NewCount = _all.Count(r => r.IsNew);
            // Every row that is not new counts as skipped; for example, 12 rows with 9 new gives 3
            // skipped.
            SkippedCount = _all.Count - NewCount;
            IgnoredColumns = preview.IgnoredColumns.Count == 0
                ? string.Empty
                : string.Join(", ", preview.IgnoredColumns);
        }
        catch (Exception ex)
        {
            // A dead file or a stream that stops reading is a normal way to fail here —
            // say so on the page rather than letting a command error tear it all down.
            FileProblem = ex.Message;
        }
        finally
        {
            IsBusy = false;
            RaiseDerived();
        }
    }

    private async Task RunImportAsync()
    {
        // No canExecute is wired to the command, so this check is what blocks an empty or
        // concurrent import.
        if (!CanImport)
        {
            return;
        }

        IsBusy = true;
        // Raised now so CanImport turns false while the import runs.
        RaiseDerived();
        try
        {
            var result = await _import.ImportAsync(_all.Select(r => r.Dto).ToList());

            var words = LanguageLocalizer.Instance;
            // For example, 7 created and 2 failures read as "7 ImportCreated · 2 BulkFailed" in
            // the current language.
            ResultSummary = $"{result.Created} {words["ImportCreated"]}";
            if (result.Failures.Count > 0)
            {
                ResultSummary += $" · {result.Failures.Count} {words["BulkFailed"]}";
            }

            // Only an actual import counts — a file whose rows were all duplicates leaves
            // the list untouched, and reloading it would just be a flicker.
            AnythingImported = result.Created > 0;

            // What is on screen is now spent.
            _all = new List<ImportRowModel>();
            Rows = new ObservableCollection<ImportRowModel>();
            HasRows = false;
            // Zero totals keep the paging controls consistent with the emptied list.
            UpdatePagingTotals(0, 0);
            NewCount = 0;
        }
        catch (Exception ex)
        {
            // On failure the rows and NewCount are kept, so CanImport stays true and the import
            // can be run again.
            FileProblem = ex.Message;
        }
        finally
        {
            IsBusy = false;
            RaiseDerived();
        }
    }

    public ReactiveCommand<Window, Unit> ChooseFileCommand { get; }

    public ReactiveCommand<Unit, Unit> ImportCommand { get; }

    public ReactiveCommand<Window, Unit> CloseCommand { get; }
}
