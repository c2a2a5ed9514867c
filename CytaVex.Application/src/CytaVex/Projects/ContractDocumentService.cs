/*
 * Builds the French reservation contract for an apartment, premise or parking unit, and either
 * returns the rendered document or passes it to the output to open. BuildUnitReservationAsync
 * first loads the unit through UnitAsync, which turns all three entity kinds into one UnitData
 * record. It then fetches the unit's buyers, their client rows and the current company, fills a
 * ReservationContract model and renders it. The apartment-only entry points only fix the kind to
 * Apartment. Every read is no-tracking, so nothing here changes stored data.
 */
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>
/// Prints the reservation contract of a unit: the developer (the current company), its buyers
/// with their shares, the unit, its price and its payment schedule.
/// </summary>
public class ContractDocumentService : AppServiceBase, IContractDocumentService
{
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Company.Company, Guid> _companies;
    private readonly IUnitBuyerService _buyers;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public ContractDocumentService(
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<Client, Guid> clients,
        IRepository<Company.Company, Guid> companies,
        IUnitBuyerService buyers,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _clients = clients;
        _companies = companies;
        _buyers = buyers;
        _renderer = renderer;
        _output = output;
    }

    public Task OpenReservationAsync(Guid apartmentId) => OpenUnitReservationAsync(PropertyKind.Apartment, apartmentId);

    public Task<DocumentResult> BuildReservationAsync(Guid apartmentId) =>
        BuildUnitReservationAsync(PropertyKind.Apartment, apartmentId);

    /// <summary>
    /// The document is fully rendered before the output opens it, so a missing unit throws before
    /// the output is used.
    /// </summary>
    public async Task OpenUnitReservationAsync(PropertyKind kind, Guid unitId) =>
        await _output.OpenAsync(await BuildUnitReservationAsync(kind, unitId));

    public async Task<DocumentResult> BuildUnitReservationAsync(PropertyKind kind, Guid unitId)
    {
        // An unknown id throws AppException with the UnitNotFound key, so no contract is ever
        // rendered for a missing unit.
        var unit = await UnitAsync(kind, unitId) ?? throw new AppException("UnitNotFound");
        var buyers = await _buyers.GetAsync(kind, unitId);

        var ids = buyers.Select(b => b.ClientId).ToList();
        // All buyer client ids go into one query, and the results are keyed by id so each buyer
        // can be matched to its client row.
        var clients = await _clients.GetAll().AsNoTracking().Where(c => ids.Contains(c.Id)).ToDictionaryAsync(c => c.Id);
        // If the current company has no row, company stays null. Every developer field is then
        // empty, and Signatories begins with the dash followed only by buyer names.
        var company = await _companies.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == CurrentCompany.CompanyId);

        // A buyer with no matching client becomes a natural-person signatory with only a name and
        // a share. Any kind other than Premise or Parking gets the apartment key. Area and price
        // per m² stay null when Size is 0, which is always so for parking, and this check also
        // guards the division. For example, a price of 150000 over 120 m² gives 1250.00 per m².
        // Instalments are sorted by due date and numbered from 1 in that order.
        var model = new ReservationContract
        {
            // A company field left unset stays null, so the template leaves its row out.
            DeveloperName = company?.Name,
            DeveloperAddress = company?.Address,
            DeveloperRc = company?.RegistreCommerce,
            DeveloperNif = company?.Nif,
            DrawnUpOn = FrenchTypography.LongDate(DateTime.Today),
            IsJointPurchase = buyers.Count > 1,
            Buyers = buyers.Select(b => clients.TryGetValue(b.ClientId, out var c)
                    ? new ContractSignatory(c.IsLegalEntity, b.ClientName, c.RegistreCommerce, c.Nif, c.Address,
                        c.LegalRepresentative, FrenchTypography.PercentCompact(b.SharePercent))
                    : new ContractSignatory(false, b.ClientName, null, null, null, null, FrenchTypography.PercentCompact(b.SharePercent)))
                .ToList(),
            UnitKindKey = kind switch { PropertyKind.Premise => "unit_premise", PropertyKind.Parking => "unit_parking", _ => "unit_apartment" },
            UnitName = unit.Name,
            Floor = unit.Floor,
            Bloc = unit.Bloc,
            ProjectName = unit.ProjectName,
            Area = unit.Size > 0 ? unit.Size.ToString("0.##", FrenchTypography.French) + " m²" : null,
            PricePerSqm = unit.Size > 0 ? Amount(Math.Round(unit.Price / (decimal)unit.Size, 2)) : null,
            Price = Amount(unit.Price),
            Instalments = unit.Schedule.OrderBy(line => line.Due)
                .Select((line, index) => new ContractInstalment(index + 1, FrenchTypography.LongDate(line.Due),
                    FrenchTypography.PercentCompact((decimal)line.Percentage), Amount(line.Amount)))
                .ToList(),
            Signatories = $"{company?.Name} — {string.Join(", ", buyers.Select(b => b.ClientName))}",
        };

