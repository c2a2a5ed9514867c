/*
 * Edits a site reception: its kind (initial or final), scope, date and an optional link to one of
 * the site's PV register entries. The constructor seeds the fields from the reception being
 * edited, if there is one. OnLoadAsync then fetches the site's PVs into PvOptions and re-selects
 * the linked entry. SaveAsync sends a SaveReceptionDto. It closes the sliding panel only when that
 * call succeeds; otherwise it shows the localized error and leaves the panel open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Editor for a reception (initial -- commencement -- or final taking-over), optionally linked to a
/// minutes (PV) register entry. Scope, date and optional PV only.
/// </summary>
public partial class AddEditReceptionViewModel : LazyLoadedViewModelBase
{
    private readonly IReceptionAppService _receptions;
    private readonly ISitePvAppService _pvs;
    private readonly ReceptionEditorContext _context;

    public AddEditReceptionViewModel(IReceptionAppService receptions, ISitePvAppService pvs, ReceptionEditorContext context)
    {

        _receptions = receptions;
        _pvs = pvs;
        _context = context;

        // When editing, the fields start from the stored reception; for a new one they keep their
        // defaults: Initial kind, empty scope and today's date.
        ReceptionDto? edit = context.Edit;
        if (edit is not null)
        {
            IsFinal = edit.Kind == ReceptionKind.Final;
            Scope = edit.Scope ?? string.Empty;
            Date = edit.Date;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditReceptionViewModel>(null));

        // The subscription re-raises CanSave each time Date changes, so bindings on CanSave
        // re-evaluate when the date is set or cleared.
        this.WhenAnyValue(x => x.Date).Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
        BeginLoading();
    }

    /// <summary>Editor title.</summary>
    public string EditorTitle => LanguageLocalizer.Instance[_context.Edit is null ? "ReceptionNew" : "ReceptionEdit"];

    /// <summary>False for an initial reception (commencement), true for a final one (taking over).</summary>
    [Reactive] public bool IsFinal { get; set; }

    /// <summary>Brief description of what the reception covers.</summary>
    [Reactive] public string Scope { get; set; } = string.Empty;

    /// <summary>Reception date.</summary>
    [Reactive] public DateTime? Date { get; set; } = DateTime.Today;

    /// <summary>The site's minutes (PV) register entries that can be linked to this one.</summary>
    [Reactive] public List<PvOption> PvOptions { get; set; } = [];

    /// <summary>The chosen PV, if any.</summary>
    [Reactive] public PvOption? SelectedPv { get; set; }

    /// <summary>
    /// HasPvOptions is computed and does not notify on its own, so OnLoadAsync raises it explicitly
    /// after replacing PvOptions.
    /// </summary>
    public bool HasPvOptions => PvOptions.Count > 0;

    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    protected override async Task OnLoadAsync()
    {
        List<SitePvDto> pvs = await _pvs.GetAsync(_context.Site);
        // Each option's label joins number and subject with a dash; for example, number 3 with
        // subject "Gros œuvre" reads "3 — Gros œuvre".
        PvOptions = [.. pvs.Select(pv => new PvOption(pv.Id, pv.Number + " — " + pv.Subject))];
        if (_context.Edit?.PvId is { } pvId)
        {
            // If the linked PV is not in the fetched list, SelectedPv stays null and a later save
            // sends no PvId.
            SelectedPv = PvOptions.FirstOrDefault(pv => pv.Id == pvId);
        }

        this.RaisePropertyChanged(nameof(HasPvOptions));
        Loaded(true);
    }

    private async Task SaveAsync()
    {
        // The command is created without a can-execute condition, so the guard here is what stops
        // an invalid save.
        if (!CanSave)
        {
            return;
        }

        Error = string.Empty;
        try
        {
            // A new reception goes out with Guid.Empty as its Id and a null RowVersion. A cleared
            // date falls back to today, and a blank scope is sent as null rather than as
            // whitespace.
            await _receptions.SaveDraftAsync(new SaveReceptionDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                Carrier = _context.Site,
                Date = Date ?? DateTime.Today,
                Kind = IsFinal ? ReceptionKind.Final : ReceptionKind.Initial,
                Scope = string.IsNullOrWhiteSpace(Scope) ? null : Scope.Trim(),
                PvId = SelectedPv?.Id
            });
            // The panel closes only after the save call returns without throwing.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key, so the user sees the localized
            // text for that key.
            Error = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
