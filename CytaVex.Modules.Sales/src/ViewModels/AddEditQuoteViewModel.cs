/*
 * Backs a sliding panel that either creates a draft quote for a client on a property or edits an
 * existing draft, depending on whether the editor context carries an edit record. The constructor
 * wires the commands and starts loading. OnLoadAsync fetches every client sorted by name and, when
 * editing, prefills the fields from the draft. ConfirmCommand builds a save DTO from those fields
 * and sends it to the update or create call, closing the panel on success. Failures show up
 * through Error and HasError.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using System.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Sales;
using CytaVex.Validations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>
/// Propose a price to a client on a property / unit — create the draft, or edit it while it's still a draft.
/// </summary>
public class AddEditQuoteViewModel : LazyLoadedViewModelBase
{
    private readonly IQuoteAppService _quotes;
    private readonly IClientAppService _clients;
    private readonly IValidationService _validations;
    private readonly QuoteEditorContext _context;

    public AddEditQuoteViewModel(IQuoteAppService quotes, IClientAppService clients, IValidationService validations,
        QuoteEditorContext context)
    {
        _quotes = quotes;
        _clients = clients;
        _validations = validations;
        _context = context;

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        // Cancelling closes the panel with null, whereas a successful save passes this instance.
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditQuoteViewModel>(null));

        BeginLoading();
    }

    /// <summary>True when editing an existing draft.</summary>
    public bool IsEdit => _context.Edit is not null;
    public string Title => LanguageLocalizer.Instance[IsEdit ? "QuoteEditTitle" : "QuoteNewTitle"];

    /// <summary>
    /// Only an existing draft supplies a list price, so this matches IsEdit.
    /// </summary>
    public bool HasListPrice => _context.Edit is not null;
    public string ListPriceText => _context.Edit is { } d
        ? string.Format(LanguageLocalizer.Instance["QuoteListPriceFormat"], Money.Exact(d.ListPrice)) : "";

    protected override async Task OnLoadAsync()
    {
        var clients = await _clients.GetAllClientsWithNoIncludeAsync();
        Clients = clients.OrderBy(c => c.FullName).ToList();

        if (_context.Edit is { } edit)
        {
            // If the draft's client is missing from the loaded list, SelectedClient stays null and
            // ConfirmAsync refuses to save until one is picked.
            SelectedClient = Clients.FirstOrDefault(c => c.Id == edit.ClientId);
            ProposedPrice = edit.ProposedPrice;
            // Whole days between today and the expiry date, for example 3 for a draft valid until
            // three days from now; a draft expiring today or earlier gives 0 or less, and the
            // field falls back to 15.
            var days = (edit.ValidUntil.Date - System.DateTime.Now.Date).Days;
            ValidityDays = days > 0 ? days : 15;
            Notes = edit.Notes ?? string.Empty;
            // A draft with a pending validation request is awaiting validation.
            IsAwaitingValidation = edit.Status == QuoteStatus.Draft
                && (await _validations.FindPendingAsync(ValidationActType.QuoteDraft, edit.Id)) is not null;
        }
    }

    /// True if the draft has a pending validation request.
    [Reactive] public bool IsAwaitingValidation { get; private set; }

    [Reactive] public List<GetClientDto> Clients { get; set; } = new();
    [Reactive] public GetClientDto? SelectedClient { get; set; }
    [Reactive] public decimal? ProposedPrice { get; set; }

    /// <summary>How long the quote stays valid, in days from today (defaults to 15).</summary>
    [Reactive] public decimal ValidityDays { get; set; } = 15;
    [Reactive] public string Notes { get; set; } = string.Empty;
    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        if (SelectedClient is null)
        {
            Error = LanguageLocalizer.Instance["QuoteNeedsClient"];
            // HasError is computed from Error, so its change notification is raised by hand.
            this.RaisePropertyChanged(nameof(HasError));
            return;
        }

        try
        {
            // A new draft is sent with an empty Guid and a null RowVersion. A missing price is
            // sent as 0, and the cast truncates fractional days, so 15.9 becomes 15.
            var dto = new SaveQuoteDto
            {
                Id = _context.Edit?.Id ?? System.Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                ClientId = SelectedClient.Id,
                PropertyKind = _context.Kind,
                PropertyId = _context.PropertyId,
                ProposedPrice = ProposedPrice ?? 0,
                ValidityDays = (int)ValidityDays,
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim()
            };

            // IsEdit picks between updating the existing draft and creating a new one.
            if (IsEdit)
                await _quotes.UpdateDraftAsync(dto);
            else
                await _quotes.CreateDraftAsync(dto);

            SlidingContentService.Instance.CloseSlidingContent<AddEditQuoteViewModel>(this);
        }
        catch (System.Exception ex)
        {
            // Any exception from the save is shown to the user as its message, and the panel stays
            // open.
            Error = ex.Message;
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
