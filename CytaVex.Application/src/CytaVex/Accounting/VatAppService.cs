using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// VAT on top of the journal. The chart carries two control accounts,
/// 4456 (VAT to be deducted) and 4457 (VAT to be paid), so the declaration
/// is read straight out of them.
///
/// A sale posts the tax it carries and a purchase the tax it claims, so the
/// declaration and the ledger show the same figure.
/// </summary>
public class VatAppService : AppServiceBase, IVatAppService
{
    private const string DeductibleCode = "4456";
    private const string CollectedCode = "4457";

    private readonly IRepository<Account, Guid> _accounts;
    private readonly IRepository<Company.Company, Guid> _companies;
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IRepository<JournalEntry, Guid> _entries;
    private readonly IJournalAppService _journal;

    public VatAppService(IJournalAppService journal, IRepository<Account, Guid> accounts,
        IRepository<JournalEntry, Guid> entries, IRepository<Invoice, Guid> invoices,
        IRepository<Company.Company, Guid> companies, ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _journal = journal;
        _accounts = accounts;
        _entries = entries;
        _invoices = invoices;
        _companies = companies;
    }

    public async Task<List<VatOverlapDto>> FindOverlapsAsync(DateTime date, decimal netAmount, int ratePercent,
        bool isSale, string? reference = null)
    {
        // The first of the month at midnight, with the next first as an exclusive bound, so an
        // invoice stamped late on the last day still counts.
        var month = new DateTime(date.Year, date.Month, 1);
        var nextMonth = month.AddMonths(1);
        var invoices = await _invoices.GetAll().AsNoTracking()
            .Include(invoice => invoice.Lines)
            .Where(invoice => invoice.Date >= month && invoice.Date < nextMonth)
            .ToListAsync();
        // Only invoices dated in the same calendar month as the new entry are compared; an entry
        // on the 31st never meets an invoice on the 1st of the following month.
        return VatOverlap.Match(date, netAmount, IVatAppService.VatOn(netAmount, ratePercent), isSale, reference,
            invoices.Select(invoice => new VatInvoiceInput(invoice.Id, invoice.Number ?? string.Empty, invoice.Date,
                invoice.Direction == InvoiceDirection.Sale,
                invoice.Status is InvoiceStatus.Approved or InvoiceStatus.Paid,
                invoice.SupplierReference, invoice.TotalExclTax, invoice.TotalTax)).ToList());
    }

    /// <summary>
    /// The G50 as the tax office reads it. A line is one rate and that turnover
    /// exactly, column 1 the turnover excluding tax, column 3 the rate, column 5
    /// the tax on it.
    ///
    /// Column 1 and column 5 are summed from the invoice lines, not from the 4457
    /// balance. A quantity the ledger cannot carry whole, 1.5 hours at
    /// 5.55, still declares its exact turnover here.
    ///
    /// Only sales invoices are on it, and no proforma or draft: neither carries
    /// VAT to declare.
    /// </summary>
    public async Task<G50DeclarationDto> GetG50Async(int year, int month)
    {
        var declaration = await GetDeclarationAsync(year, month);
        var result = new G50DeclarationDto { Year = year, Month = month, Deductible = declaration.Deductible, TotalCollected = declaration.Collected };
        // Every month from the journal's first year up to the month before is read, across year
        // boundaries, so that credit is carried from month to month until it is used up.
        var previous = new DateTime(year, month, 1).AddMonths(-1);
        var first = await _entries.GetAll().AsNoTracking().MinAsync(e => (DateTime?)e.Date);
        for (var priorYear = first?.Year ?? previous.Year; priorYear <= previous.Year; priorYear++)
        {
            // Only a prior month whose position, less the credit it carried in, is a credit carries
            // forward; a payable month uses the credit up to its own tax.
            foreach (var prior in (await GetYearAsync(priorYear)).Where(d => priorYear < previous.Year || d.Month <= previous.Month))
            {
                result.PreviousCredit = Math.Max(0m, result.PreviousCredit - prior.Payable);
            }
        }

        var start = new DateTime(year, month, 1);
        var end = start.AddMonths(1);
        var lines = await _invoices.GetAll().AsNoTracking()
            .Where(invoice => invoice.Direction == InvoiceDirection.Sale
                && invoice.Status != InvoiceStatus.Proforma
                && invoice.Status != InvoiceStatus.Draft
                && invoice.Date >= start && invoice.Date < end)
            .SelectMany(invoice => invoice.Lines)
            .Select(line => new { line.VatRate, line.Quantity, line.UnitPrice })
            .ToListAsync();
        // One G50 line per distinct rate, highest rate first. A month with no sales invoices
        // leaves this list empty while Deductible and TotalCollected still come from the ledger.
        result.Collected = lines
            .GroupBy(line => line.VatRate)
            .Select(group => new G50LineDto
            {
                Rate = group.Key,
                TurnoverExclTax = group.Sum(line => Math.Round(line.Quantity * line.UnitPrice, 2, MidpointRounding.AwayFromZero)),
                Tax = group.Sum(line => Math.Round(Math.Round(line.Quantity * line.UnitPrice, 2, MidpointRounding.AwayFromZero) * group.Key / 100m, 2, MidpointRounding.AwayFromZero))
            })
            .OrderByDescending(line => line.Rate)
            .ToList();
        await FillIdentityAsync(result);

        return result;
    }

