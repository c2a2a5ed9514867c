/*
 * Edits one day of a site journal: weather, notes, head count, and lines split into attendance,
 * works and incidents collections. The constructor sorts the journal's lines into those three
 * collections by kind. Build flattens them back into a SiteJournalDto, dropping blank lines.
 * Saving, closing the day and printing all go through ISiteJournalService. Each of them replaces
 * _journal with the journal the service returns, so later calls use the stored Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Opens the journal editor on a given day's journal.</summary>
public sealed record SiteJournalEditorContext(SiteJournalDto Journal);

/// <summary>An editable line of the site journal.</summary>
public sealed class JournalLineInput : ReactiveObject
{
    /// <summary>
    /// Kind is fixed when the line is created; only Text can be edited afterwards.
    /// </summary>
    public JournalLineInput(SiteJournalLineKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }

    public SiteJournalLineKind Kind { get; }

    [Reactive] public string Text { get; set; }
}

/// <summary>
/// Editor for the day's site log (main courante). The journal is a register of three line kinds
/// (attendance, works, incidents) rather than free text.
///
/// <c>IsOpen</c> / <c>IsClosed</c> let the view show a closed day read-only.
/// </summary>
public class AddEditSiteJournalViewModel : ViewModelBase
{
    private readonly ISiteJournalService _journals;
    /// <summary>
    /// _journal starts as the context's journal and is overwritten after each save or close with
    /// the service's result.
    /// </summary>
    private SiteJournalDto _journal;

    public AddEditSiteJournalViewModel(ISiteJournalService journals, SiteJournalEditorContext context)
    {

        _journals = journals;
        _journal = context.Journal;

        // Null weather and notes become empty strings so the text bindings never receive null.
        Weather = _journal.Weather ?? string.Empty;
        Notes = _journal.Notes ?? string.Empty;
        HeadCount = _journal.HeadCount;

        foreach (SiteJournalLineDto line in _journal.Lines)
        {
            // Any kind other than Attendance or Work falls into Incidents.
            ObservableCollection<JournalLineInput> target = line.Kind switch
            {
                SiteJournalLineKind.Attendance => Attendance,
                SiteJournalLineKind.Work => Works,
                _ => Incidents
            };
            target.Add(new JournalLineInput(line.Kind, line.Text));
        }

        SaveCommand = ReactiveCommand.CreateFromTask(() => SaveAsync(false));
        CloseDayCommand = ReactiveCommand.CreateFromTask(() => SaveAsync(true));
        PrintCommand = ReactiveCommand.CreateFromTask(PrintAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditSiteJournalViewModel>(null));

        AddIncidentCommand = ReactiveCommand.Create(() =>
        {
            Incidents.Add(new JournalLineInput(SiteJournalLineKind.Incident, string.Empty));
            this.RaisePropertyChanged(nameof(HasIncidents));
        });

        // A line lives in exactly one collection, so removing it from all three needs no kind
        // check; Remove on a collection that lacks it does nothing.
        RemoveLineCommand = ReactiveCommand.Create<JournalLineInput>(line =>
        {
            Attendance.Remove(line);
            Works.Remove(line);
            Incidents.Remove(line);
            RaiseLists();
        });

        AddWorkCommand = ReactiveCommand.Create(() =>
        {
            Works.Add(new JournalLineInput(SiteJournalLineKind.Work, string.Empty));
            this.RaisePropertyChanged(nameof(HasWorks));
        });
    }

    /// <summary>Title built from the journal's day.</summary>
    public string EditorTitle => string.Format(LanguageLocalizer.Instance["JournalDayTitleFormat"], FrenchTypography.LongDate(_journal.Date));

    public string SiteName => _journal.SiteName;

    public bool IsClosed => _journal.IsClosed;
    public bool IsOpen => !_journal.IsClosed;
    /// <summary>
    /// Guid.Empty marks a journal that has never been stored.
    /// </summary>
    public bool IsSaved => _journal.Id != Guid.Empty;

    /// <summary>
    /// The closed text appears only when the day is closed and ClosedAt has a value; a closed
    /// journal without ClosedAt shows an empty string.
    /// </summary>
    public string ClosedText => _journal is { IsClosed: true, ClosedAt: { } closedAt }
        ? string.Format(LanguageLocalizer.Instance["JournalClosedFormat"], closedAt.ToString("dd/MM/yyyy"), _journal.ClosedBy)
        : string.Empty;

    [Reactive] public string Weather { get; set; } = string.Empty;
    [Reactive] public string Notes { get; set; } = string.Empty;
    [Reactive] public decimal HeadCount { get; set; }

    public ObservableCollection<JournalLineInput> Attendance { get; } = [];
    public ObservableCollection<JournalLineInput> Works { get; } = [];
    public ObservableCollection<JournalLineInput> Incidents { get; } = [];

    public bool HasAttendance => Attendance.Count > 0;
    public bool HasWorks => Works.Count > 0;
    public bool HasIncidents => Incidents.Count > 0;

    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseDayCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> AddIncidentCommand { get; }
    public ReactiveCommand<Unit, Unit> AddWorkCommand { get; }
    public ReactiveCommand<JournalLineInput, Unit> RemoveLineCommand { get; }

    private void RaiseLists()
    {
        // ObservableCollection changes do not notify these computed flags, so they are raised by
        // hand after a removal.
        foreach (string name in new[] { nameof(HasAttendance), nameof(HasWorks), nameof(HasIncidents) })
        {
            this.RaisePropertyChanged(name);
        }
    }

    private SiteJournalDto Build()
    {
        // Only identity fields and the editable values are copied; closing state is not carried
        // into the DTO.
        var dto = new SiteJournalDto
        {
            Id = _journal.Id,
            Carrier = _journal.Carrier,
            SiteName = _journal.SiteName,
            Date = _journal.Date,
            Weather = Weather,
            Notes = Notes,
            HeadCount = HeadCount
        };

        // Lines are emitted in attendance, works, incidents order. Whitespace-only lines are
        // skipped and the rest are trimmed; for example, "  Coulage dalle " is sent as "Coulage
        // dalle", while "   " is dropped.
        foreach (JournalLineInput line in Attendance.Concat(Works).Concat(Incidents).Where(l => !string.IsNullOrWhiteSpace(l.Text)))
        {
            dto.Lines.Add(new SiteJournalLineDto { Kind = line.Kind, Text = line.Text.Trim() });
        }

        return dto;
    }

    private async Task SaveAsync(bool close)
    {
        Error = string.Empty;
        try
        {
            // Keeping the saved result matters for a new journal: its Id goes from Guid.Empty to
            // the stored Id, and CloseAsync needs that Id.
            _journal = await _journals.SaveAsync(Build());
            if (close)
            {
                // Closing happens after the save, so current edits are stored first. If the close
                // throws, the save has already happened and the panel stays open with the error.
                _journal = await _journals.CloseAsync(_journal.Id);
            }

            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    private async Task PrintAsync()
    {
        Error = string.Empty;
        try
        {
            // Only a journal that was never stored is saved before printing; an already stored
            // journal is printed as stored, without the edits currently on screen.
            if (_journal.Id == Guid.Empty)
            {
                _journal = await _journals.SaveAsync(Build());
            }

            await _journals.PrintAsync(_journal.Id);
        }
        catch (Exception ex)
        {
            // As with saving, the exception message is looked up as a localization key and the
            // editor stays open.
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
