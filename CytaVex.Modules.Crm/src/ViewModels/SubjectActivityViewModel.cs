/*
 * Shows a subject's activity timeline in pages and lets the user log a note against that subject.
 * Each load fetches the whole timeline once, resets to page 1 and slices it. Later page changes
 * only re-slice the rows already held and make no new service call. Adding a note writes it
 * through the interaction service and then reloads the full timeline, so the new entry appears.
 */
using CytaVex.Apps.MVVM.Services.Application;

namespace CytaVex.Apps.Module.Crm.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Crm;

/// <summary>
/// Fil d'événements commun à tous les sujets d'interaction (clients, fournisseurs…) —
/// prise de contact, relances datées, suivi — affiché dans la fiche sujet. Ce VM ne connaît
/// que le <see cref="SubjectActivityContext"/> fourni.
/// </summary>
public class SubjectActivityViewModel : PagedListViewModelBase
{
    private readonly IPartyInteractionAppService _interactions;
    private readonly SubjectActivityContext _context;

    /// <summary>
    /// Holds the whole timeline in memory. Each load replaces it, and Slice reads only from it.
    /// </summary>
    private List<SubjectActivityRow> _all = new();

    public SubjectActivityViewModel(IPartyInteractionAppService interactions, SubjectActivityContext context)
    {
        _interactions = interactions;
        _context = context;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadEntriesAsync);
        AddNoteCommand = ReactiveCommand.CreateFromTask(AddNoteAsync);

        BeginLoading();
    }

    [Reactive] public ObservableCollection<SubjectActivityRow> Entries { get; set; } = new();
    [Reactive] public bool HasEntries { get; set; }
    [Reactive] public string NewSubject { get; set; } = string.Empty;
    [Reactive] public string NewNotes { get; set; } = string.Empty;
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddNoteCommand { get; }

    protected override Task OnLoadAsync() => LoadEntriesAsync();

    /// <summary>
    /// À chaque changement de page on retranche simplement une tranche de la collection
    /// déjà chargée : pas de nouvel appel API.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private async Task LoadEntriesAsync()
    {
        var timeline = await _interactions.GetSubjectTimelineAsync(_context.SubjectType, _context.SubjectId);
        _all = timeline.Select(dto => new SubjectActivityRow(dto)).ToList();
        // Going back to page 1 makes sure a refresh never keeps a page number past the end of the
        // new timeline.
        CurrentPage = 1;
        Slice();
    }

    private void Slice()
    {
        // If the skip count reaches past the last row, the view falls back to page 1. For example,
        // a skip count of 30 with 25 rows lands on page 1. Page 1 itself is kept even when the
        // timeline is empty, so the empty state is shown.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
        {
            CurrentPage = 1;
        }

        var page = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection is assigned instead of changing the old one, so the reactive setter
        // signals one change for the whole page.
        Entries = new ObservableCollection<SubjectActivityRow>(page);
        // This depends on the total number of rows, not on the current page.
        HasEntries = _all.Count > 0;
        UpdatePagingTotals(_all.Count, page.Count);
    }

    private async Task AddNoteAsync()
    {
        // A subject is required, and a blank one is silently ignored. Notes are optional; blank
        // notes are sent as null and the rest are trimmed.
        if (string.IsNullOrWhiteSpace(NewSubject))
        {
            return;
        }
        try
        {
            await _interactions.LogSubjectNoteAsync(
                _context.SubjectType,
                _context.SubjectId,
                NewSubject.Trim(),
                string.IsNullOrWhiteSpace(NewNotes) ? null : NewNotes.Trim());
            // The inputs are cleared only after the note has been saved. If saving fails, the
            // typed text stays and the error is shown.
            NewSubject = string.Empty;
            NewNotes = string.Empty;
            // The reload brings the new note into the list and resets paging to page 1.
            await LoadEntriesAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ajout d'une note sur le sujet {SubjectId}", _context.SubjectId);
            DisplayError(ex.Message);
        }
    }
}
