using CytaVex.Cashiers;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

public class RentReceiptDocumentService : AppServiceBase, IRentReceiptDocumentService
{
    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;
    private readonly IFilesService _files;

    // Clé stable : régénérer une quittance remplace la version précédente au lieu d'empiler.
    public static string FileKeyFor(Guid rentId) => $"quittance-{rentId:N}";

    public RentReceiptDocumentService(
        IRepository<LeaseRent, Guid> rents, IRepository<Lease, Guid> leases,
        IRepository<Cashier, Guid> cashiers, 
        IDocumentRenderer renderer, IDocumentOutput output,
        IFilesService files,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _files = files;
        _rents = rents;
        _leases = leases;
        _cashiers = cashiers;
        _renderer = renderer;
        _output = output;
    }

    // Quittance HTML, sans archivage.
    public async Task<string> BuildHtmlAsync(Guid rentId)
        => (await BuildAsync(rentId)).Html;

    // Génère la quittance, l'archive dans les documents du bail puis l'ouvre.
    public async Task OpenAsync(Guid rentId)
    {
        var receipt = await BuildAsync(rentId);
        await ArchiveAsync(rentId, receipt.Html);
        await _output.OpenAsync(receipt);
    }

    // La quittance déjà rendue, déposée dans les documents du bail : elle suit le bail.
    public async Task<CytaVex.Files.File> ArchiveAsync(Guid rentId, string html)
    {
        // Loaded again rather than passed in, so a caller holding only the rendered HTML can still
        // archive it under the right lease.
        var rent = await _rents.GetAll().AsNoTracking().FirstOrDefaultAsync(r => r.Id == rentId)
                   ?? throw new AppException("Loyer introuvable.");

        var number = await _leases.GetAll().AsNoTracking().Where(l => l.Id == rent.LeaseId)
            .Select(l => l.Number).FirstOrDefaultAsync();

        // With no lease number the title holds a double space; the Replace collapses it to one.
        var title = $"Quittance {number} {rent.Period:yyyy-MM}".Replace("  ", " ");

        return await _files.ArchiveGeneratedAsync(
            FileKeyFor(rentId),
            CytaVex.Enums.Module.Locations,
            rent.LeaseId,
            "Receipt",
            title,
            System.Text.Encoding.UTF8.GetBytes(html),
            ".html");
    }

    public async Task<DocumentResult> BuildAsync(Guid rentId)
    {
        var rent = await _rents.GetAll().AsNoTracking().FirstOrDefaultAsync(r => r.Id == rentId)
                   ?? throw new AppException("Loyer introuvable.");

        // Pas de quittance sur un loyer impayé : on refuse proprement au lieu de générer un faux.
        if (rent.Status != RentStatus.Paid || rent.Remaining > 0)
            throw new AppException("Le loyer n'est pas intégralement réglé : une quittance ne se délivre pas sur un solde restant.");

        var lease = await _leases.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == rent.LeaseId)
                    ?? throw new AppException("Bail introuvable.");


        // Caisse encaissante, si le loyer en a une.
        Cashier? cashier = rent.CashierId is { } cashierId
            ? await _cashiers.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == cashierId)
            : null;

        // Répartition loyer/charges : le loyer est réglé en totalité (statut Payé), donc le montant
        // du loyer récupéré est le loyer et charges du bail. On le répartit au prorata du montant.
        var breakdown = lease.MonthlyRent + lease.MonthlyCharges;
        // A lease with no rent and no charges gives a ratio of zero, so the whole amount falls
        // into charges instead of dividing by zero.
        var ratio = breakdown > 0 ? rent.Amount / breakdown : 0m;
        // Only the rent part is rounded; charges take the rest, so rent plus charges always equals
        // the paid amount. Example: 900 + 100 with 2000 paid gives ratio 2, rent 1800, charges
        // 200.
        var rentPart = System.Math.Round(lease.MonthlyRent * ratio, 2, System.MidpointRounding.AwayFromZero);
        var chargesPart = rent.Amount - rentPart;

        // Zero or negative months covered is read as a single month, so PeriodEnd stays null.
        var months = rent.MonthsCovered < 1 ? 1 : rent.MonthsCovered;

        var receipt = new RentReceipt
        {
            LeaseNumber = lease.Number,
            // La période du loyer, pas la date d'encaissement : une quittance dit de quel mois
            // elle règle, indépendamment de quand elle a été payée.
            Period = FrenchTypography.LongMonth(rent.Period),
            // Quittance groupée : du premier mois au dernier, pour ne pas mentir sur la période réglée.
            PeriodEnd = months > 1 ? FrenchTypography.LongMonth(rent.Period.AddMonths(months - 1)) : null,
            TenantName = lease.TenantName,
            PropertyLabel = lease.PropertyLabel,
            Rent = Amount(rentPart),
            Charges = chargesPart != 0 ? Amount(chargesPart) : null,
            Total = Amount(rent.Amount),
            // Date de la caisse, à défaut la date de paiement du loyer.
            PaidOn = cashier is not null
                ? FrenchTypography.LongDate(cashier.Date)
                : rent.PaidAt is { } ealt
                    ?  FrenchTypography.LongDate(ealt)
                    : null,
            PaymentMeansKey = cashier is not null ? MeansKey(cashier.CashierType) : null,
            IssuedOn = FrenchTypography.LongDate(DateTime.Today),
        };

        // The output name repeats the lease number and the yyyy-MM period, like the archive title.
        return await _renderer.RenderAsync("rent-receipt", receipt, Language.French, $"quittance-{lease.Number}-{rent.Period:yyyy-MM}");
    }

    /// <summary>
    /// Any cashier type other than cash or check is printed as a transfer.
    /// </summary>
    public static string MeansKey(CashierType type) => type switch
    {
        CashierType.Cash => "cash",
        CashierType.Check => "cheque",
        _ => "transfer",
    };

    private static string Amount(decimal value)
        => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
