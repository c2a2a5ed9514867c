/*
 * Loads a mandate with the listing and owner it points to and maps them into a MandateDocument of
 * French-formatted strings and wording keys, which is rendered with the "mandate" template in
 * French. BuildAsync returns the rendered result, and OpenAsync builds it and then hands it to the
 * output. All reads are untracked. A missing mandate or listing throws AppException, while a
 * missing owner only leaves the contact line empty.
 */
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Listings;

/// <summary>
/// Builds the exclusive / simple-mandate instrument from the mandate row and
/// the property and owner it names. The wording of the two kinds is passed
/// as whole keys.
/// </summary>
public class MandateDocumentService : CytaVex.AppServiceBase, IMandateDocumentService
{
    private readonly CytaVex.Domain.IRepository<ListingMandate, System.Guid> _mandates;
    private readonly CytaVex.Domain.IRepository<Listing, System.Guid> _listings;
    private readonly CytaVex.Domain.IRepository<Client, System.Guid> _clients;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public MandateDocumentService(
        CytaVex.Domain.IRepository<ListingMandate, System.Guid> mandates,
        CytaVex.Domain.IRepository<Listing, System.Guid> listings,
        CytaVex.Domain.IRepository<Client, System.Guid> clients,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        CytaVex.Domain.ICurrentUser currentUser,
        CytaVex.Domain.ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _mandates = mandates;
        _listings = listings;
        _clients = clients;
        _renderer = renderer;
        _output = output;
    }

    public async System.Threading.Tasks.Task OpenAsync(System.Guid mandateId)
        => await _output.OpenAsync(await BuildAsync(mandateId));

    public async System.Threading.Tasks.Task<DocumentResult> BuildAsync(System.Guid mandateId)
    {
        // The mandate is loaded first because its ListingId and OwnerId drive the two lookups that
        // follow.
        var mandate = await _mandates.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(m => m.Id == mandateId)
            ?? throw new CytaVex.Domain.AppException("MandateNotFound");

        var listing = await _listings.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(l => l.Id == mandate.ListingId)
            ?? throw new CytaVex.Domain.AppException("MandateListingRequired");

        // There is no throw here: when the owner is null, Joined receives two nulls and
        // OwnerContact becomes null, while OwnerName still comes from the mandate row.
        var owner = await _clients.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == mandate.OwnerId);

        // Any kind other than Exclusive is treated as a simple mandate and gets the simple and
        // non-exclusivity wording keys.
        var exclusive = mandate.Kind == ListingMandateKind.Exclusive;

        // A size that is null, zero or negative gives no size line. A positive size is printed
        // with no decimals in French grouping. FeeBasisKey picks the sale-price basis only for
        // Vente, so every other kind, and a null kind, gets the rent-collected basis. TerminatedOn
        // stays null until TerminatedAt is set.
        var data = new MandateDocument
        {
            Number = mandate.Number,
            KindKey = exclusive ? "mandate_exclusive" : "mandate_simple",
            IssuedOn = FrenchTypography.LongDate(mandate.CreationTime),

            OwnerName = mandate.OwnerName,
            OwnerContact = Joined(owner?.Phone, owner?.Email),

            ListingName = listing.Name,
            ListingAddress = Joined(listing.Address, listing.City),
            ListingSize = listing.Size > 0 ? $"{listing.Size.ToString("N0", FrenchTypography.French)} m²" : null,

            StartDate = FrenchTypography.LongDate(mandate.StartDate),
            Duration = $"{mandate.DurationMonths}",
            LastDay = FrenchTypography.LongDate(mandate.LastDay),

            FeePercent = FrenchTypography.PercentCompact(mandate.FeePercent),
            FeeBasisKey = listing.Kind == ListingKindType.Vente
                ? "mandate_basis_sale_price"
                : "mandate_basis_rent_collected",

            ExclusivityKey = exclusive ? "mandate_exclusivity_note" : "mandate_non_exclusivity_note",
            Notes = mandate.Notes,

            TerminatedOn = mandate.TerminatedAt is { } ended ? FrenchTypography.LongDate(ended) : null,
            TerminationReason = mandate.TerminationReason,
        };

        // The output name is "mandat-" followed by the mandate number.
        return await _renderer.RenderAsync("mandate", data, CytaVex.Enums.Language.Fr, $"mandat-{mandate.Number}");
    }

    /// <summary>The values that are present, joined on one line, or null when there are none.</summary>
    private static string Joined(params string?[] values)
    {
        // Blank and null entries are dropped: ("0601", null) gives "0601", ("0601", "a@b") gives
        // "0601 — a@b", and all blank gives null.
        var present = values.Where(value => !string.IsNullOrWhiteSpace(value)).ToList();
        return present.Count == 0 ? null! : string.Join(" — ", present);
    }
}
