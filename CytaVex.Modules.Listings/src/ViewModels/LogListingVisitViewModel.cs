/*
 * Backs a sliding editor that records either a visit of a listing or an exchange with a contact
 * about it, depending on the context's kind. Loading fetches all clients, sorts them by full name
 * and, for exchanges, preselects the listing's owner client when one is set. Saving sends one
 * interaction to the CRM service with the listing as its subject and property, then closes the
 * sliding content. Any exception becomes a localized error message instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients.Dtos;
using CytaVex.Crm.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Listings.ViewModels;

public partial class LogListingVisitViewModel : LazyLoadedViewModelBase
{
    private readonly CytaVex.Crm.IPartyInteractionAppService _interactions;
    private readonly CytaVex.Clients.IClientAppService _clients;
    /// <summary>
    /// Fixed listing and kind for this editor; the computed properties and the saved interaction
    /// all read from it.
    /// </summary>
    private readonly ListingLogContext _context;

    public bool IsVisit => _context.Kind == ListingLogKind.Visit;
    public string EditorTitle => CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[IsVisit ? "ListingLogVisit" : "ListingLogOwnerExchange"];
    public string ListingName => _context.Listing.Name;

    /// <summary>Tous les contacts, triés par nom.</summary>
    [Reactive] public List<GetClientDto> Contacts { get; set; }
    [Reactive] public GetClientDto SelectedContact { get; set; }
    [Reactive] public DateTime? OccurredAt { get; set; }
    /// <summary>
    /// Every ViewingFeedback value except Unknown, which SaveAsync sends for exchanges instead.
    /// </summary>
    public IEnumerable<CytaVex.Crm.ViewingFeedback> Feedbacks { get; } = ((CytaVex.Crm.ViewingFeedback[])System.Enum.GetValues(typeof(CytaVex.Crm.ViewingFeedback))).Where(value => value != CytaVex.Crm.ViewingFeedback.Unknown).ToArray();
    [Reactive] public CytaVex.Crm.ViewingFeedback Feedback { get; set; } = CytaVex.Crm.ViewingFeedback.Positive;
    /// <summary>
    /// Only these five interaction types are offered for exchanges; visits always save as Viewing.
    /// </summary>
    public IEnumerable<CytaVex.Crm.InteractionType> ExchangeTypes { get; } = new[] { CytaVex.Crm.InteractionType.EmailSent, CytaVex.Crm.InteractionType.CallOutbound, CytaVex.Crm.InteractionType.CallInbound, CytaVex.Crm.InteractionType.MeetingInPerson, CytaVex.Crm.InteractionType.Whatsapp };
    [Reactive] public CytaVex.Crm.InteractionType ExchangeType { get; set; } = CytaVex.Crm.InteractionType.CallOutbound;
    [Reactive] public string Notes { get; set; }
    [Reactive] public string Error { get; set; }
    public bool HasError => !string.IsNullOrEmpty(Error);
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>Prépare la liste des contacts et le contact mandant éventuel avant l'affichage.</summary>
    protected override async Task OnLoadAsync()
    {
        var contacts = await _clients.GetAllClientsWithNoIncludeAsync();
        Contacts = contacts.OrderBy(client => client.FullName).ToList();
        // Owner preselection applies to exchanges only; if the owner id matches no loaded contact,
        // SelectedContact becomes null.
        if (!IsVisit && _context.Listing.ClientId.HasValue)
        {
            var ownerId = _context.Listing.ClientId.Value;
            SelectedContact = Contacts.FirstOrDefault(client => client.Id == ownerId);
        }
        // Contacts and SelectedContact have just changed, so CanSave is re-announced before the
        // view is marked loaded.
        this.RaisePropertyChanged(nameof(CanSave));
        Loaded(true);
    }

    private async Task SaveAsync()
    {
        // Returns without logging when CanSave is false; the steps below dereference
        // SelectedContact and OccurredAt directly.
        if (!CanSave) return;
        Error = string.Empty;
        try
        {
            var contactName = SelectedContact.FullName;
            // Direction is sent as Unknown, the listing id fills both the subject and property
            // fields, and whitespace-only notes become null.
            await _interactions.LogAsync(new CytaVex.Crm.Dtos.CreatePartyInteractionDto{
                Party = new PartyRef(CytaVex.Crm.PartyType.Client, SelectedContact.Id),
                Type = IsVisit ? CytaVex.Crm.InteractionType.Viewing : ExchangeType,
                Direction = CytaVex.Crm.InteractionDirection.Unknown,
                OccurredAt = OccurredAt!.Value,
                Subject = string.Format(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[IsVisit ? "ListingVisitSubjectFormat" : "ListingExchangeSubjectFormat"], contactName),
                Notes = string.IsNullOrWhiteSpace(Notes) ? null : Notes.Trim(),
                ViewingFeedback = IsVisit ? Feedback : CytaVex.Crm.ViewingFeedback.Unknown,
                SubjectType = CytaVex.Crm.ActivitySubjectType.Listing,
                SubjectId = _context.Listing.Id,
                PropertyKind = CytaVex.Crm.PropertyKind.Listing,
                PropertyId = _context.Listing.Id,
                PropertyName = _context.Listing.Name,
            });
            // The editor closes only after the log call succeeds; on failure it stays open with
            // the error shown.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception exception)
        {
            // The exception message is used as a localization key; HasError is raised by hand
            // because it is computed from Error.
            Error = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[exception.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>
    /// Only re-announces CanSave when the contact or date inputs change, so bound save controls
    /// refresh.
    /// </summary>
    private void OnSaveInputsChanged((GetClientDto, DateTime?) inputs)
    {
        this.RaisePropertyChanged(nameof(CanSave));
    }
}
