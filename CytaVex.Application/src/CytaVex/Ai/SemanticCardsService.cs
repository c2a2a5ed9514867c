/*
 * Builds searchable text cards for clients, deals, suppliers, projects, employees, apartments,
 * leases, listings and files, and lists the ids of soft-deleted rows of the same types so an index
 * can be kept in step. ChangedAsync pulls the rows created or modified since a given time,
 * projects only the columns each card needs, and turns each row into a SemanticCard whose body
 * comes from Compose. Document cards also read the file bytes and run the text extraction helpers
 * to fill kind, number, amount, parties and dates. DeletedAsync walks the same repositories, with
 * query filters removed, and returns (kind, id) pairs whose kind strings match those written on
 * the cards.
 */
using System.Runtime.CompilerServices;
using System.Text;
using CytaVex.Authorization;
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Hr;
using CytaVex.Ai;
using CytaVex.Listings;
using CytaVex.Projects;
using CytaVex.Rentals;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Ai;

/// <summary>
/// One semantic card per business row, assembled from the structured
/// columns already translated on the entity, so a client carries its
/// city / country name rather than a reference id. It is what the
/// embedding is written from, and so what the search and the AI ground on.
/// </summary>
public class SemanticCardsService : ISemanticCardsService
{
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IRepository<Deal, Guid> _deals;
    private readonly IRepository<Employee, Guid> _employees;
    private readonly IRepository<Apartment, Guid> _apartments;
    // No Tower / Floor here: a tower is just a label, so its own card would
    // carry nothing to match against. The tower and floor stay reachable
    // through the apartment card, which carries their names and numbers.
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<CytaVex.Files.File, Guid> _files;
    /// <summary>
    /// File content service, used only for document cards to fetch the stored bytes by file id.
    /// </summary>
    private readonly IFilesService _bytes;

    public SemanticCardsService(
        IRepository<Client, Guid> clients,
        IRepository<Supplier, Guid> suppliers,
        IRepository<Project, Guid> projects,
        IRepository<Deal, Guid> deals,
        IRepository<Employee, Guid> employees,
        IRepository<Apartment, Guid> apartments,
        IRepository<Lease, Guid> leases,
        IRepository<Listing, Guid> listings,
        IRepository<CytaVex.Files.File, Guid> files,
        IFilesService bytes)
    {
        _clients = clients;
        _suppliers = suppliers;
        _projects = projects;
        _deals = deals;
        _employees = employees;
        _apartments = apartments;
        _leases = leases;
        _listings = listings;
        _files = files;
        _bytes = bytes;
    }

