using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;

namespace CytaVex.Accounting;

/// <summary>
/// Fixed assets and the annual straight-line depreciation — Plan comptable général (PCG) art.
/// 214-1/214-9, plan comptable associations et fondations (PCA), code General_Assos 2025.
///
/// Depreciation is generated <b>one year at a time, Dec. 31</b>, exactly as an écritures doit
/// post it :
/// <code>
///  681   Dotation aux amortissements       D = Cost / Duration
///   to  2815 Amort. installations, matériel et outillage
/// </code>
/// The idempotence is the whole point : an already-posted year is detected by the reference
/// <c>AMO:{assetId}:{year}</c>, so asking each year's depreciation twice in a row posts nothing.
/// </summary>
public class DepreciationService : AppServiceBase, IDepreciationService
{
    private const string ReferencePrefix = "AMO:";   // AMO:{assetId}:{year} — detects an already-posted year
    private const string ExpenseCode = "681";        // Dotation aux amortissements (PCG)
    private const string ContraAssetCode = "281";    // Amortissements des immobilisations (PCG 2815 / PCA 281500–281800)
    private const string DisposalPrefix = "CES:";    // CES:{assetId} — an asset's exit
    private const string AssetCode = "21";           // Immobilisations corporelles
    private const string ReceivableCode = "462";     // Créances sur cessions d'immobilisations
    private const string LossCode = "652";           // VNC des immobilisations cédées
    private const string GainCode = "752";           // Produits de cessions d'immobilisations

