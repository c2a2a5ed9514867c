using System.Diagnostics;
using System.Globalization;
using System.IO;
using CytaVex.Authorization;
using CytaVex.Authorization.Users;
using CytaVex.Company;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Infrastructure;
using CytaVex.Legal;
using CytaVex.Listings;
using CytaVex.Validations;
using CytaVex.Clients;
using CytaVex.Lists;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Sales;

// #region snippet_QuoteAppService
public class QuoteAppService : AppServiceBase, IQuoteAppService
{
    /// <summary>The reminder the expiry sweep writes — its subject prefix is how a later sweep
    /// recognises one of its own, so the watch list never piles up duplicates.</summary>
    public const string ExpiryReminderPrefix = "Devis à échéance";

    private readonly IRepository<Quote, Guid> _quotes;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IDocumentRenderer _renderer;
    private readonly INumberSequenceService _sequences;
    private readonly IValidationService _validations;
    private readonly IPriceListAppService _priceLists;
    private readonly IPartyInteractionAppService _interactions;
    private readonly IRepository<PartyInteraction, Guid> _interactionRows;
    private readonly IRepository<User, long> _users;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFgcmpiService _fgcmpi;

    public QuoteAppService(
        IRepository<Quote, Guid> quotes,
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<Listing, Guid> listings,
        IRepository<Client, Guid> clients,
        IDocumentRenderer renderer,
        INumberSequenceService sequences,
        IValidationService validations,
        IPriceListAppService priceLists,
        IPartyInteractionAppService interactions,
        IRepository<PartyInteraction, Guid> interactionRows,
        IRepository<User, long> users,
        IUnitOfWork unitOfWork,
        IFgcmpiService fgcmpi,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _fgcmpi = fgcmpi;
        _priceLists = priceLists;
        _interactions = interactions;
        _interactionRows = interactionRows;
        _users = users;
        _quotes = quotes;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _listings = listings;
        _clients = clients;
        _renderer = renderer;
        _sequences = sequences;
        _validations = validations;
        _unitOfWork = unitOfWork;
    }

    /// <summary>What the quote takes from the property — the label, the public list price, and (for a
    /// flat) the project it lives under.</summary>
    private async Task<PropertySnapshot> SnapshotAsync(PropertyKind kind, Guid propertyId)
    {
        switch (kind)
        {
            case PropertyKind.Apartment:
            {
                var apartment = await _apartments.GetAll()
                    .AsNoTracking()
                    .Include(a => a.Floor).ThenInclude(f => f.Bloc).ThenInclude(b => b.Project)
                    .FirstOrDefaultAsync(a => a.Id == propertyId)
                    ?? throw new AppException("Appartement introuvable.");
                return new PropertySnapshot(
                    $"{apartment.Floor.Bloc.Project.Name} — {apartment.Floor.Bloc.Name} — {apartment.Floor.Name} — {apartment.Name}"
                        + (apartment.Size > 0 ? $" — {apartment.Size:N0} m²" : string.Empty),
                    apartment.Amount ?? 0,
                    apartment.Floor.Bloc.ProjectId,
                    apartment.Status == Status.Available);
            }
            case PropertyKind.Premise:
            {
                var premise = await _premises.GetAll()
                    .AsNoTracking()
                    .Include(p => p.Project)
                    .FirstOrDefaultAsync(p => p.Id == propertyId)
                    ?? throw new AppException("Local introuvable.");
                return new PropertySnapshot(
                    premise.Project.Name + " — " + premise.Name + (premise.Size > 0 ? $" — {premise.Size:N0} m²" : string.Empty),
                    premise.TotalPrice ?? 0,
                    premise.ProjectId,
                    premise.Status == Status.Available);
            }
            case PropertyKind.Parking:
            {
                var parking = await _parkings.GetAll()
                    .AsNoTracking()
                    .Include(p => p.Project)
                    .FirstOrDefaultAsync(p => p.Id == propertyId)
                    ?? throw new AppException("Parking introuvable.");
                return new PropertySnapshot(
                    parking.Project.Name + " — " + parking.Name,
                    parking.TotalPrice ?? 0,
                    parking.ProjectId,
                    parking.Status == Status.Available);
            }
            case PropertyKind.Listing:
            {
                var listing = await _listings.GetAll()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(l => l.Id == propertyId)
                    ?? throw new AppException("Annonce introuvable.");
                // A listing can also be a rental — a quote on it would invent a price out of thin air.
                if (listing.Kind != ListingKindType.ForSale)
                    throw new AppException("Cette annonce n'est pas à vendre — un devis ne s'y crée pas (RG-4).");
                return new PropertySnapshot(
                    string.Join(" — ", new[] { listing.Name, listing.Size > 0 ? $"{listing.Size:N0} m²" : null, string.IsNullOrWhiteSpace(listing.City) ? listing.Address : listing.City }
                        .Where(part => !string.IsNullOrWhiteSpace(part))),
                    ListingSalePrice(listing),
                    null,
                    listing.Availability == ListingAvailabilityType.Available);
            }
            default:
                throw new AppException("Type de bien inconnu pour un devis.");
        }
    }

