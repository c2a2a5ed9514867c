/*
 * Two slide-in editors for a listing. One takes a property charge for a given year; the other
 * takes the listing's management mandate, new or existing. Each editor receives a context record
 * and binds its fields to reactive properties. Save builds a DTO, filling empty fields with
 * defaults, and sends it to its app service. On success the slide-in closes; on failure it stays
 * open and shows the localized error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>What the charge editor is opened for: the listing and the year on screen.</summary>
public sealed record RentalChargeEditorContext(ListingDto Listing, int Year);

/// <summary>What the mandate editor is opened for: the listing, and the mandate to edit (none for a new one).</summary>
public sealed record MandateEditorContext(Guid ListingId, ListingMandateDto Edit);

/// <summary>Slide-in: enters one property charge of a listing (nature, label, amount, period).</summary>
public class AddEditRentalChargeViewModel : ViewModelBase
{
    /// <summary>
    /// Sends the finished charge; called only from SaveAsync.
    /// </summary>
    private readonly IRentalChargeAppService _charges;
    private readonly RentalChargeEditorContext _context;

    public AddEditRentalChargeViewModel(IRentalChargeAppService charges, RentalChargeEditorContext context)
    {
        _charges = charges;
        _context = context;
        // The period defaults to the whole year on screen: the first and last day of context.Year.
        PeriodStart = new DateTime(context.Year, 1, 1);
        PeriodEnd = new DateTime(context.Year, 12, 31);
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Cancel closes with null, while a successful save closes with this instance.
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditRentalChargeViewModel>(null));
    }

    public string Title => _context.Listing.Name;

    /// <summary>
    /// Every value of the enum, in declaration order, offered as the nature choices.
    /// </summary>
    public IReadOnlyList<RentalChargeNature> Natures { get; } = Enum.GetValues<RentalChargeNature>();

    [Reactive] public RentalChargeNature Nature { get; set; }
    [Reactive] public string Label { get; set; } = string.Empty;
    [Reactive] public decimal? Amount { get; set; }
    [Reactive] public DateTime? PeriodStart { get; set; }
    [Reactive] public DateTime? PeriodEnd { get; set; }
    [Reactive] public string Error { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// Clears the previous error first, so a retry that succeeds leaves no stale message.
    /// </summary>
    private async Task SaveAsync()
    {
        Error = string.Empty;
        try
        {
            // Empty fields still produce a valid DTO: no amount saves as 0, and a missing date
            // becomes today; .Date drops any time of day.
            await _charges.SaveChargeAsync(new RentalChargeDto
            {
                ListingId = _context.Listing.Id,
                Nature = Nature,
                Label = Label,
                Amount = Amount ?? 0m,
                PeriodStart = (PeriodStart ?? DateTime.Today).Date,
                PeriodEnd = (PeriodEnd ?? DateTime.Today).Date,
            });
            // Reached only when the save call did not throw, so the slide-in stays open on
            // failure.
            SlidingContentService.Instance.CloseSlidingContent<AddEditRentalChargeViewModel>(this);
        }
        catch (Exception exception)
        {
            // The exception message is used as a localizer key, not shown as it is.
            Error = LanguageLocalizer.Instance[exception.Message];
        }
    }
}

/// <summary>Slide-in: the management mandate of a listing (owner, kind, start, duration, fee).</summary>
public class AddEditMandateViewModel : LazyLoadedViewModelBase
{
    private readonly IListingMandateAppService _mandates;
    private readonly IListingAppService _listings;
    private readonly IClientAppService _clients;
    private readonly MandateEditorContext _context;

    /// <summary>
    /// The DTO fields are copied only when editing. Owner is not set here: it is chosen in
    /// OnLoadAsync once the owner list has been read.
    /// </summary>
    public AddEditMandateViewModel(IListingMandateAppService mandates, IListingAppService listings, IClientAppService clients, MandateEditorContext context)
    {
        _mandates = mandates;
        _listings = listings;
        _clients = clients;
        _context = context;
        if (context.Edit is { } edit)
        {
            Kind = edit.Kind;
            StartDate = edit.StartDate;
            DurationMonths = edit.DurationMonths;
            FeePercent = edit.FeePercent;
            Notes = edit.Notes;
        }
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditMandateViewModel>(null));
        // Called last, after every field and command is set.
        BeginLoading();
    }

    /// <summary>
    /// The heading key depends only on whether an existing mandate was passed in.
    /// </summary>
    public string Title => LanguageLocalizer.Instance[_context.Edit is null ? "MandateNew" : "MandateEdit"];

    public IReadOnlyList<ListingMandateKind> Kinds { get; } = Enum.GetValues<ListingMandateKind>();

    [Reactive] public List<SelectItemDto> Owners { get; private set; } = [];
    [Reactive] public SelectItemDto Owner { get; set; }
    [Reactive] public ListingMandateKind Kind { get; set; }
    /// <summary>
    /// Defaults for a new mandate: starting today and running 12 months; an edit overwrites both in
    /// the constructor.
    /// </summary>
    [Reactive] public DateTime? StartDate { get; set; } = DateTime.Today;
    [Reactive] public decimal? DurationMonths { get; set; } = 12;
    [Reactive] public decimal? FeePercent { get; set; }
    [Reactive] public string Notes { get; set; }
    [Reactive] public string Error { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// Reads all clients sorted by name, then preselects one. The listing is fetched only when
    /// there is no mandate to edit, to get its ClientId. If the id is not in the list,
    /// FirstOrDefault leaves Owner null.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        Owners = (await _clients.GetShortClientsListAsync()).OrderBy(c => c.Name).ToList();
        // The owner proposed is the mandate's own, else the listing's owner.
        var ownerId = _context.Edit?.OwnerId ?? (await _listings.GetAsync(_context.ListingId)).ClientId;
        Owner = Owners.FirstOrDefault(o => o.Id == ownerId);
    }

    private async Task SaveAsync()
    {
        Error = string.Empty;
        try
        {
            // Id and RowVersion are null for a new mandate and come from the edited one otherwise.
            await _mandates.SaveAsync(new SaveListingMandateDto
            {
                Id = _context.Edit?.Id,
                RowVersion = _context.Edit?.RowVersion,
                ListingId = _context.ListingId,
                OwnerId = Owner?.Id ?? Guid.Empty,
                Kind = Kind,
                StartDate = (StartDate ?? DateTime.Today).Date,
                DurationMonths = (int)(DurationMonths ?? 0),
                FeePercent = FeePercent ?? 0m,
                Notes = Notes,
            });
            SlidingContentService.Instance.CloseSlidingContent<AddEditMandateViewModel>(this);
        }
        catch (Exception exception)
        {
            Error = LanguageLocalizer.Instance[exception.Message];
        }
    }
}