    /// <summary>
    /// Card kinds are produced in a fixed order (clients, deals, suppliers, projects, employees,
    /// apartments, leases, listings, documents), all in one list; a null since rebuilds every card.
    /// </summary>
    public async Task<IReadOnlyList<SemanticCard>> ChangedAsync(DateTime? since)
    {
        var cards = new List<SemanticCard>();

        // Each query projects to an anonymous type so only the columns a card uses are loaded, and
        // enum columns are turned into words through CardLabels before they enter the card.
        var clients = await Changed(_clients, since)
            .Select(c => new { c.Id, c.Name, t = c.ClientTypeKind, g = c.Gender, c.NationalId,
                c.PassportNo, c.CrNumber, c.Email, c.Mobile, c.CountryName, c.CityName, c.Notes })
            .ToListAsync();
        foreach (var c in clients)
        {
            cards.Add(new SemanticCard("client", c.Id, c.Name, Compose(
                ("Type", CardLabels.ClientType(c.t)), ("Gender", CardLabels.Gender(c.g)),
                ("National id", c.NationalId), ("Passport", c.PassportNo), ("CR number", c.CrNumber),
                ("Email", c.Email), ("Mobile", c.Mobile), ("Country", c.CountryName),
                ("City", c.CityName), ("Notes", c.Notes))));
        }

        var deals = await Changed(_deals, since)
            .Select(d => new { d.Id, d.Title, d.Stage, d.TargetAmount, d.SourceKind,
                d.CampaignName, d.LostReason, d.ClientName })
            .ToListAsync();
        foreach (var d in deals)
        {
            // TargetAmount is optional; when null the Amount field is dropped by Compose. The
            // "0.##" format keeps up to two decimals, so 1500.50 becomes "1500.5" and 1200.00
            // becomes "1200".
            cards.Add(new SemanticCard("deal", d.Id, d.Title, Compose(
                ("Stage", CardLabels.DealStage(d.Stage)),
                ("Amount", d.TargetAmount?.ToString("0.##")), ("Source", CardLabels.LeadSource(d.SourceKind)),
                ("Campaign", d.CampaignName), ("Client", d.ClientName), ("Lost reason", d.LostReason))));
        }

        var suppliers = await Changed(_suppliers, since)
            .Select(s => new { s.Id, s.Name, s.TradingName, t = s.SupplierTypeKind, g = s.Grade,
                s.Phone, s.Email, c = s.CurrencyKind, s.Cr, s.Nif, s.Nis })
            .ToListAsync();
        foreach (var s in suppliers)
        {
            cards.Add(new SemanticCard("supplier", s.Id, s.Name, Compose(
                ("Trading name", s.TradingName), ("Type", CardLabels.SupplierType(s.t)),
                ("Grade", CardLabels.Grade(s.g)), ("Phone", s.Phone), ("Email", s.Email),
                ("Currency", CardLabels.Currency(s.c)), ("CR", s.Cr), ("NIF", s.Nif), ("NIS", s.Nis))));
        }

        var projects = await Changed(_projects, since)
            .Select(p => new { p.Id, p.Name, p.ProjectNo, s = p.ProjectStageKind })
            .ToListAsync();
        foreach (var p in projects)
        {
            cards.Add(new SemanticCard("project", p.Id, p.Name, Compose(
                ("Project no", p.ProjectNo), ("Stage", CardLabels.ProjectStage(p.s)))));
        }

        var employees = await Changed(_employees, since)
            .Select(x => new { x.Id, x.FullName, x.Position, g = x.Gender, x.NationalId,
                x.Mobile, x.Salary })
            .ToListAsync();
        foreach (var e in employees)
        {
            // Salary is not nullable, so the Salary field is on every employee card, even at zero
            // ("0").
            cards.Add(new SemanticCard("employee", e.Id, e.FullName, Compose(
                ("Position", e.Position), ("Gender", CardLabels.Gender(e.g)),
                ("National id", e.NationalId), ("Mobile", e.Mobile), ("Salary", e.Salary.ToString("0.##")))));
        }

        // Apartments and files go through ChangedAudited directly, which applies the same
        // created-or-modified filter as Changed but only requires a FullAuditedEntity.
        var apartments = await ChangedAudited(_apartments, since)
            .Select(a => new { a.Id, a.Name, a.UnitNo, s = a.ApartmentStatusKind, f = a.FinishingKind,
                a.Ratio, o = a.OwnerName, a.ProjectName, a.TowerName, a.FloorNumber,
                a.FloorOrdinalInTower })
            .ToListAsync();
        // With TowerName "A", FloorNumber 3, UnitNo 12 and no Name, the label is "A طابق 3 شقة
        // 12"; blank parts such as an empty tower name are removed before joining, so no double
        // spaces appear.
        foreach (var a in apartments)
        {
            // Label: the unit number plus the building context (tower, floor,
            // unit) — what someone asking for a unit would say, and what lifts
            // an unnamed unit above its siblings.
            var label = string.Join(" ", new[]
            {
                a.TowerName, $"طابق {a.FloorNumber}",
                string.IsNullOrWhiteSpace(a.Name) ? $"شقة {a.UnitNo}" : $"شقة {a.UnitNo} - {a.Name}",
            }.Where(p => !string.IsNullOrWhiteSpace(p)));
            // Floor ordinal and position are indexed once here. Embedding
            // "Floor 4" separately made unit questions match every 4 and 14,
            // which pushed the right apartment card outside the candidate set.
            cards.Add(new SemanticCard("apartment", a.Id, label, Compose(
                ("Project", a.ProjectName), ("Tower", a.TowerName),
                ("Floor", a.FloorOrdinalInTower > 0 ? $"{a.FloorOrdinalInTower}th" : null),
                ("Floor position", a.FloorNumber == 0 ? "Ground" : null),
                ("Status", CardLabels.ApartmentStatus(a.s)), ("Finishing", CardLabels.Finishing(a.f)),
                ("Ratio", a.Ratio.ToString("0.##")), ("Owner", a.o))));
        }

        // Lease cards are titled "{TenantName} — {ProjectName}", and both names are also repeated
        // in the body, so a search on either part can match.
        var leases = await Changed(_leases, since)
            .Select(l => new { l.Id, l.Amount, l.DateFrom, l.DateTo, s = l.LeaseStatus,
                p = l.PaymentPeriod, l.TotalPaidAmount, l.OwnerName, l.TenantName,
                l.ProjectName, l.ApartmentNo })
            .ToListAsync();
        foreach (var l in leases)
        {
            cards.Add(new SemanticCard("lease", l.Id, $"{l.TenantName} — {l.ProjectName}", Compose(
                ("Amount", l.Amount.ToString("0.##")), ("Status", CardLabels.Lease(l.s)), ("Payment", CardLabels.Payment(l.p)),
                ("Paid", l.TotalPaidAmount.ToString("0.##")), ("Owner", l.OwnerName),
                ("Tenant", l.TenantName), ("Project", l.ProjectName), ("Unit", l.ApartmentNo))));
        }

        var listings = await Changed(_listings, since)
            .Select(l => new { l.Id, l.Title, s = l.ListingStatus, l.Type, l.PropertyKind,
                l.IsFurnished, l.RentalFrequency, l.Quantity, l.ContractDurationDays,
                l.LastEntryDate })
            .ToListAsync();
        // Furnished is always written as "yes" or "no", and Quantity and Contract days are plain
        // numbers, so these three fields appear on every listing card; Available from is dropped
        // when LastEntryDate is null.
        foreach (var l in listings)
        {
            cards.Add(new SemanticCard("listing", l.Id, l.Title, Compose(
                ("Status", CardLabels.ListingStatus(l.s)), ("Type", CardLabels.ListingType(l.Type)),
                ("Property", CardLabels.PropertyKind(l.PropertyKind)),
                ("Furnished", l.IsFurnished ? "yes" : "no"), ("Rent", CardLabels.RentalFrequency(l.RentalFrequency)),
                ("Quantity", l.Quantity.ToString()),
                ("Contract days", l.ContractDurationDays.ToString()), ("Available from", l.LastEntryDate?.ToString("yyyy-MM-dd")))));
        }

        var documents = await ChangedAudited(_files, since)
            .Select(f => new { f.Id, f.FileName, k = f.FileKindKind, f.TypeOfDocument,
                f.IdentityNumber, f.IssuingAuthority, f.FileSize, Content = f.AiReadText, f.Number,
                f.ValidityDateFrom, f.ValidityDate })
            .ToListAsync();
        // The stored AiReadText is the starting text, trimmed, and becomes an empty string when
        // null.
        foreach (var f in documents)
        {
            // Stored extractor text is the fallback.
            var text = (f.Content ?? string.Empty).Trim();
            // Bytes are read only when the session carries a company id; otherwise fileBytes stays
            // null and the legacy Word parse below is skipped.
            var fileBytes = AppSession.State.CompanyId is { } company
                ? (await _bytes.ReadBytesAsync(f.Id)).Content
                : null;
            // A .doc is Word-Binary — parse it through its own reader so
            // a contract's amount and party names land in its card.
            if (fileBytes is not null && CytaVex.Rag.TextExtraction.IsLegacyWord(f.FileName))
                text = CytaVex.Rag.DocumentParsersExtra.ParseLegacyWord(fileBytes) ?? text;
            // Extraction runs only on non-blank text. The kind hint is Sheet for spreadsheet file
            // names, Contract for legacy Word names, and null otherwise, and ValidityDateFrom is
            // passed as the update time. Blank text leaves extracted at its default.
            var extracted = !string.IsNullOrWhiteSpace(text)
                ? CytaVex.Rag.DocumentExtraction.Extract(text,
                    kind: CytaVex.Rag.TextExtraction.IsSpreadsheet(f.FileName) ? CytaVex.Rag.DocumentKind.Sheet
                        : CytaVex.Rag.TextExtraction.IsLegacyWord(f.FileName) ? CytaVex.Rag.DocumentKind.Contract : null,
                    updatedUtc: f.ValidityDateFrom)
                : default;
            // Document number precedence: the stored IdentityNumber, then the stored Number, then
            // whatever the extractor found.
            var number = f.IdentityNumber ?? f.Number ?? extracted.DocumentNumber;
            // The card body uses the stored AiReadText for Content, not the parsed text, while the
            // fields set in the with block below come from the parsed text.
            cards.Add(new SemanticCard("document", f.Id, f.FileName, Compose(
                ("IdentityNumber", f.IdentityNumber), ("Number", f.Number),
                ("TypeOfDocument", f.TypeOfDocument), ("IssuingAuthority", f.IssuingAuthority),
                ("FileSize", f.FileSize.ToString()), ("Content", f.Content)))
                with
                {
                    // The kind detected by extraction wins; the stored file kind label is used
                    // only when extraction found none.
                    Kind = extracted.DocumentKind is { } documentKind ? CardLabels.DocumentKind(documentKind) : CardLabels.FileKind(f.k),
                    DocumentNumber = number,
                    Extracted = !string.IsNullOrWhiteSpace(text),
                    // ValidityDate is the end of the document's validity window.
                    Expired = f.ValidityDate < DateTime.UtcNow,
                    Amount = extracted.Amount, Currency = extracted.Currency,
                    DocumentDate = extracted.DocumentDate,
                    Parties = extracted.Parties.Count > 0 ? string.Join(" — ", extracted.Parties) : null,
                    HasTable = extracted.TableRows.Count > 0,
                });
        }

        // The list is returned as built, with no de-duplication across kinds; each card is keyed
        // by its kind string plus the row id.
        return cards;
    }