    /// <summary>The sale start of a listing, in order of preference — the figure the commercial team settles, else the seller's target, else the nominal one.</summary>
    internal static decimal ListingSalePrice(Listing listing) =>
        new[] { listing.ActualSellingPrice, listing.PreferredSellingPrice, listing.ReferenceSellingPrice }
            .FirstOrDefault(price => price.HasValue && price.Value > 0) ?? 0;

    /// <summary>Creates a draft quote on an available property, priced from the price list.
    /// <see cref="UpdateDraftAsync"/> revises it before it is sent.</summary>
    public async Task<QuoteDto> CreateDraftAsync(SaveQuoteDto input)
    {
        if (input.ProposedPrice <= 0)
            throw new AppException("Le prix proposé doit être positif.");
        if (input.ValidityDays <= 0)
            throw new AppException("La validité doit être d'au moins un jour.");
        var snapshot = await SnapshotAsync(input.PropertyKind, input.PropertyId);
        if (!snapshot.IsAvailable)
            throw new AppException("Un devis ne se crée que sur un bien disponible (RG-1).");

        var resolution = await _priceLists.ResolvePriceAsync(input.PropertyKind, input.PropertyId);
        // A price from the price list wins whenever it is above zero. Otherwise the property's own
        // list price is used, and that can be 0 when the property has none.
        var listPrice = resolution.EffectivePrice > 0 ? resolution.EffectivePrice : snapshot.ListPrice;

        var clientName = await _clients.GetAll().AsNoTracking()
            .Where(c => c.Id == input.ClientId)
            .Select(c => (c.FirstName + " " + c.LastName).Trim())
            .FirstOrDefaultAsync() ?? throw new AppException("Client introuvable.");

        var quote = new Quote
        {
            Id = Guid.NewGuid(),
            ClientId = input.ClientId,
            ClientName = clientName,
            PropertyKind = input.PropertyKind,
            PropertyId = input.PropertyId,
            ProjectId = snapshot.ProjectId,
            PropertyLabel = snapshot.Label,
            ListPrice = listPrice,
            ProposedPrice = input.ProposedPrice,
            ValidUntil = DateTime.Now.Date.AddDays(input.ValidityDays),
            SellerUserId = AppSession.UserId ?? 0,
            Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim()
        };

        await _quotes.InsertAsync(quote);
        await _unitOfWork.SaveChangesAsync();
        return ToDto(quote);
    }

    public async Task<QuoteDto> UpdateDraftAsync(SaveQuoteDto input)
    {
        var quote = await LoadAsync(input.Id);
        ConcurrencyArming.ArmFor(_quotes, quote, input);
        // The status is checked only after ArmFor has run on the loaded quote.
        if (quote.Status != QuoteStatus.Draft)
            throw new AppException("Seul un brouillon se modifie — le devis est une photo (RG-6).");
        if (input.ProposedPrice <= 0)
            throw new AppException("Le prix proposé doit être positif.");
        quote.ProposedPrice = input.ProposedPrice;
        // A validity of zero or less keeps the current date rather than throwing, unlike creation.
        // A positive value restarts the count from today.
        if (input.ValidityDays > 0)
            quote.ValidUntil = DateTime.Now.Date.AddDays(input.ValidityDays);
        quote.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();

        await _unitOfWork.SaveChangesAsync();
        return ToDto(quote);
    }