    private readonly IRepository<FixedAsset, Guid> _assets;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IRepository<JournalEntry, Guid> _entries;
    private readonly IJournalAppService _journal;
    private readonly IAccountAppService _chart;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>Auto-resolved by Scrutor (constructor injection) : no manual <c>services.AddScoped</c> needed.</summary>
    public DepreciationService(
        IRepository<FixedAsset, Guid> assets,
        IRepository<Account, Guid> accounts,
        IRepository<JournalEntry, Guid> entries,
        IJournalAppService journal,
        IAccountAppService chart,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _assets = assets;
        _accounts = accounts;
        _entries = entries;
        _journal = journal;
        _chart = chart;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<List<FixedAssetDto>> GetAllAsync()
    {
        // Sorted by acquisition date; GetAsync relies on this full list and picks one asset from
        // it.
        var rows = await _assets.GetAll().AsNoTracking()
            .OrderBy(a => a.AcquisitionDate)
            .ToListAsync();

        return rows.Select(a => new FixedAssetDto
        {
            Id = a.Id,
            Label = a.Label,
            AcquisitionDate = a.AcquisitionDate,
            Cost = a.Cost,
            DurationYears = a.DurationYears,
            IsDisposed = a.IsDisposed,
            DisposedAt = a.DisposedAt,
            SalePrice = a.SalePrice
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<FixedAssetDto?> GetAsync(Guid id) =>
        (await GetAllAsync()).FirstOrDefault(a => a.Id == id);

    /// <inheritdoc />
    public async Task<List<AssetScheduleRowDto>> GetScheduleAsync(Guid id)
    {
        var asset = await _assets.GetAll().AsNoTracking().FirstOrDefaultAsync(a => a.Id == id)
            ?? throw new AppException("AssetNotFound");
        var prefix = $"{ReferencePrefix}{asset.Id}:";

        // Years already posted, read from the very references they rest on (AMO:{assetId}:{year}),
        // not from a second table that could lose track.
        var postedEntries = await _entries.GetAll()
            .AsNoTracking()
            .Include(e => e.Lines)
            .Where(e => e.Reference != null && e.Reference.StartsWith(prefix))
            .ToListAsync();
        // A reference whose tail after the prefix isn't an integer maps to year 0 and is then
        // dropped, so only AMO:{assetId}:{year} entries count. Summing credits takes the amount
        // from the single credit line: 1 200 posted for 2024 gives {2024: 1200}.
        var posted = postedEntries
            .Select(e => (Year: int.TryParse(e.Reference![prefix.Length..], out var parsed) ? parsed : 0, Amount: e.Lines.Sum(l => l.Credit)))
            .Where(p => p.Year > 0)
            .GroupBy(p => p.Year)
            .ToDictionary(g => g.Key, g => g.Sum(p => p.Amount));

        var rows = Depreciation.Compute(asset.Cost, asset.DurationYears, asset.AcquisitionDate)
            .Select(y => new AssetScheduleRowDto
            {
                Year = y.Year,
                Dotation = y.Dotation,
                CumulativeEnd = y.CumulativeEnd,
                NetBookValue = y.NetBookValue,
                IsPosted = posted.ContainsKey(y.Year),
                PostedAmount = posted.GetValueOrDefault(y.Year)
            })
            .ToList();

        // An already-posted year that no longer matches the plan (the asset was edited after
        // that year was posted) is still shown — it exists in the accounting.
        foreach (var (year, amount) in posted.Where(p => rows.All(r => r.Year != p.Key)).OrderBy(p => p.Key))
        {
            rows.Add(new AssetScheduleRowDto { Year = year, IsPosted = true, PostedAmount = amount });
        }

        return rows.OrderBy(r => r.Year).ToList();
    }

    /// <inheritdoc />
    public async Task<FixedAssetDto> SaveAsync(FixedAssetDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Label))
            throw new AppException("Une immobilisation doit avoir un libellé.");
        if (input.Cost <= 0)
            throw new AppException("Une immobilisation doit avoir un coût positif.");
        if (input.DurationYears <= 0)
            throw new AppException("La durée d'amortissement doit être d'au moins un an.");

        // An empty Guid means create; an unknown non-empty Guid also creates, under a new id that
        // is written back into input.
        var asset = input.Id == Guid.Empty
            ? null
            : await _assets.GetAll().FirstOrDefaultAsync(a => a.Id == input.Id);

        var isNew = asset == null;
        asset ??= new FixedAsset { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };

        asset.Label = input.Label.Trim();
        // Only the date part is stored, so the schedule and disposal checks work on whole days.
        asset.AcquisitionDate = input.AcquisitionDate.Date;
        asset.Cost = input.Cost;
        asset.DurationYears = input.DurationYears;

        if (isNew) await _assets.InsertAsync(asset);
        else await _assets.UpdateAsync(asset);

        await _unitOfWork.SaveChangesAsync();
        // The returned dto is the caller's input with its id filled in; disposal fields are not
        // refreshed from the stored asset.
        input.Id = asset.Id;
        return input;
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id)
    {
        var asset = await _assets.GetAll().FirstOrDefaultAsync(a => a.Id == id);
        // An unknown id is ignored, so deleting twice is harmless.
        if (asset == null) return;

        // Dotations already posted stay in the journal.
        await _assets.DeleteAsync(asset);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task<DepreciationRunDto> GenerateYearAsync(int year)
    {
        // Disposed assets aren't depreciated beyond the year of disposal.
        var assets = await _assets.GetAll().AsNoTracking().Where(a => !a.IsDisposed).ToListAsync();
        var run = new DepreciationRunDto();
        // Returning before the account lookups lets an empty register run even when accounts 681
        // and 281 are missing.
        if (assets.Count == 0) return run;   // nothing to depreciate

        var expense = await AccountIdAsync(ExpenseCode);
        var contra = await AccountIdAsync(ContraAssetCode);

        // Idempotence : already-posted years are detected by their own reference — never re-posted,
        // never compared amount by amount.
        var doneRefs = (await _entries.GetAll().AsNoTracking()
            .Where(e => e.Reference != null && e.Reference.StartsWith(ReferencePrefix))
            .Select(e => e.Reference!)
            .ToListAsync())
            .Where(r => r.EndsWith($":{year}"))
            .ToHashSet();

        foreach (var asset in assets)
        {
            var dotation = Depreciation.DotationFor(asset.Cost, asset.DurationYears, asset.AcquisitionDate, year);
            // A year outside the plan (before acquisition or after the last year) yields no
            // dotation and is counted, not posted.
            if (dotation <= 0) { run.NothingToPost++; continue; }

            var reference = $"{ReferencePrefix}{asset.Id}:{year}";
            // The reference includes the asset id, so each asset is posted at most once per year,
            // even if the batch is rerun.
            if (doneRefs.Contains(reference)) { run.AlreadyDone++; continue; }

            // Both lines carry the same amount, so the entry is balanced.
            await _journal.CreateEntryAsync(new JournalEntry
            {
                Date = new DateTime(year, 12, 31),
                JournalCode = JournalCode.OD,
                Reference = reference,
                Description = $"Dotation aux amortissements {year} — {asset.Label}",
                Lines = new List<JournalLine>
                {
                    new() { AccountId = expense, Debit = dotation },
                    new() { AccountId = contra, Credit = dotation }
                }
            });

            run.Posted++;
            run.TotalDotation += dotation;
        }

        return run;
    }

    /// <inheritdoc />
    public async Task<DisposalResultDto> DisposeAsync(Guid assetId, DateTime date, decimal salePrice)
    {
        if (salePrice < 0) throw new AppException("DisposalPriceCannotBeNegative");

        var asset = await _assets.GetAll().FirstOrDefaultAsync(a => a.Id == assetId)
            ?? throw new AppException("AssetNotFound");
        var day = date.Date;
        // Compared by calendar day, so a disposal on the acquisition day itself is accepted.
        if (day < asset.AcquisitionDate.Date) throw new AppException("DisposalBeforeAcquisition");

        var reference = $"{DisposalPrefix}{asset.Id}";
        // Checks the flag and the CES: entry both, so a disposal entry posted while the asset flag
        // stayed unset still blocks a second disposal.
        var alreadyDisposed = asset.IsDisposed || await _entries.GetAll().AsNoTracking()
            .AnyAsync(e => e.Reference == reference);
        if (alreadyDisposed) throw new AppException("AssetAlreadyDisposed");

        // Seeding runs before the lookups so the six disposal accounts can be resolved.
        await _chart.SeedDefaultChartAsync();
        var expense = await AccountIdAsync(ExpenseCode);
        var contra = await AccountIdAsync(ContraAssetCode);
        var assetAccount = await AccountIdAsync(AssetCode);
        var receivable = await AccountIdAsync(ReceivableCode);
        var gain = await AccountIdAsync(GainCode);
        var loss = await AccountIdAsync(LossCode);

        // The disposal's final dotation (prorata de cession) ; if that year's dotation was
        // already posted by the batch, don't double it (PCG art. 214-9).
        var yearReference = $"{ReferencePrefix}{asset.Id}:{date.Year}";
        // Checks the calendar year of the disposal date, the same key GenerateYearAsync would
        // write, so a batch run later that year finds this reference and skips the asset.
        var yearAlreadyBooked = await _entries.GetAll().AsNoTracking().AnyAsync(e => e.Reference == yearReference);
        var finalDotation = yearAlreadyBooked
            ? 0m
            : Depreciation.DotationUntil(asset.Cost, asset.DurationYears, asset.AcquisitionDate, date);

        // The asset's actually-posted accumulated depreciation : a cession's écriture shows
        // exactly what was posted.
        var amortizationPrefix = $"{ReferencePrefix}{asset.Id}:";
        var cumulatedNow = await _entries.GetAll().AsNoTracking()
            .Where(e => e.Reference != null && e.Reference.StartsWith(amortizationPrefix))
            .SelectMany(e => e.Lines)
            .Where(line => line.AccountId == contra)
            .SumAsync(line => (decimal?)line.Credit) ?? 0m;
        // cumulatedNow is read before the final dotation entry is created, so that dotation is
        // added here and not counted twice.
        var cumulated = cumulatedNow + finalDotation;

        if (finalDotation > 0)
        {
            await _journal.CreateEntryAsync(new JournalEntry
            {
                Date = date.Date,
                JournalCode = JournalCode.OD,
                Reference = yearReference,
                Description = $"Dotation {date.Year} au prorata de cession — {asset.Label}",
                Lines = new List<JournalLine>
                {
                    new() { AccountId = expense, Debit = finalDotation },
                    new() { AccountId = contra, Credit = finalDotation }
                }
            });
        }

        // Worked numbers: cost 10 000, cumulated 6 000 gives a net book value of 4 000; selling at
        // 5 000 gives result +1 000 to 752, selling at 3 000 gives −3 000 with 3 000 debited to
        // 652.
        var netBookValue = asset.Cost - cumulated;
        var result = salePrice - netBookValue;

        // 1 — sortie de l'actif ; 2 — reprise de l'amortissement cumulé ; 3 — produit de cession ;
        // 4 — résultat de cession (752 plus-value / 652 moins-value — PCG art. 214-9 / PCA).
        var lines = new List<JournalLine> { new() { AccountId = assetAccount, Credit = asset.Cost } };
        // Inserted at index 0 so the contra-asset debit comes before the asset credit; with no
        // depreciation posted yet the line is left out rather than written at zero.
        if (cumulated > 0) lines.Insert(0, new JournalLine { AccountId = contra, Debit = cumulated });
        // Inserted just before the last line, which is still the asset credit, giving the order
        // reversal, receivable, asset exit, result. A free disposal (price 0) has no receivable
        // line.
        if (salePrice > 0) lines.Insert(lines.Count - 1, new JournalLine { AccountId = receivable, Debit = salePrice });
        // Debits (cumulated + price + any loss) equal credits (cost + any gain) because result =
        // price − (cost − cumulated); a zero result adds no line.
        if (result > 0) lines.Add(new JournalLine { AccountId = gain, Credit = result });
        else if (result < 0) lines.Add(new JournalLine { AccountId = loss, Debit = -result });

        await _journal.CreateEntryAsync(new JournalEntry
        {
            Date = date.Date,
            JournalCode = JournalCode.OD,
            Reference = reference,
            Description = $"Cession — {asset.Label} ({CytaVex.Company.CurrencyFormat.Current.Write(salePrice, CytaVex.Formatting.FrenchTypography.French, null)})",
            Lines = lines
        });

        asset.IsDisposed = true;
        asset.DisposedAt = date.Date;
        asset.SalePrice = salePrice;
        await _unitOfWork.SaveChangesAsync();

        return new DisposalResultDto { FinalDotation = finalDotation, Cumulated = cumulated, NetBookValue = netBookValue, Result = result };
    }

    private async Task<Guid> AccountIdAsync(string code)
    {
        var id = await _accounts.GetAll().AsNoTracking()
            .Where(a => a.Code == code)
            .Select(a => (Guid?)a.Id)
            .FirstOrDefaultAsync();
        // The first account whose code equals the given code exactly is used; no prefix match is
        // made.
        return id ?? throw new AppException("Le compte " + code + " est absent du plan comptable. Initialisez le plan par défaut.");
    }
}