    // Rows soft-deleted since the given time, as (type, id) pairs, so their
    // cards can be dropped from the search index.
    public async Task<IReadOnlyList<(string EntityKind, Guid EntityId)>> DeletedAsync(DateTime since)
    {
        // The kind strings here must match the ones used in ChangedAsync, so that a deleted id
        // points at the card that was written for it.
        var deleted = new List<(string, Guid)>();
        deleted.AddRange(await Deleted(_clients, "client", since));
        deleted.AddRange(await Deleted(_suppliers, "supplier", since));
        deleted.AddRange(await Deleted(_projects, "project", since));
        deleted.AddRange(await Deleted(_deals, "deal", since));
        deleted.AddRange(await Deleted(_employees, "employee", since));
        deleted.AddRange(await DeletedAudited(_apartments, "apartment", since));
        deleted.AddRange(await Deleted(_leases, "lease", since));
        deleted.AddRange(await Deleted(_listings, "listing", since));
        deleted.AddRange(await DeletedAudited(_files, "document", since));
        return deleted;
    }

    // Rows created or modified since the given time; every row when no
    // time is given.
    private static IQueryable<T> Changed<T>(IRepository<T, Guid> repository, DateTime? since)
        where T : CompanyEntityBase<Guid> => ChangedAudited(repository, since);