        // Rendered from the reservation contract template in French, with a file name built from
        // the unit name.
        return await _renderer.RenderAsync(DocumentKeys.ReservationContract, model, Language.Fr, $"contrat-reservation-{unit.Name}");
    }

    /// <summary>
    /// Common shape for the three unit kinds. Floor and Bloc are set only for apartments. Schedule
    /// is a projected sequence of due date, percentage and amount.
    /// </summary>
    private sealed record UnitData(string Name, string? ProjectName, string? Floor, string? Bloc, double Size, decimal Price,
        IEnumerable<(DateTime Due, double Percentage, decimal Amount)> Schedule);

    /// <summary>
    /// Returns null when no unit of the given kind has this id. Any kind other than Premise or
    /// Parking is looked up as an apartment.
    /// </summary>
    private async Task<UnitData?> UnitAsync(PropertyKind kind, Guid unitId)
    {
        switch (kind)
        {
            case PropertyKind.Premise:
            {
                var p = await _premises.GetAll().AsNoTracking().Include(x => x.Project).Include(x => x.SchedulePremises)
                    .FirstOrDefaultAsync(x => x.Id == unitId);
                // A missing total price becomes 0 and a null schedule collection becomes an empty
                // one, so the contract still renders.
                return p is null ? null : new UnitData(p.Name, p.Project?.Name, null, null, p.Size, p.TotalPrice ?? 0,
                    (p.SchedulePremises ?? []).Select(s => (s.PaymentDate, s.Percentage, s.Amount)));
            }
            case PropertyKind.Parking:
            {
                var p = await _parkings.GetAll().AsNoTracking().Include(x => x.Project).Include(x => x.ScheduleParkings)
                    .FirstOrDefaultAsync(x => x.Id == unitId);
                // Parking has no size, so Size is 0, which leaves out area and price per m² in the
                // contract.
                return p is null ? null : new UnitData(p.Name, p.Project?.Name, null, null, 0, p.TotalPrice ?? 0,
                    (p.ScheduleParkings ?? []).Select(s => (s.PaymentDate, s.Percentage, s.Amount)));
            }
            default:
            {
                var a = await _apartments.GetAll().AsNoTracking()
                    .Include(x => x.Floor).ThenInclude(f => f!.Bloc).ThenInclude(b => b!.Project)
                    .Include(x => x.ScheduleApartment)
                    .FirstOrDefaultAsync(x => x.Id == unitId);
                // The contract price is the value UnitPricing.Agreed returns for the apartment's
                // Amount, Size and Price.
                return a is null ? null : new UnitData(a.Name, a.Floor?.Bloc?.Project?.Name, a.Floor?.Name, a.Floor?.Bloc?.Name,
                    a.Size, UnitPricing.Agreed(a.Amount, a.Size, a.Price),
                    (a.ScheduleApartment ?? []).Select(s => (s.PaymentDate, s.Percentage, s.Amount)));
            }
        }
    }

    /// <summary>
    /// Every amount in the contract is written with the current currency format and
    /// FrenchTypography.French.
    /// </summary>
    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