    /// <summary>Sends the quote — through the validation rules when the remise is past the
    /// chargé d'affaires' cap (RG-5).</summary>
    public async Task<SendQuoteResultDto> SendAsync(Guid id)
    {
        var quote = await LoadAsync(id);
        if (quote.Status != QuoteStatus.Draft)
            throw new AppException("Seul un brouillon s'envoie.");

        // Discount as a percentage of the list price, rounded to two places: a list price of 200
        // 000 and a proposed price of 185 000 give (200 000 − 185 000) / 200 000 × 100 = 7.50. A
        // list price of zero or less counts as no discount, which also keeps the division from
        // failing on zero.
        var discount = quote.ListPrice <= 0
            ? 0
            : Math.Round((quote.ListPrice - quote.ProposedPrice) / quote.ListPrice * 100, 2);

        var cap = await _priceLists.GetDiscountCapForCurrentUserAsync();
        // The send goes straight through only when the current user has a cap and the discount
        // stays at or under it. With no cap at all, every send goes to the validation rules, even
        // one at zero discount.
        if (cap is { } discountCap && discount <= discountCap)
        {
            await MarkSentAsync(quote.Id);
            return new SendQuoteResultDto { Sent = true };
        }
        // The validation service either runs the callback at once or holds it for approval; Sent
        // reports only whether it ran now. The callback reloads the quote by id, so it does not
        // depend on this instance still being loaded when the approval comes.
        var outcome = await _validations.SubmitOrExecuteAsync(
            ValidationActType.Discount,
            discount,
            quote.PropertyLabel + " — " + quote.ClientName,
            quote.Id,
            () => MarkSentAsync(quote.Id));
        return new SendQuoteResultDto { Sent = outcome.Executed };
    }