    /// <summary>
    /// A row counts as changed if it was created at or after since, or modified at or after since.
    /// For example, with since at 10:00, a row created at 09:00 and modified at 10:30 is included,
    /// while one created at 09:00 and never modified is not.
    /// </summary>
    private static IQueryable<T> ChangedAudited<T>(IRepository<T, Guid> repository, DateTime? since)
        where T : FullAuditedEntity<Guid>
    {
        // No since means a full rebuild: every row visible through the repository's normal
        // filters.
        if (since is null)
            return repository.GetAll();
        return repository.GetAll().Where(row =>
            row.CreationTime >= since.Value
            || (row.LastModificationTime != null && row.LastModificationTime >= since.Value));
    }

    // The soft-delete filter has to come off before asking what was
    // deleted — or nothing is ever listed.
    private static async Task<List<(string, Guid)>> Deleted<T>(
        IRepository<T, Guid> repository, string kind, DateTime since)
        where T : CompanyEntityBase<Guid>
    {
        // IgnoreQueryFilters in EF Core removes every global filter, not just soft delete, so the
        // current company is matched explicitly here.
        var companyId = AppSession.State.CompanyId;
        var ids = await repository.GetAll().IgnoreQueryFilters()
            .Where(row => row.CompanyId == companyId
                && row.IsDeleted && row.DeletionTime != null && row.DeletionTime >= since)
            .Select(row => row.Id).ToListAsync();
        // Each id is paired with the kind string passed in by DeletedAsync.
        return ids.Select(id => (kind, id)).ToList();
    }

    /// <summary>
    /// Same soft-delete lookup as Deleted, but with no company condition, since these entities are
    /// only constrained to FullAuditedEntity.
    /// </summary>
    private static async Task<List<(string, Guid)>> DeletedAudited<T>(
        IRepository<T, Guid> repository, string kind, DateTime since)
        where T : FullAuditedEntity<Guid>
    {
        var ids = await repository.GetAll().IgnoreQueryFilters()
            .Where(row => row.IsDeleted && row.DeletionTime != null && row.DeletionTime >= since)
            .Select(row => row.Id).ToListAsync();
        return ids.Select(id => (kind, id)).ToList();
    }

    /// <summary>
    /// Joins non-blank fields as "Label : value", separated by ". ", in argument order. For
    /// example, ("Type", "Person"), ("Email", null), ("City", " X ") gives "Type : Person. City :
    /// X". A row with every value blank gives an empty string.
    /// </summary>
    private static string Compose(params (string Label, string? Value)[] fields)
    {
        var sb = new StringBuilder();
        foreach (var (label, value) in fields)
        {
            if (string.IsNullOrWhiteSpace(value)) continue;
            // The separator goes in only after the first written field, so skipped blanks never
            // leave a leading or doubled ". ".
            if (sb.Length > 0) sb.Append(". ");
            sb.Append(label).Append(" : ").Append(value.Trim());
        }
        return sb.ToString();
    }
}
