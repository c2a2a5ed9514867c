/*
 * Edits a site meeting report, either new or loaded from the Edit entry of a SitePvEditorContext,
 * whose date, subject, attendees and points are copied into editable properties. The supplier list
 * loads in OnLoadAsync and feeds the attendee picker, whose command appends the chosen company
 * name to the free-text attendee field. SaveAsync packs the fields and points into a SaveSitePvDto
 * carried by the context's Site. The panel closes only when the service call returns; otherwise
 * the exception becomes a localized inline Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Recording / editing a site PV (meeting report) — met en avant ses points de décision.</summary>
public class AddEditSitePvViewModel : LazyLoadedViewModelBase
{
    private readonly ISitePvAppService _pvs;
    private readonly ISupplierAppService _suppliers;
    private readonly SitePvEditorContext _context;

    public AddEditSitePvViewModel(ISitePvAppService pvs, ISupplierAppService suppliers, SitePvEditorContext context)
    {
        _pvs = pvs;
        _suppliers = suppliers;
        _context = context;

        // Points are copied into new PvPointInput objects, so typing in the editor changes those
        // copies and not the points held by the context.
        if (context.Edit is {} existing)
        {
            Date = existing.Date;
            Subject = existing.Subject;
            // A null attendee list becomes an empty string, so the later TrimEnd and whitespace
            // checks always see a string.
            Attendees = existing.Attendees ?? string.Empty;
            Points = new ObservableCollection<PvPointInput>(existing.Points.Select(point => new PvPointInput { Text = point.Text, IsDecision = point.IsDecision }));
        }

        // Keeps at least one row: a new report, or an edited one saved without points, opens with
        // a blank point to type into.
        if (Points.Count == 0) Points.Add(new PvPointInput());

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Cancel closes the panel with a null result, whereas a successful save passes this view
        // model.
        CancelCommand = ReactiveCommand.Create(() => Apps.MVVM.Services.Data.SlidingContentService.Instance.CloseSlidingContent<AddEditSitePvViewModel>(null));

        // The editable point list: append a blank line, drop one.
        AddPointCommand = ReactiveCommand.Create(() => Points.Add(new PvPointInput()));
        // Null is ignored and the last row is never removed, which preserves the one-row minimum
        // set above.
        RemovePointCommand = ReactiveCommand.Create<PvPointInput>(point => { if (point != null && Points.Count > 1) Points.Remove(point); });

        // Appends the selected supplier to the attendee list.
        AddAttendeeCommand = ReactiveCommand.Create(() =>
        {
            if (SelectedSupplier == null) return;
            // Trailing whitespace is trimmed before the newline, so "A  " plus supplier "B" gives
            // "A\nB"; a blank field gives just "B".
            Attendees = String.IsNullOrWhiteSpace(Attendees) ? SelectedSupplier.CompanyName : $"{Attendees.TrimEnd()}\n{SelectedSupplier.CompanyName}";
            // Clearing the selection empties the picker, so each addition needs a fresh choice.
            SelectedSupplier = null;
        });

        // CanSave is a plain computed property, so it has to be re-raised by hand whenever Subject
        // changes.
        this.WhenAnyValue(x => x.Subject).Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));
        BeginLoading();
    }

    public string EditorTitle => LanguageLocalizer.Instance[_context.Edit == null ? "PvNew" : "PvEdit"];

    [Reactive] public DateTime? Date { get; set; } = DateTime.Today;
    [Reactive] public string Subject { get; set; } = string.Empty;
    [Reactive] public string Attendees { get; set; } = string.Empty;

    /// <summary>The suppliers, ordered by company name.</summary>
    [Reactive] public List<GetSupplierDto> Suppliers { get; set; } = new();
    [Reactive] public GetSupplierDto SelectedSupplier { get; set; }
    [Reactive] public ObservableCollection<PvPointInput> Points { get; set; } = new();

    /// <summary>The last save's business error, shown inline.</summary>
    [Reactive] public string Error { get; set; } = string.Empty;

    /// <summary>
    /// Not raised by Error's setter; SaveAsync's catch block raises it explicitly.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);

    public bool CanSave => !string.IsNullOrWhiteSpace(Subject);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> AddPointCommand { get; }
    public ReactiveCommand<PvPointInput, Unit> RemovePointCommand { get; }
    public ReactiveCommand<Unit, Unit> AddAttendeeCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var suppliers = await _suppliers.GetSuppliersAsync();
        Suppliers = suppliers.OrderBy(supplier => supplier.CompanyName).ToList();
        Loaded(true);
    }

    private async Task SaveAsync()
    {
        // Repeats the CanSave check because the command is created without a can-execute
        // condition, so a whitespace subject reaches here and returns without calling the service.
        if (!CanSave) return;
        Error = string.Empty;
        // A failing save leaves the panel open and looks the exception's Message up as a
        // localization key for Error.
        try
        {
            // A new report is sent with Guid.Empty and a null RowVersion, while an edit sends both
            // from the loaded report. A cleared date falls back to today, and blank attendees
            // become null. Point texts are sent as typed, untrimmed, including blank rows.
            await _pvs.SaveAsync(new SaveSitePvDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                Carrier = _context.Site,
                Date = Date ?? DateTime.Today,
                Subject = Subject.Trim(),
                Attendees = String.IsNullOrWhiteSpace(Attendees) ? null : Attendees.Trim(),
                Points = Points.Select(point => new SitePvPointDto { Text = point.Text, IsDecision = point.IsDecision }).ToList(),
            });
            // Reached only when the save did not throw.
            Apps.MVVM.Services.Data.SlidingContentService.Instance.CloseSlidingContent<AddEditSitePvViewModel>(this);
        }
        catch (Exception exception) { Error = LanguageLocalizer.Instance[exception.Message]; this.RaisePropertyChanged(nameof(HasError)); }
    }
}