    /// <summary>Brouillon → envoyé: numbered in the "DEV" sequence and timestamped (RG-6) — also
    /// the action a granted validation runs when a rule held the send.</summary>
    public async Task MarkSentAsync(Guid id)
    {
        var quote = await LoadAsync(id);
        // Returns silently instead of throwing, because a granted validation may run this later,
        // after the quote has already been sent, cancelled or expired. A second run must neither
        // renumber nor resend.
        if (quote.Status != QuoteStatus.Draft)
            return;
        // ??= keeps a number the quote already carries, so one quote never takes two "DEV"
        // numbers. The sequence is keyed by the calendar year of the send, not the year of
        // creation.
        quote.Number ??= await _sequences.NextAsync("DEV", DateTime.Now.Year);
        quote.Status = QuoteStatus.Sent;
        quote.SentAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Accepts a sent quote. An apartment, premise or parking that is no longer available
    /// refuses the acceptance; otherwise the acceptance lands in the property's history. A listing
    /// for sale becomes <c>Reserved</c>, and its other open quotes expire, reason "bien réservé",
    /// in the same transaction (RG-3).
    /// </summary>
    public async Task AcceptAsync(Guid id)
    {
        var quote = await LoadAsync(id);
        if (quote.Status != QuoteStatus.Sent)
            throw new AppException("Seul un devis envoyé s'accepte.");

        // Only apartments, premises and parkings are checked here. A listing yields null and
        // passes; it is handled after the save, where an Available listing becomes Reserved. A
        // property row that no longer exists also yields null and is not refused.
        var availability = quote.PropertyKind switch
        {
            PropertyKind.Apartment => await _apartments.GetAll().AsNoTracking()
                .Where(a => a.Id == quote.PropertyId).Select(a => (Status?)a.Status)
                .FirstOrDefaultAsync(),
            PropertyKind.Premise => await _premises.GetAll().AsNoTracking()
                .Where(p => p.Id == quote.PropertyId).Select(p => (Status?)p.Status)
                .FirstOrDefaultAsync(),
            PropertyKind.Parking => await _parkings.GetAll().AsNoTracking()
                .Where(p => p.Id == quote.PropertyId).Select(p => (Status?)p.Status)
                .FirstOrDefaultAsync(),
            _ => null
        };
        if (availability is { } status && status != Status.Available)
        {
            throw new AppException(status == Status.Sold
                ? "Ce lot est déjà vendu — le devis ne peut plus être accepté."
                : "Ce lot est déjà réservé — le devis ne peut plus être accepté.");
        }

        // The acceptance reserves the unit (QuoteAcceptance), so a unit whose sale the FGCMPI
        // guarantee blocks is refused here, before anything changes, as its reservation would be.
        if (availability == Status.Available && quote.ProjectId is { } projectId)
            await _fgcmpi.EnsureSaleAllowedForProjectAsync(projectId, quote.PropertyId);

        // The status change, the history entry, the listing reservation and the expiry of the
        // competing quotes share one transaction. If any step throws, the transaction is disposed
        // without a commit, so no half-accepted state remains.
        await using var transaction = await _unitOfWork.BeginTransactionAsync();
        quote.Status = QuoteStatus.Accepted;
        quote.DecidedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();

        // The acceptance goes into the property's history.
        if (quote.PropertyKind is PropertyKind.Apartment or PropertyKind.Premise or PropertyKind.Parking)
        {
            await _interactions.LogSubjectEventAsync(
                ActivitySubjectType.Property,
                quote.PropertyId,
                "Devis " + quote.Number + " accepté",
                $"{quote.ClientName} — prix négocié {quote.ProposedPrice:N0}");
        }

        if (quote.PropertyKind == PropertyKind.Listing)
        {
            var listing = await _listings.GetAll().FirstOrDefaultAsync(l => l.Id == quote.PropertyId);
            if (listing is not null && listing.Availability == ListingAvailabilityType.Available)
            {
                listing.Availability = ListingAvailabilityType.Reserved;
                await _unitOfWork.SaveChangesAsync();
            }
            // Runs even when the listing was already reserved or missing, so the other open quotes
            // on it still expire. The accepted quote's own id is excluded, or it would be expired
            // along with the others.
            await ExpireForReservedPropertyAsync(PropertyKind.Listing, quote.PropertyId, quote.Id);
        }

        await transaction.CommitAsync();
    }

    public async Task RefuseAsync(Guid id, string reason = null)
    {
        var quote = await LoadAsync(id);
        if (quote.Status != QuoteStatus.Sent)
            throw new AppException("Seul un devis envoyé se refuse.");
        quote.Status = QuoteStatus.Refused;
        quote.DecidedAt = DateTime.Now;
        if (!string.IsNullOrWhiteSpace(reason))
            quote.ExpiryReason = reason.Trim();
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task CancelAsync(Guid id)
    {
        var quote = await LoadAsync(id);
        if (quote.Status == QuoteStatus.Accepted)
            throw new AppException("Un devis accepté ne s'annule pas — il est figé (RG-6).");
        quote.Status = QuoteStatus.Cancelled;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>"Créer un devis similaire" — a fresh draft on the same property, price and validity.</summary>
    public async Task<QuoteDto> DuplicateAsync(Guid id)
    {
        var quote = await LoadAsync(id);
        return await CreateDraftAsync(new SaveQuoteDto
        {
            ClientId = quote.ClientId,
            PropertyKind = quote.PropertyKind,
            PropertyId = quote.PropertyId,
            ProposedPrice = quote.ProposedPrice,
            ValidityDays = Math.Max(1, (quote.ValidUntil - quote.CreationTime).Days),
            Notes = quote.Notes
        });
    }

    /// <summary>Archives every <b>sent</b> quote whose validity is past (RG-8) — a draft never
    /// expires: it is the estimator's unfinished work, not a promise to the client.</summary>
    public async Task<int> ExpireOverdueAsync()
    {
        var today = DateTime.Now.Date;
        // Filtering on Sent leaves drafts untouched. The strict < today keeps a quote valid
        // through the whole of its ValidUntil day.
        var overdue = await _quotes.GetAll()
            .Where(q => q.Status == QuoteStatus.Sent && q.ValidUntil < today)
            .ToListAsync();
        foreach (var quote in overdue)
        {
            quote.Status = QuoteStatus.Expired;
            quote.ExpiryReason = "validité dépassée";
        }
        // A single save covers all expired quotes; the save is skipped when none are overdue.
        if (overdue.Count > 0)
            await _unitOfWork.SaveChangesAsync();
        return overdue.Count;
    }

    // #region snippet_QuoteReminderFeature
    /// <summary>
    /// Puts a follow-up on the watch list for every <b>sent</b> quote that runs out within three
    /// days — the reminder the spec names ("send a reminder before expiry"), which
    /// <see cref="ExpireOverdueAsync"/> does not do: that one archives the overdue. Run it after
    /// <see cref="ExpireOverdueAsync"/>, so a quote that has already lapsed gets its "Expiré" entry
    /// rather than a pointless nag; each quote is reminded once (RG-8).
    /// </summary>
    public async Task<int> RemindExpiringAsync()
    {
        var today = DateTime.Now.Date;
        var horizon = today.AddDays(3);
        // The window is today through today + 3 inclusive, so up to four calendar days. Loaded
        // with no tracking: the sweep only reads quotes and never changes them.
        var expiring = await _quotes.GetAll().AsNoTracking()
            .Where(q => q.Status == QuoteStatus.Sent && q.ValidUntil >= today && q.ValidUntil <= horizon)
            .ToListAsync();
        if (expiring.Count == 0)
            return 0;

        // A rerun must not pile up duplicates: a quote that already has its reminder is skipped.
        var already = (await _interactionRows.GetAll().AsNoTracking()
                .Where(i => i.IsSystemGenerated && !i.IsFollowUpCompleted && i.Subject.StartsWith(ExpiryReminderPrefix))
                .Select(i => i.Subject)
                .ToListAsync())
            .ToHashSet();

        var created = 0;
        foreach (var quote in expiring)
        {
            // DaysLeft below can then be 0, 1, 2 or 3 only. A quote valid until today counts as 0,
            // "expire aujourd'hui".
            if (!QuoteExpiry.IsExpiringOn(quote.ValidUntil, today))
                continue; // guard — the filter has already limited us to the horizon
            var subject = SubjectFor(quote);
            if (already.Contains(subject))
                continue;

            var when = QuoteExpiry.DaysLeft(quote.ValidUntil, today) switch
            {
                0 => "expire aujourd'hui",
                1 => "expire demain",
                var d => $"expire dans {d} jours"
            };
            await _interactions.LogAsync(new CreatePartyInteractionDto
            {
                Party = PartyRef.Client(quote.ClientId),
                SubjectType = ActivitySubjectType.Quote,
                SubjectId = quote.Id,
                Type = InteractionType.Note,
                Subject = subject,
                Notes = $"{quote.PropertyLabel} — prix proposé {CurrencyFormat.Current.Write(quote.ProposedPrice, French)}, "
                        + $"validité jusqu'au {quote.ValidUntil:dd/MM/yyyy} ({when}).",
                OccurredAt = DateTime.Now,

                // It lands on the watch lists (today / this week):
                FollowUpDate = today,
                FollowUpNote = $"Relancer {quote.ClientName} avant l'expiration du devis {quote.Number} ({when}).",
                FollowUpPriority = FollowUpPriority.High,
                FollowUpAssignedToUserId = quote.SellerUserId == 0 ? null : quote.SellerUserId,
                IsSystemGenerated = true
            });
            // Adding the subject here also stops a second reminder within this run if two quotes
            // produce the same subject.
            already.Add(subject);
            created++;
        }
        return created;
    }

    /// <summary>
    /// Falls back to the first eight characters of the Guid when there is no number. Every sent
    /// quote has a number from MarkSentAsync, so the fallback only covers data that was never
    /// numbered.
    /// </summary>
    internal static string SubjectFor(Quote quote) =>
        ExpiryReminderPrefix + " — " + (quote.Number ?? quote.Id.ToString()[..8]);
    // #endregion

    /// <summary>
    /// A sale starting for a property voids every <b>other</b> still-open quote on it, in the
    /// same save (RG-3): each <c>Draft</c> or <c>Sent</c> one expires with the reason
    /// "bien réservé". <paramref name="exceptQuoteId"/> spares the one quote that just
    /// won the property.
    /// </summary>
    public async Task ExpireForReservedPropertyAsync(PropertyKind kind, Guid propertyId, Guid? exceptQuoteId = null)
    {
        // q.Id != exceptQuoteId with a null argument matches every quote, so nothing is spared.
        // Only Draft and Sent are touched; accepted, refused or cancelled quotes keep their
        // status.
        var open = await _quotes.GetAll()
            .Where(q => q.PropertyKind == kind
                        && q.PropertyId == propertyId
                        && (q.Status == QuoteStatus.Draft || q.Status == QuoteStatus.Sent)
                        && q.Id != exceptQuoteId)
            .ToListAsync();
        foreach (var quote in open)
        {
            quote.Status = QuoteStatus.Expired;
            quote.ExpiryReason = "bien réservé";
        }
        if (open.Count > 0)
            await _unitOfWork.SaveChangesAsync();
    }

    public async Task<QuoteDto> GetAsync(Guid id)
    {
        var quote = await _quotes.GetAll().AsNoTracking().FirstOrDefaultAsync(q => q.Id == id);
        return quote is null ? null : ToDto(quote);
    }

    // #region snippet_QuotePaging
    public async Task<PagedResultDto<QuoteDto>> GetPagedAsync(PagedQuoteRequestDto input)
    {
        var query = _quotes.GetAll().AsNoTracking();
        if (input.Status is { } status)
            query = query.Where(q => q.Status == status);
        if (input.ProjectId is { } projectId)
            query = query.Where(q => q.ProjectId == projectId);
        if (!string.IsNullOrWhiteSpace(input.Search))
        {
            // Search ignores case on number, client name and property label. Number is
            // null-checked because drafts have none yet.
            var term = input.Search.Trim().ToLower();
            query = query.Where(q => (q.Number != null && q.Number.ToLower().Contains(term))
                                      || q.ClientName.ToLower().Contains(term)
                                      || q.PropertyLabel.ToLower().Contains(term));
        }
        // Counted before paging, so TotalCount is the filtered total rather than the size of the
        // page.
        var total = await query.CountAsync();
        var quotes = await Order.Apply(query, input).Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
        return new PagedResultDto<QuoteDto>
        {
            TotalCount = total,
            Items = await WithSellerNamesAsync(quotes)
        };
    }
    // #endregion

    /// <summary>Newest first — the quotes tab of the client and property workspaces.</summary>
    public async Task<List<QuoteDto>> GetForClientAsync(Guid clientId)
    {
        var quotes = await _quotes.GetAll().AsNoTracking()
            .Where(q => q.ClientId == clientId)
            .OrderByDescending(q => q.CreationTime)
            .ToListAsync();
        return await WithSellerNamesAsync(quotes);
    }

    /// <summary>Newest first — every quote written on one property.</summary>
    public async Task<List<QuoteDto>> GetForPropertyAsync(PropertyKind kind, Guid propertyId)
    {
        var quotes = await _quotes.GetAll().AsNoTracking()
            .Where(q => q.PropertyKind == kind && q.PropertyId == propertyId)
            .OrderByDescending(q => q.CreationTime)
            .ToListAsync();
        return await WithSellerNamesAsync(quotes);
    }

    /// <summary>Writes the branded document to a temporary file and hands it to the shell.</summary>
    public async Task<QuoteDocumentDto> OpenDocumentAsync(Guid id)
    {
        var document = await RenderDocumentAsync(id);
        // The file name comes from the renderer, so opening the same quote twice overwrites the
        // same temporary file.
        var path = Path.Combine(Path.GetTempPath(), document.SuggestedFileName);
        await File.WriteAllTextAsync(path, document.Html);
        Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
        return document;
    }

    /// <summary>The quote as a standalone HTML document — the desktop build opens it in the
    /// default browser (RG-6: the document is a photograph of the quote).</summary>
    public async Task<QuoteDocumentDto> RenderDocumentAsync(Guid id)
    {
        var quote = await LoadAsync(id);
        var content = new QuoteDocument
        {
            Number = quote.Number ?? "—",
            DrawnUpOn = FrenchTypography.LongDate(quote.CreationTime),
            ValidUntil = FrenchTypography.LongDate(quote.ValidUntil),
            ClientName = quote.ClientName,
            PropertyLabel = quote.PropertyLabel,
            ListPrice = Money(quote.ListPrice),
            ProposedPrice = Money(quote.ProposedPrice),
            Notes = quote.Notes
        };
        var document = await _renderer.RenderAsync(
            "quote", content, Language.French, quote.Number ?? "devis");
        return new QuoteDocumentDto { Html = document.Html, SuggestedFileName = document.FileName + ".html" };
    }

    private static string Money(decimal value) =>
        CurrencyFormat.Current.Write(value, FrenchTypography.French);

    private async Task<Quote> LoadAsync(Guid id) =>
        await _quotes.GetAll().FirstOrDefaultAsync(q => q.Id == id)
        ?? throw new AppException("Devis introuvable.");

    private static QuoteDto ToDto(Quote quote) => new()
    {
        Id = quote.Id,
        RowVersion = quote.RowVersion,
        Number = quote.Number,
        ClientId = quote.ClientId,
        ClientName = quote.ClientName,
        PropertyKind = quote.PropertyKind,
        PropertyId = quote.PropertyId,
        ProjectId = quote.ProjectId,
        PropertyLabel = quote.PropertyLabel,
        ListPrice = quote.ListPrice,
        ProposedPrice = quote.ProposedPrice,
        ValidUntil = quote.ValidUntil,
        Status = quote.Status,
        SellerUserId = quote.SellerUserId,
        Notes = quote.Notes,
        CreationTime = quote.CreationTime,
        SentAt = quote.SentAt,
        DecidedAt = quote.DecidedAt,
        ExpiryReason = quote.ExpiryReason
    };

    /// <summary>Resolves the sellers' names in one query, so the grid shows a name rather than a number.</summary>
    private async Task<List<QuoteDto>> WithSellerNamesAsync(IReadOnlyList<Quote> quotes)
    {
        // Zero ids are dropped, and the user query is skipped when nothing is left. Those quotes
        // get a null SellerName, as does any id no longer found.
        var ids = quotes.Select(q => q.SellerUserId).Where(id => id != 0).Distinct().ToList();
        var names = ids.Count == 0
            ? new Dictionary<long, string>()
            : await _users.GetAll().AsNoTracking()
                .Where(u => ids.Contains(u.Id))
                .ToDictionaryAsync(u => u.Id, u => (u.Name + " " + u.Surname).Trim());
        return quotes.Select(quote =>
        {
            var dto = ToDto(quote);
            dto.SellerName = names.GetValueOrDefault(quote.SellerUserId);
            return dto;
        }).ToList();
    }

    private static readonly CultureInfo French = FrenchTypography.French;

    /// <summary>Newest first by default; every grid column sorts. The Id is always in the chain,
    /// so the paging can't reshuffle a page under the cursor.</summary>
    private static readonly SortKeyMap<Quote> Order = SortKeyMap<Quote>
        .KeyedBy("Newest", quote => quote.Id)
        .DescendingByDefault()
        .Add("Newest", quote => quote.CreationTime)
        .Add("Number", quote => quote.Number)
        .Add("Client", quote => quote.ClientName)
        .Add("Property", quote => quote.PropertyLabel)
        .Add("Validity", quote => quote.ValidUntil)
        .Add("Status", quote => quote.Status)
        .Add("QuoteProposedPrice", quote => quote.ProposedPrice);

    /// <summary>What a quote takes from its property: the label it carries, the public list price,
    /// the project (none for a listing) and whether the lot is still free.</summary>
    private sealed record PropertySnapshot(string Label, decimal ListPrice, Guid? ProjectId, bool IsAvailable);
}
// #endregion
