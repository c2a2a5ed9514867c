using CytaVex.Clients;
using CytaVex.Cashiers;
using CytaVex.Suppliers;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Lists;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// A sale invoice: draft → issued → credited.
///
/// Issuing an invoice is the single most important write in the App — it takes a reference out
/// of the sequence and posts real lines, and it is irreversible: an issued
/// invoice is corrected by a credit note, never by editing. That rule is the whole reason
/// <see cref="NumberSequence"/> exists.
/// </summary>
public class InvoiceAppService(
    IRepository<Invoice, Guid> invoices,
    IRepository<Account, Guid> accounts,
    IRepository<Client, Guid> clients,
    IRepository<Supplier, Guid> suppliers,
    IRepository<Company.Company, Guid> companies,
    IRepository<Cashier, Guid> cashiers,
    IRepository<PurchaseOrder, Guid> purchaseOrders,
    IRepository<InvoiceSituationLink, Guid> situationLinks,
    IJournalAppService journal,
    INumberSequenceService sequences,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IInvoiceAppService
{
    /// <summary>
    /// A sale invoice is ordered newest first by default (customer invoices, RG-2) and may be
    /// re-sorted by column header. An issued invoice's number is the legal running reference, so
    /// it is a column; its creation instant and id tie-break the rest.
    /// </summary>
    private static readonly SortKeyMap<Invoice> Order = SortKeyMap<Invoice>
        .KeyedBy("Date", invoice => invoice.Id)
        .DescendingByDefault()
        .ThenBy(invoice => invoice.CreationTime)
        .Add("Date", invoice => invoice.Date)
        .Add("Number", invoice => invoice.Number)
        .Add("Reference", invoice => invoice.SupplierReference)
        .Add("Client", invoice => invoice.ClientName)
        .Add("Status", invoice => invoice.Status);

    public async Task<List<InvoiceDto>> GetAllAsync(
        int? year = null,
        InvoiceStatus? status = null,
        InvoiceDirection direction = InvoiceDirection.Sales)
    {
        // No tracking: this path only reads, and the rows are mapped to DTOs.
        IQueryable<Invoice> query = invoices.GetAll()
            .AsNoTracking()
            .Include(i => i.Lines)
            .Where(i => i.Direction == direction);

        if (year.HasValue)
            query = query.Where(i => i.Date.Year == year.Value);

        if (status.HasValue)
            query = query.Where(i => i.Status == status.Value);

        List<Invoice> rows = await query
            .OrderByDescending(i => i.Date)
            .ThenByDescending(i => i.CreationTime)
            .ToListAsync();

        return await WithPaymentsAsync(rows);
    }

    public async Task<PagedResultDto<InvoiceDto>> GetPagedAsync(PagedInvoiceRequestDto input)
    {
        IQueryable<Invoice> query = invoices.GetAll()
            .AsNoTracking()
            .Include(i => i.Lines)
            .Where(i => i.Direction == input.Direction);

        if (input.Year is { } year)
            query = query.Where(i => i.Date.Year == year);

        if (input.Status is { } status)
            query = query.Where(i => i.Status == status);

        if (!string.IsNullOrWhiteSpace(input.Search))
        {
            var term = input.Search.Trim();
            query = query.Where(i =>
                (i.Number != null && i.Number.Contains(term))
                || (i.ClientName != null && i.ClientName.Contains(term))
                || (i.SupplierReference != null && i.SupplierReference.Contains(term)));
        }

        // The count runs on the filtered query before paging, so it is the full match count and
        // not the page size.
        var total = await query.CountAsync();

        // Sorting comes from the key map, with date descending and then creation time and id as
        // tie-breaks. The paging is stable only because of those tie-breaks.
        List<Invoice> page = await Order.Apply(query, input)
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();

        return new PagedResultDto<InvoiceDto> { TotalCount = total, Items = await WithPaymentsAsync(page) };
    }

    /// <summary>
    /// The exercise header split by direction in one query, so a caller can show a sales count and
    /// a purchase count — or decide a YEAR-CHANGE is safe — without reading every row.
    /// </summary>
    public async Task<IReadOnlyDictionary<InvoiceDirection, int>> CountByDirectionAsync(int year)
    {
        var rows = await invoices.GetAll()
            .AsNoTracking()
            .Where(invoice => invoice.Date.Year == year)
            .GroupBy(invoice => invoice.Direction)
            .Select(group => new { Direction = group.Key, Count = group.Count() })
            .ToListAsync();

        // A direction with no invoice in the year has no key, rather than a zero count.
        return rows.ToDictionary(row => row.Direction, row => row.Count);
    }

    public async Task<InvoiceYearTotalsDto> GetYearTotalsAsync(
        int? year = null,
        InvoiceDirection direction = InvoiceDirection.Sales)
    {
        IQueryable<Invoice> query = invoices.GetAll().AsNoTracking()
            .Where(i => i.Direction == direction && i.Status != InvoiceStatus.Draft);

        if (year.HasValue)
            query = query.Where(i => i.Date.Year == year.Value);

        List<Invoice> rows = await query.Include(i => i.Lines).ToListAsync();

        // The totals cover every non-draft row, so credited invoices and their credit notes are
        // both counted. A credit note's negative total offsets the original it credits.
        var total = rows.Sum(i => i.TotalInclTax);
        var tax = rows.Sum(i => i.TotalTax);
        // The credited original has left the issued pile, and its credit note offsets it: the note
        // stays out too, or the credit would count twice.
        var issued = rows.Where(i => i.Status == InvoiceStatus.Issued && i.CreditNoteOfInvoiceId == null).ToList();
        var issuedTotal = issued.Sum(i => i.TotalInclTax);

        // What the issued pile is still owed: the cashier rows pointing at an issued invoice,
        // summed in one query.
        var issuedIds = issued.Select(i => i.Id).ToList();
        // The cashier query is skipped when nothing is issued. The cast to decimal? lets SumAsync
        // return null on no rows, which then reads as zero.
        var paid = issuedIds.Count == 0
            ? 0m
            : await cashiers.GetAll()
                .AsNoTracking()
                .Where(payment => !payment.IsRemoved
                                  && payment.InvoiceId != null
                                  && issuedIds.Contains(payment.InvoiceId.Value))
                .SumAsync(payment => (decimal?)(payment.Amount ?? 0m)) ?? 0m;

        // Only issued invoices, credit notes aside, enter the outstanding figure. Example: issued
        // totals of 1 000 with 400 paid give 600.
        return new InvoiceYearTotalsDto
        {
            Total = total,
            Tax = tax,
            Outstanding = issuedTotal - paid
        };
    }

    /// <summary>The sale invoices of one client, newest first — the client's invoice tab.</summary>
    public async Task<List<InvoiceDto>> GetForClientAsync(Guid clientId)
    {
        List<Invoice> clientInvoices = await invoices.GetAll()
            .AsNoTracking()
            .Include(i => i.Lines)
            .Where(i => i.Direction == InvoiceDirection.Sales && i.ClientId == clientId)
            .OrderByDescending(i => i.Date)
            .ThenByDescending(i => i.CreationTime)
            .ToListAsync();

        return await WithPaymentsAsync(clientInvoices);
    }

    public async Task<InvoiceDto> GetAsync(Guid id)
    {
        Invoice invoice = await invoices.GetAll()
            .AsNoTracking()
            .Include(i => i.Lines)
            .FirstOrDefaultAsync(i => i.Id == id)
            ?? throw new AppException("Invoice not found.");

        // There is exactly one row in and one out, so index 0 is the invoice asked for.
        return (await WithPaymentsAsync([invoice]))[0];
    }

    public async Task<InvoiceDto> SaveDraftAsync(SaveInvoiceDto input)
    {
        if (input.Lines.Count == 0)
            throw new AppException("An invoice needs at least one line.");

        Invoice? existing = input.Id == Guid.Empty
            ? null
            : await invoices.GetAll()
                .Include(i => i.Lines)
                .FirstOrDefaultAsync(i => i.Id == input.Id);

        // This is armed before the status check, so the caller's row version is in force for the
        // update of a draft.
        ConcurrencyArming.ArmFor(invoices, existing, input);

        // Only a draft may be saved again. Any other status is refused before any field is
        // overwritten.
        if (existing is { Status: not InvoiceStatus.Draft })
            throw new AppException("An issued invoice cannot be changed. Use a credit note.");

        Invoice invoice = existing ?? new Invoice
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            Direction = input.Direction
        };

        invoice.ClientId = input.ClientId;
        invoice.SupplierId = input.SupplierId;
        invoice.SupplierReference = input.SupplierReference;
        // Only the calendar day is kept. The date drives the sequence year and the journal entry
        // date.
        invoice.Date = input.Date.Date;
        invoice.DueDate = input.DueDate;
        invoice.Notes = input.Notes;

        // Un achat hors marché peut citer le bon d'achat qui le commande ; une
        // facture de vente n'a pas à connaître les achats de la société.
        invoice.PurchaseOrderId = input.Direction == InvoiceDirection.Purchase ? input.PurchaseOrderId : null;
        // The off-market flag can only be true on a purchase. Whatever the input says, a sale
        // always stores false.
        invoice.OffMarket = input.Direction == InvoiceDirection.Purchase && input.OffMarket;

        // RG-3 : un achat hors marché s'explique. Le contrôle de sortie l'exige
        // déjà ; la saisie le refuse aussi, sans quoi la faute ne se verrait qu'une fois le
        // document sorti.
        if (invoice.OffMarket && string.IsNullOrWhiteSpace(input.OffMarketReason))
            throw new AppException("Un achat hors marché doit porter un motif (RG-3).");

        // The reason is stored trimmed, and only alongside the flag. Clearing the flag drops the
        // reason.
        invoice.OffMarketReason = invoice.OffMarket ? input.OffMarketReason?.Trim() : null;

        await CopyPartyIdentityAsync(invoice);

        // The lines are replaced as a whole on every save, so a line missing from the input
        // disappears.
        invoice.Lines.Clear();
        foreach (InvoiceLineDto line in input.Lines)
        {
            // Lines are rebuilt from the input; the DTO's id is not carried over.
            invoice.Lines.Add(new InvoiceLine
            {
                InvoiceId = invoice.Id,
                Description = line.Description,
                Quantity = line.Quantity <= 0 ? 1 : line.Quantity,
                UnitPrice = line.UnitPrice,
                VatRate = line.VatRate,
                AccountId = line.AccountId
            });
        }

        // An empty input id means a new invoice. The concurrency arming above has already run with
        // a null existing invoice.
        if (existing is null)
            await invoices.InsertAsync(invoice);
        else
            await invoices.UpdateAsync(invoice);

        await unitOfWork.SaveChangesAsync();
        return (await WithPaymentsAsync([invoice]))[0];
    }

    /// <summary>
    /// The chart account a person's last invoice line used: recent invoices to or
    /// from the counterparty, newest first, lines walked in the order they sit. Backdated
    /// invoices sort last (<c>Date</c> decides, creation breaks ties) so they never pull the
    /// default away from what the firm is doing now.
    /// </summary>
    public async Task<Guid?> GetLastLineAccountAsync(Guid? clientId, Guid? supplierId)
    {
        if (clientId is null && supplierId is null)
            return null;

        return await invoices.GetAll()
            .AsNoTracking()
            .Where(i => clientId != null ? i.ClientId == clientId : i.SupplierId == supplierId)
            .SelectMany(i => i.Lines.Select(line => new { i.Date, i.CreationTime, line.AccountId }))
            .Where(x => x.AccountId != null)
            .OrderByDescending(x => x.Date)
            .ThenByDescending(x => x.CreationTime)
            .Select(x => x.AccountId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Issues an invoice — the single most important write in the App: it takes a reference out of
    /// the sequence and posts the lines, so it is irreversible. One call performs the whole
    /// transition: lines are validated, the sequence picks the reference (type + year), the
    /// identity is copied from the sheet onto the invoice, and the lines are posted.
    /// </summary>
    /// <remarks>
    /// A purchase invoice on a statement is not posted here — it was recorded on the day each
    /// situation was validated. It is still issued and takes its reference. A
    /// purchase mixing situations and free lines is refused (<see cref="RefuseHybridAsync"/>).
    /// </remarks>
    public async Task<InvoiceDto> IssueAsync(Guid id)
    {
        Invoice invoice = await invoices.GetAll()
            .Include(i => i.Lines)
            .FirstOrDefaultAsync(i => i.Id == id)
            ?? throw new AppException("Invoice not found.");

        if (invoice.Status != InvoiceStatus.Draft)
            throw new AppException("This invoice has already been issued.");

        if (invoice.Lines.Count == 0)
            throw new AppException("An invoice needs at least one line.");

        // An invoice with nothing to bill is not a paper: refused at the split,
        // refused again here for the invoice saved through any other route.
        if (invoice.TotalInclTax <= 0)
            throw new AppException("An invoice needs a positive total.");

        await RefuseHybridAsync(invoice);

        // The reference is drawn from the sequence for the type ("ACH" for a purchase, "FAC" for a
        // sale) and the year of the invoice's own date, not of today. An invoice dated in the
        // previous year therefore takes that year's next number. Every check that can refuse the
        // issue runs before this line.
        invoice.Number = await sequences.NextAsync(
            invoice.Direction == InvoiceDirection.Purchase ? "ACH" : "FAC",
            invoice.Date.Year);

        invoice.Status = InvoiceStatus.Issued;
        invoice.IssuedAt = DateTime.Now;

        // The identity is copied again at issue, so the invoice keeps the sheet as it stands when
        // the number is taken, not when the draft was saved.
        await CopyPartyIdentityAsync(invoice);
        await invoices.UpdateAsync(invoice);
        // The issued state and its number are saved before anything is posted. If posting then
        // throws, the invoice stays issued with its reference, and this method will not post it
        // again, because it refuses anything that is not a draft.
        await unitOfWork.SaveChangesAsync();

        // This must run after the update: for a purchase, PostAsync first checks whether
        // situations recorded the invoice, and returns without posting if so.
        await PostAsync(invoice);

        return (await WithPaymentsAsync([invoice]))[0];
    }

    /// <summary>
    /// Posts an invoice's journal entry: the party account for the total, one leg per line
    /// account for the amounts before tax, and the VAT account for the tax. A purchase recorded
    /// by its situations posts nothing; a negative invoice swaps debit and credit.
    /// </summary>
    private async Task PostAsync(Invoice invoice)
    {
        // A purchase on a statement was recorded by its situations.
        if (await RecordedByItsSituationsAsync(invoice))
            return;

        List<Account> chart = await accounts.GetAll().AsNoTracking().ToListAsync();
        var isPurchase = invoice.Direction == InvoiceDirection.Purchase;

        Guid? party = Code(chart, isPurchase ? PayableCode : ReceivableCode);
        Guid? defaultCounterpart = Code(chart, isPurchase ? ExpenseCode : RevenueCode);

        // VAT on cash: a company on VAT on collection posts its output VAT to
        // the pending account, which the collection release moves to VAT collected. A purchase
        // keeps its deduction account whatever the regime.
        var vatOnCollection = !isPurchase && await VatOnCollectionAsync();
        // Only a sale on VAT on collection uses the pending account "4458". A purchase always uses
        // "4456", whatever the regime.
        Guid? vat = Code(chart, isPurchase ? VatDeductibleCode : vatOnCollection ? VatPendingCode : VatCollectedCode);

        // All three accounts must exist before any line is built, so a partial chart fails before
        // the journal is touched.
        if (party is null || defaultCounterpart is null || vat is null)
            throw new AppException("The chart of accounts is missing the accounts an invoice needs. Seed the default chart.");

        var lines = new List<JournalLine>();

        if (isPurchase)
        {
            lines.Add(new JournalLine { AccountId = party.Value, Credit = invoice.TotalInclTax });

            // Lines are grouped by account, so there is one leg per chart account, not per line. A
            // line with no account falls to the default expense account. Example: two lines of 300
            // and 200 on no account give a single 500 debit on "60".
            foreach (var group in invoice.Lines.GroupBy(l => l.AccountId ?? defaultCounterpart.Value))
                lines.Add(new JournalLine { AccountId = group.Key, Debit = group.Sum(l => l.AmountExclTax) });

            // A zero-tax invoice posts no VAT leg, rather than a zero line.
            if (invoice.TotalTax != 0)
                lines.Add(new JournalLine { AccountId = vat.Value, Debit = invoice.TotalTax });
        }
        else
        {
            lines.Add(new JournalLine { AccountId = party.Value, Debit = invoice.TotalInclTax });

            // Same grouping as the purchase side. Lines with no account are pooled on the revenue
            // account "70".
            foreach (var group in invoice.Lines.GroupBy(l => l.AccountId ?? defaultCounterpart.Value))
                lines.Add(new JournalLine { AccountId = group.Key, Credit = group.Sum(l => l.AmountExclTax) });

            if (invoice.TotalTax != 0)
                lines.Add(new JournalLine { AccountId = vat.Value, Credit = invoice.TotalTax });
        }

        // A credit invoice is the mirror image: every leg is negative, which on
        // a journal line means swapping debit and credit.
        if (invoice.TotalInclTax < 0)
        {
            // Each leg is mirrored by taking the negated opposite side. A sale credit note for -1
            // 200 posts party Debit -1 200, which becomes Credit 1 200, and revenue Credit -1 000,
            // which becomes Debit 1 000. Every amount on the posted lines is then zero or
            // positive.
            lines = [.. lines.Select(l => new JournalLine
            {
                AccountId = l.AccountId,
                Debit = -l.Credit,
                Credit = -l.Debit
            })];
        }

        await journal.CreateEntryAsync(new JournalEntry
        {
            Date = invoice.Date,
            JournalCode = isPurchase ? JournalCode.Purchases : JournalCode.Sales,
            Reference = ReferencePrefix + invoice.Id,
            Description = $"{invoice.Number} — {invoice.ClientName}".Trim(' ', '—'),
            Lines = lines
        });
    }

    /// <summary>The id of the chart account carrying <paramref name="code"/>, if any.</summary>
    private static Guid? Code(List<Account> chart, string code) =>
        chart.FirstOrDefault(account => account.Code == code)?.Id;

    /// <summary>
    /// Whether situations recorded this purchase invoice, so it is not recorded again
    /// A credit note is looked up by the invoice it credits.
    /// </summary>
    private async Task<bool> RecordedByItsSituationsAsync(Invoice invoice)
    {
        if (invoice.Direction != InvoiceDirection.Purchase)
            return false;

        // A credit note is never linked to situations itself. It is checked against the invoice it
        // credits, so the credit note of a situation-recorded purchase posts nothing either.
        Guid recorded = invoice.CreditNoteOfInvoiceId ?? invoice.Id;

        return await situationLinks.GetAll().AsNoTracking()
            .AnyAsync(link => link.InvoiceId == recorded);
    }

    /// <summary>
    /// Une facture mêlant situations et lignes libres se comptabiliserait à moitié : les
    /// situations à leur validation, les lignes libres au jour de l'émission. Son retrait
    /// joindrait alors un constat à un retrait, et corrigerait deux dates là où il n'y en a
    /// qu'une — on ne l'émet pas à demi, on la partage à la main.
    /// </summary>
    private async Task RefuseHybridAsync(Invoice invoice)
    {
        if (invoice.Direction != InvoiceDirection.Purchase)
            return;

        var inSituations = await situationLinks.GetAll().AsNoTracking()
            .Where(link => link.InvoiceId == invoice.Id)
            .SumAsync(link => link.Amount);

        // A purchase with no situation amount is an ordinary invoice and is posted in full at
        // issue.
        if (inSituations <= 0)
            return;

        // Arrondi à chaque ligne près : la somme réelle diffère de la somme théorique d'au plus
        // un centime par ligne.
        if (Math.Abs(invoice.TotalInclTax - inSituations) <= 0.01m * Math.Max(1, invoice.Lines.Count))
            return;

        throw new AppException(
            "Cette facture mêle des situations validées et des lignes libres : les situations ont "
            + "déjà été comptabilisées, les lignes libres ne l'ont pas été, et une facture ne se "
            + "comptabilise pas à moitié. Saisissez les lignes libres sur une facture séparée.");
    }

    /// <summary>
    /// Whether the company is on VAT on cash. With no current company or no
    /// company row, it reads as VAT on invoicing.
    /// </summary>
    private async Task<bool> VatOnCollectionAsync()
    {
        // With no current company the regime reads as VAT on invoicing, so output VAT goes to
        // "4457".
        if (CurrentCompany.CompanyId is not { } companyId)
            return false;

        var company = await companies.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId);

        return company?.VatOnCollection == true;
    }

    /// <summary>
    /// The invoice stores the recipient's identity verbatim from the sheet — the
    /// sheet is editable, the invoice is history.
    /// </summary>
    private async Task CopyPartyIdentityAsync(Invoice invoice)
    {
        if (invoice.Direction == InvoiceDirection.Purchase)
        {
            // An invoice with no party, or with a party no longer found, keeps whatever identity
            // it already stores.
            if (invoice.SupplierId is not { } supplierId)
                return;

            var supplier = await suppliers.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == supplierId);

            if (supplier is null)
                return;

            // A supplier's identity is written into the same Client* fields that a sale uses.
            invoice.ClientName = supplier.CompanyName;
            invoice.ClientAddress = supplier.CompanyAddress;
            invoice.ClientNif = supplier.Tva;
            invoice.ClientNis = supplier.Nis;
            invoice.ClientRegistreCommerce = supplier.CompantRegistrationNumber;
            return;
        }

        if (invoice.ClientId is not { } clientId)
            return;

        var client = await clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId);

        if (client is null)
            return;

        // The client name is trimmed, so a stray space on the sheet does not reach the issued
        // paper.
        invoice.ClientName = client.FullName.Trim();
        invoice.ClientAddress = client.Address;
        invoice.ClientNif = client.Nif;
        invoice.ClientNis = client.Nis;
        invoice.ClientRegistreCommerce = client.RegistreCommerce;
    }

    /// <summary>
    /// Issues a credit note for an issued invoice and marks the original as credited. An issued
    /// invoice is never edited; replacing it happens here.
    /// </summary>
    public async Task<InvoiceDto> CreditAsync(Guid id, string? reason = null)
    {
        Invoice invoice = await invoices.GetAll()
            .Include(i => i.Lines)
            .FirstOrDefaultAsync(i => i.Id == id)
            ?? throw new AppException("Invoice not found.");

        if (invoice.Status == InvoiceStatus.Draft)
            throw new AppException("A draft is deleted, not credited.");

        // A credited invoice refuses a second credit, so a credited invoice ordinarily has a
        // single credit note.
        if (invoice.Status == InvoiceStatus.Credited)
            throw new AppException("This invoice has already been credited.");

        // A credit note takes its number from the current year and today's date, not from the
        // original's date. Its prefix is "AVA" for a purchase and "AVO" for a sale.
        Invoice credit = new()
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            Number = await sequences.NextAsync(
                invoice.Direction == InvoiceDirection.Purchase ? "AVA" : "AVO",
                DateTime.Now.Year),
            Status = InvoiceStatus.Issued,
            Date = DateTime.Now.Date,
            Direction = invoice.Direction,
            SupplierId = invoice.SupplierId,
            SupplierReference = invoice.SupplierReference,
            ClientId = invoice.ClientId,
            ClientName = invoice.ClientName,
            ClientAddress = invoice.ClientAddress,
            ClientNif = invoice.ClientNif,
            ClientNis = invoice.ClientNis,
            ClientRegistreCommerce = invoice.ClientRegistreCommerce,
            CreditNoteOfInvoiceId = invoice.Id,
            IssuedAt = DateTime.Now,
            Notes = string.IsNullOrWhiteSpace(reason)
                ? $"Avoir sur facture {invoice.Number}"
                : $"Avoir sur facture {invoice.Number} — {reason}"
        };

        // Negative quantities: a credit note is the same shape with the signs flipped, so totals
        // follow from the same formulas instead of being stored separately.
        foreach (InvoiceLine line in invoice.Lines)
        {
            credit.Lines.Add(new InvoiceLine
            {
                Id = Guid.NewGuid(),
                InvoiceId = credit.Id,
                Description = line.Description,
                Quantity = -line.Quantity,
                UnitPrice = line.UnitPrice,
                VatRate = line.VatRate,
                AccountId = line.AccountId
            });
        }

        await invoices.InsertAsync(credit);

        // The original's new status and the credit note's insertion go out in the same save. The
        // credit note is posted only after both are stored.
        invoice.Status = InvoiceStatus.Credited;
        await invoices.UpdateAsync(invoice);

        await unitOfWork.SaveChangesAsync();

        // The credit note posts the mirror of the original's entry, unless the original was
        // recorded by its situations (PostAsync).
        await PostAsync(credit);

        return (await WithPaymentsAsync([credit]))[0];
    }

    /// <summary>
    /// The journal entries an invoice produced: its own, and — for a credited invoice — the ones
    /// that reversed it.
    /// </summary>
    public async Task<List<JournalEntry>> GetJournalEntriesAsync(Guid invoiceId)
    {
        List<JournalEntry> entries = await journal.GetEntriesByReferenceAsync(ReferencePrefix + invoiceId);

        List<Guid> creditNoteIds = await invoices.GetAll().AsNoTracking()
            .Where(note => note.CreditNoteOfInvoiceId == invoiceId)
            .Select(note => note.Id)
            .ToListAsync();

        foreach (Guid noteId in creditNoteIds)
            entries.AddRange(await journal.GetEntriesByReferenceAsync(ReferencePrefix + noteId));

        // Entries from the original and its credit notes are merged in date order, with creation
        // time breaking ties.
        return [.. entries.OrderBy(entry => entry.Date).ThenBy(entry => entry.CreationTime)];
    }

    public async Task DeleteDraftAsync(Guid id)
    {
        Invoice? invoice = await invoices.GetAll().FirstOrDefaultAsync(i => i.Id == id);

        // An unknown id is a silent no-op, not an error.
        if (invoice is null)
            return;

        if (invoice.Status != InvoiceStatus.Draft)
            throw new AppException("Only a draft can be deleted. Issued invoices are credited.");

        await invoices.DeleteAsync(invoice);
        await unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Maps invoices to DTOs with what has been paid on each, the number of the purchase order it
    /// cites and, for a credited invoice, the credit note that replaced it.
    /// </summary>
    private async Task<List<InvoiceDto>> WithPaymentsAsync(IReadOnlyList<Invoice> rows)
    {
        // Empty input returns before any of the three lookups run.
        if (rows.Count == 0)
            return [];

        List<Guid> ids = rows.Select(i => i.Id).ToList();

        var payments = await InvoiceSettlementMath.Rows(cashiers.GetAll().AsNoTracking())
            .Where(r => ids.Contains(r.InvoiceId))
            .GroupBy(r => r.InvoiceId)
            .Select(g => new { InvoiceId = g.Key, Total = g.Sum(r => r.Amount) })
            .ToListAsync();

        // Invoices with no payment have no key and read as zero below.
        Dictionary<Guid, decimal> byInvoice = payments.ToDictionary(p => p.InvoiceId, p => p.Total);

        List<Guid> orderIds = rows.Select(i => i.PurchaseOrderId).OfType<Guid>().Distinct().ToList();
        Dictionary<Guid, string> orderNumbers = new Dictionary<Guid, string>();

        if (orderIds.Count > 0)
        {
            orderNumbers = await purchaseOrders.GetAll().AsNoTracking()
                .Where(order => orderIds.Contains(order.Id))
                .ToDictionaryAsync(order => order.Id, order => order.Number);
        }

        List<Guid> cancelledIds = rows
            .Where(i => i.Status == InvoiceStatus.Credited)
            .Select(i => i.Id)
            .ToList();

        var creditByInvoice = new Dictionary<Guid, (Guid Id, string? Number)>();

        if (cancelledIds.Count > 0)
        {
            var notes = await invoices.GetAll().AsNoTracking()
                .Where(note => note.CreditNoteOfInvoiceId != null && cancelledIds.Contains(note.CreditNoteOfInvoiceId.Value))
                .Select(note => new { Of = note.CreditNoteOfInvoiceId!.Value, note.Id, note.Number })
                .ToListAsync();

            // If several notes cite one invoice, the first returned is shown. The query sets no
            // order, so which one comes first is not fixed.
            creditByInvoice = notes
                .GroupBy(note => note.Of)
                .ToDictionary(group => group.Key, group => (group.First().Id, group.First().Number));
        }

        return rows.Select(i =>
        {
            bool credited = creditByInvoice.TryGetValue(i.Id, out var credit);

            return new InvoiceDto
            {
                Id = i.Id,
                RowVersion = i.RowVersion,
                Number = i.Number,
                Direction = i.Direction,
                Status = i.Status,
                Date = i.Date,
                DueDate = i.DueDate,
                ClientId = i.ClientId,
                SupplierId = i.SupplierId,
                SupplierReference = i.SupplierReference,
                ClientName = i.ClientName,
                ClientNif = i.ClientNif,
                Notes = i.Notes,
                TotalExclTax = i.TotalExclTax,
                TotalTax = i.TotalTax,
                TotalInclTax = i.TotalInclTax,
                Paid = byInvoice.TryGetValue(i.Id, out var paid) ? paid : 0m,
                IsEditable = i.IsEditable,
                PurchaseOrderId = i.PurchaseOrderId,
                PurchaseOrderNumber = i.PurchaseOrderId is { } orderId ? orderNumbers.GetValueOrDefault(orderId) : null,
                OffMarket = i.OffMarket,
                OffMarketReason = i.OffMarketReason,
                CreditNoteId = credited ? credit.Id : null,
                CreditNoteNumber = credited ? credit.Number : null,
                CreditNoteOfInvoiceId = i.CreditNoteOfInvoiceId,
                Lines = i.Lines.Select(l => new InvoiceLineDto
                {
                    Id = l.Id,
                    Description = l.Description,
                    Quantity = l.Quantity,
                    UnitPrice = l.UnitPrice,
                    VatRate = l.VatRate,
                    AccountId = l.AccountId,
                    AmountExclTax = l.AmountExclTax,
                    TaxAmount = l.TaxAmount,
                    AmountInclTax = l.AmountInclTax
                }).ToList()
            };
        }).ToList();
    }

    private const string ReferencePrefix = "INV:";

    // Fixed codes of seeded accounts. A company with a reworked chart
    // will need the form to carry the account rather than rely on these defaults.
    private const string ReceivableCode = "41";
    private const string RevenueCode = "70";
    private const string VatCollectedCode = "4457";
    private const string PayableCode = "40";
    private const string ExpenseCode = "60";
    private const string VatDeductibleCode = "4456";

    // 4458 — État, TVA collectée (attente) (VAT on cash): the credit leg of an
    // invoice in VAT on collection. The collection release moves what has been paid to the
    // collected account; what is not yet paid stays pending.
    private const string VatPendingCode = "4458";
}