    private async Task FillIdentityAsync(G50DeclarationDto g50)
    {
        // Without a current company nothing else is filled in, and "Company" is the only missing
        // identifier reported.
        if (!CurrentCompany.CompanyId.HasValue)
        {
            g50.MissingIdentifiers.Add("Company");
            return;
        }

        var company = await _companies.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == CurrentCompany.CompanyId.Value);
        if (company is null)
        {
            g50.MissingIdentifiers.Add("Company");
            return;
        }

        g50.CompanyName = company.Name;
        g50.Nif = company.Nif;
        g50.Nis = company.Nis;
        g50.ArticleImposition = company.ArticleImposition;
        g50.RegistreCommerce = company.RegistreCommerce;
        g50.Address = company.Address;

        // These checks run after the fields are copied, so a blank identifier still reaches the
        // form and is also listed as missing.
        if (string.IsNullOrWhiteSpace(company.Nif))
        {
            g50.MissingIdentifiers.Add("NIF");
        }

        if (string.IsNullOrWhiteSpace(company.Nis))
        {
            g50.MissingIdentifiers.Add("NIS");
        }

        if (string.IsNullOrWhiteSpace(company.ArticleImposition))
        {
            g50.MissingIdentifiers.Add("Article d'imposition");
        }

        if (string.IsNullOrWhiteSpace(company.RegistreCommerce))
        {
            g50.MissingIdentifiers.Add("Registre de commerce");
        }
    }

    /// <summary>
    /// Revenue carries the net, the tax posts to 4457 and the receivable takes
    /// the whole. The tax line is skipped when there is no tax.
    /// </summary>
    public async Task PostSaleAsync(DateTime date, decimal netAmount, int ratePercent,
        Guid revenueAccountId, Guid receivableAccountId, string description = "", string reference = "")
    {
        // Zero and negative amounts are refused; a sale is not reversed through this path.
        if (netAmount <= 0)
        {
            throw new AppException("A sale must have a positive amount.");
        }

        // The receivable takes net plus tax and is debited for the same amount credited across
        // revenue and 4457, so the entry stays balanced whether or not the tax line is added.
        var vat = IVatAppService.VatOn(netAmount, ratePercent);
        var lines = new List<JournalLine>
        {
            new() { AccountId = receivableAccountId, Debit = netAmount + vat },
            new() { AccountId = revenueAccountId, Credit = netAmount }
        };
        // AccountIdAsync runs only when tax is positive, so a zero-rate sale posts even when 4457
        // is absent from the chart.
        if (vat > 0)
        {
            lines.Add(new JournalLine { AccountId = await AccountIdAsync(CollectedCode), Credit = vat });
        }

        await _journal.CreateEntryAsync(new JournalEntry
        {
            Date = date,
            JournalCode = JournalCode.VA,
            Reference = reference ?? string.Empty,
            Description = description,
            Lines = lines
        });
    }

    /// <summary>
    /// The expense carries the net, the deductible tax posts to 4456 and the
    /// payable takes the whole. Skipped when there is no tax: a zero line on a
    /// control account is noise.
    /// </summary>
    public async Task PostPurchaseAsync(DateTime date, decimal netAmount, int ratePercent,
        Guid expenseAccountId, Guid payableAccountId, string description = "", string reference = "")
    {
        // Zero and negative amounts are refused here as for sales.
        if (netAmount <= 0)
        {
            throw new AppException("A purchase must have a positive amount.");
        }

        var vat = IVatAppService.VatOn(netAmount, ratePercent);
        var lines = new List<JournalLine>
        {
            new() { AccountId = expenseAccountId, Debit = netAmount },
            new() { AccountId = payableAccountId, Credit = netAmount + vat }
        };
        // A zero-rate purchase likewise posts without needing 4456 in the chart.
        if (vat > 0)
        {
            lines.Add(new JournalLine { AccountId = await AccountIdAsync(DeductibleCode), Debit = vat });
        }

        await _journal.CreateEntryAsync(new JournalEntry
        {
            Date = date,
            JournalCode = JournalCode.AC,
            Reference = reference ?? string.Empty,
            Description = description,
            Lines = lines
        });
    }

    public async Task<VatDeclarationDto> GetDeclarationAsync(int year, int month)
    {
        // Checked before DateTime is built, so a bad month surfaces as an AppException instead of
        // an out-of-range error.
        if (month is < 1 or > 12)
        {
            throw new AppException("Month must be between 1 and 12.");
        }

        var start = new DateTime(year, month, 1);
        var end = start.AddMonths(1);
        return await BuildAsync(year, month, start, end);
    }

    /// <summary>
    /// All twelve months of a year in one grouped read against 4456 and 4457.
    /// </summary>
    public async Task<List<VatDeclarationDto>> GetYearAsync(int year)
    {
        // A missing account yields null; no line matches a null id, so that column reads zero
        // instead of throwing.
        var collectedId = await AccountIdOrNullAsync(CollectedCode);
        var deductibleId = await AccountIdOrNullAsync(DeductibleCode);
        var start = new DateTime(year, 1, 1);
        var end = start.AddYears(1);
        // One grouped query returns at most two rows per month, one for each control account.
        var months = await _entries.GetAll().AsNoTracking().Where(e => e.Date >= start && e.Date < end)
            .SelectMany(e => e.Lines.Select(l => new { e.Date.Month, l.AccountId, l.Debit, l.Credit }))
            .Where(x => x.AccountId == collectedId || x.AccountId == deductibleId)
            .GroupBy(x => new { x.Month, x.AccountId })
            .Select(g => new { g.Key.Month, g.Key.AccountId, Debit = g.Sum(x => x.Debit), Credit = g.Sum(x => x.Credit) })
            .ToListAsync();
        var result = new List<VatDeclarationDto>();
        // Months without movement still get a row with zeros, so the list always holds twelve
        // entries.
        for (var month = 1; month <= 12; month++)
        {
            var collected = months.FirstOrDefault(x => x.Month == month && x.AccountId == collectedId);
            var deductible = months.FirstOrDefault(x => x.Month == month && x.AccountId == deductibleId);
            result.Add(new VatDeclarationDto
            {
                Year = year,
                Month = month,
                Collected = (collected?.Credit ?? 0m) - (collected?.Debit ?? 0m),
                Deductible = (deductible?.Debit ?? 0m) - (deductible?.Credit ?? 0m)
            });
        }

        return result;
    }

    private async Task<VatDeclarationDto> BuildAsync(int year, int month, DateTime start, DateTime end)
    {
        var collectedId = await AccountIdOrNullAsync(CollectedCode);
        var deductibleId = await AccountIdOrNullAsync(DeductibleCode);
        // One query for both column totals, filtered on the lines of the two
        // accounts.
        var tax = await _entries.GetAll().AsNoTracking()
            .Where(e => e.Date >= start && e.Date < end)
            .SelectMany(e => e.Lines)
            .Where(l => l.AccountId == collectedId || l.AccountId == deductibleId)
            .Select(l => new { l.AccountId, l.Debit, l.Credit })
            .ToListAsync();
        // Summed in memory after the query, which returns only the lines of the two control
        // accounts.
        var collected = tax.Where(l => l.AccountId == collectedId).Sum(l => l.Credit - l.Debit);
        var deductible = tax.Where(l => l.AccountId == deductibleId).Sum(l => l.Debit - l.Credit);

        return new VatDeclarationDto { Year = year, Month = month, Collected = collected, Deductible = deductible };
    }

    private async Task<Guid> AccountIdAsync(string code)
    {
        var id = await AccountIdOrNullAsync(code);
        return id ?? throw new AppException($"Account {code} is missing from the chart. Seed the default chart before posting VAT.");
    }

    private async Task<Guid?> AccountIdOrNullAsync(string code)
    {
        // The first account carrying the code is taken; the shown code does not enforce that codes
        // are unique.
        var account = await _accounts.GetAll().AsNoTracking().FirstOrDefaultAsync(a => a.Code == code);
        return account?.Id;
    }
}
