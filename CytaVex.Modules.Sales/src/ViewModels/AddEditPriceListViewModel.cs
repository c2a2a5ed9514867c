/*
 * Builds the editor for one price-list phase of a project. On load it merges the catalog's
 * apartment types with any lines from the edited list into editable rows. On confirm it sends only
 * the rows that carry a price to the price-list service. The context decides between new and edit:
 * when Edit is present it supplies the Id, RowVersion, phase name, start date and existing lines.
 * Loading starts in the constructor and replaces Lines, which ConfirmAsync then reads.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI.Fody.Helpers;
using CytaVex.Sales;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;
using ReactiveUI;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>Context for the price-list editor (new or edit one phase).</summary>
public sealed record PriceListEditorContext(Guid ProjectId, PriceListDto? Edit = null);

/// <summary>One editable catalog line — a blank price = "No price set".</summary>
public sealed class PriceListLineEditor : ReactiveObject
{
    public required PropertyKind Kind { get; init; }

    /// <summary>
    /// Set only for apartment rows; the Premise and Parking rows leave it null, and it is saved as
    /// is.
    /// </summary>
    public Guid? ApartmentTypeId { get; init; }

    public required string Label { get; init; }

    [Reactive] public decimal? PricePerSqm { get; set; }

    [Reactive] public decimal? FixedPrice { get; set; }
}

public class AddEditPriceListViewModel : LazyLoadedViewModelBase
{
    private readonly IPriceListAppService _priceLists;
    private readonly IApartmentTypeAppService _apartmentTypes;
    private readonly PriceListEditorContext _context;

    public AddEditPriceListViewModel(
        IPriceListAppService priceLists,
        IApartmentTypeAppService apartmentTypes,
        PriceListEditorContext context)
    {
        _priceLists = priceLists;
        _apartmentTypes = apartmentTypes;
        _context = context;

        ConfirmCommand = ReactiveCommand.CreateFromTask(() => ConfirmAsync());
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditPriceListViewModel>());

        // Until OnLoadAsync assigns Lines the collection is empty, so a confirm before loading
        // finishes would save no lines.
        BeginLoading();
    }

    public bool IsEdit => _context.Edit is not null;

    public string Title => LanguageLocalizer.Instance[IsEdit ? "Edit" : "PhaseNew"];

    [Reactive] public string PhaseName { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to today's date; if the user clears it, ConfirmAsync falls back to today again.
    /// </summary>
    [Reactive] public DateTime? StartDate { get; set; } = DateTime.Now.Date;

    /// <summary>One line per catalog unit type + the Parking/Premise rows — all pre-filled.</summary>
    [Reactive] public ObservableCollection<PriceListLineEditor> Lines { get; set; } = [];

    [Reactive] public string Error { get; set; } = string.Empty;

    /// <summary>
    /// Computed from Error and not reactive itself, so ConfirmAsync raises its change notification
    /// by hand after every change to Error.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // For a new list this is empty, so every row starts with both prices blank.
        var existing = _context.Edit?.Lines ?? [];
        var types = await _apartmentTypes.GetAllTypesFromDB();

        var rows = new List<PriceListLineEditor>();
        // Every catalog type gets a row, sorted by name, whether priced or not. If several
        // existing lines match one type, only the first one's prices are shown.
        foreach (var type in types.OrderBy(t => t.Name))
        {
            var line = existing.FirstOrDefault(l => l.PropertyKind == PropertyKind.Apartment && l.ApartmentTypeId == type.Id);
            rows.Add(new PriceListLineEditor
            {
                Kind = PropertyKind.Apartment,
                ApartmentTypeId = type.Id,
                Label = type.Name,
                PricePerSqm = line?.PricePerSqm,
                FixedPrice = line?.FixedPrice,
            });
        }

        // Keep existing lines whose unit type is no longer in the catalog.
        foreach (var line in existing.Where(l => l.PropertyKind == PropertyKind.Apartment && types.All(t => t.Id != l.ApartmentTypeId)))
        {
            // Keeps prices for types missing from the catalog, so re-saving does not drop them.
            // The label falls back to "?" when the line has no type name.
            rows.Add(new PriceListLineEditor
            {
                Kind = PropertyKind.Apartment,
                ApartmentTypeId = line.ApartmentTypeId,
                Label = line.ApartmentTypeName ?? "?",
                PricePerSqm = line.PricePerSqm,
                FixedPrice = line.FixedPrice,
            });
        }

        // One row for the commercial premises and one for the parkings, each filled from the first
        // existing line of that kind.
        foreach (var kind in new[] { PropertyKind.Premise, PropertyKind.Parking })
        {
            var line = existing.FirstOrDefault(l => l.PropertyKind == kind);
            rows.Add(new PriceListLineEditor
            {
                Kind = kind,
                Label = LanguageLocalizer.Instance[kind == PropertyKind.Parking ? "Parking" : "Premise"],
                PricePerSqm = line?.PricePerSqm,
                FixedPrice = line?.FixedPrice,
            });
        }

        // Replaced as a whole so the reactive setter notifies bindings once, rather than adding
        // rows one by one.
        Lines = new ObservableCollection<PriceListLineEditor>(rows);

        if (_context.Edit is { } edit)
        {
            PhaseName = edit.PhaseName;
            StartDate = edit.StartDate;
        }
    }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        try
        {
            // Rows with both prices blank are dropped: with five rows of which two are priced, two
            // lines are sent. A new list uses Guid.Empty as its Id and has no RowVersion.
            var save = new SavePriceListDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                ProjectId = _context.ProjectId,
                PhaseName = PhaseName.Trim(),
                StartDate = StartDate ?? DateTime.Now.Date,
                Lines = Lines
                    .Where(l => l.PricePerSqm.HasValue || l.FixedPrice.HasValue)
                    .Select(l => new SavePriceListLineDto
                    {
                        PropertyKind = l.Kind,
                        ApartmentTypeId = l.ApartmentTypeId,
                        PricePerSqm = l.PricePerSqm,
                        FixedPrice = l.FixedPrice,
                    })
                    .ToList(),
            };

            await _priceLists.SaveAsync(save);
            // Closes only after a successful save, passing this instance, unlike CloseCommand.
            SlidingContentService.Instance.CloseSlidingContent<AddEditPriceListViewModel>(this);
        }
        catch (Exception exception)
        {
            // The message of any exception from building or saving is shown, and the editor stays
            // open so the user can correct the input and confirm again.
            Error = exception.Message;
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
