/*
 * Builds the tenant's annual charge notice for one settlement. It first loads the settlement to
 * find its lease, then asks the rental charge service for that lease's settlements and keeps the
 * matching one. It turns the figures into the preformatted strings of a ChargeNotice and renders
 * them with the "charge-notice" template in French. BuildHtmlAsync returns only the HTML, while
 * OpenAsync passes the whole result to the document output. Both rebuild from the database on
 * every call, and nothing is cached between calls.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print.Documents;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>
/// Le relevé de charges annuel : le document que le gérant tend au locataire — la ventilation
/// par nature face au forfait collecté, la part du bien, et l'écart qui en sort.
///
/// Les mots des natures sont des clés d'i18n.
/// </summary>
public class ChargeNoticeDocumentService : AppServiceBase, IChargeNoticeDocumentService
{
    /// <summary>
    /// Used only to check that the settlement exists and to read its LeaseId; the figures come from
    /// _charges.
    /// </summary>
    private readonly IRepository<ChargeSettlement, Guid> _settlements;
    private readonly IRentalChargeAppService _charges;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    /// <summary>
    /// currentUser and currentCompany go to AppServiceBase; this class does not read them.
    /// </summary>
    public ChargeNoticeDocumentService(
        IRepository<ChargeSettlement, Guid> settlements,
        IRentalChargeAppService charges,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _settlements = settlements;
        _charges = charges;
        _renderer = renderer;
        _output = output;
    }

    public async Task<string> BuildHtmlAsync(Guid settlementId)
        => (await BuildAsync(settlementId)).Html;

    public async Task OpenAsync(Guid settlementId)
        => await _output.OpenAsync(await BuildAsync(settlementId));

    public async Task<DocumentResult> BuildAsync(Guid settlementId)
    {
        // AsNoTracking is enough because the row is only read. A missing id fails here with
        // AppException("ChargeSettlementNotFound") before any other service is called.
        var row = await _settlements.GetAll().AsNoTracking()
                                    .FirstOrDefaultAsync(s => s.Id == settlementId)
                  ?? throw new AppException("ChargeSettlementNotFound");

        // The charge service returns every settlement of the lease, and this picks the requested
        // one. If that list lacks the id, First throws InvalidOperationException rather than the
        // AppException above.
        var dto = (await _charges.GetSettlementsAsync(row.LeaseId))
                    .First(s => s.Id == settlementId);

        // Every value is formatted here, so the template receives ready-made text. SharePercent
        // keeps at most two decimals: 33.333 gives 33.33 and 50 gives 50, written with
        // FrenchTypography.French separators.
        var document = new ChargeNotice
        {
            TenantName        = dto.TenantName,
            ListingName       = dto.ListingName,
            LeaseNumber       = dto.LeaseNumber,
            PeriodStart       = FrenchTypography.LongDate(dto.PeriodStart),
            PeriodEnd         = FrenchTypography.LongDate(dto.PeriodEnd),
            SharePercent      = dto.SharePercent.ToString("0.##", FrenchTypography.French),
            Lines             = dto.Lines.Select(line => new ChargeNoticeLine(
                                          NatureKey(line.Nature),
                                          Money(line.PropertyAmount),
                                          Money(line.LeaseShare))).ToList(),
            PropertyTotal     = Money(dto.Lines.Sum(line => line.PropertyAmount)),
            RealShare         = Money(dto.RealShare),
            CollectedAdvance  = Money(dto.CollectedAdvance),
            VerdictKey        = VerdictKey(dto),
            Balance           = Money(Math.Abs(dto.Balance)),
        };

        // The file name is the lease number followed by PeriodEnd's four-digit year. A lease
        // numbered B-12 gives "charges-B-12-" followed by that year.
        return await _renderer.RenderAsync("charge-notice", document, Language.Fr, $"charges-{dto.LeaseNumber}-{dto.PeriodEnd:yyyy}");
    }

    /// <summary>
    /// IsCredit is checked before Balance, so a credit always wins. Otherwise a Balance of exactly
    /// 0 is settled and any other value is due. Because BuildAsync prints Math.Abs(Balance), -40
    /// and 40 both show as 40, and only this key tells the reader which way the difference goes.
    /// </summary>
    private static string VerdictKey(ChargeSettlementDto dto)
    {
        if (dto.IsCredit) return "charges_credit";
        return dto.Balance == 0 ? "charges_settled" : "charges_due";
    }

    /// <summary>
    /// Public and static, so other code can reuse the same i18n keys. Any nature not listed here,
    /// including values added later, falls back to "charge_other".
    /// </summary>
    public static string NatureKey(RentalChargeNature nature) => nature switch
    {
        RentalChargeNature.Water => "charge_water",
        RentalChargeNature.Electricity => "charge_electricity",
        RentalChargeNature.Heating => "charge_heating",
        RentalChargeNature.Maintenance => "charge_maintenance",
        RentalChargeNature.Cleaning => "charge_cleaning",
        RentalChargeNature.Caretaker => "charge_caretaker",
        RentalChargeNature.Lift => "charge_lift",
        RentalChargeNature.Insurance => "charge_insurance",
        RentalChargeNature.Taxes => "charge_taxes",
        _ => "charge_other",
    };

    /// <summary>Le montant au format monétaire courant, en typographie française.</summary>
    private static string Money(decimal amount)
        => CurrencyFormat.Current.Write(amount, FrenchTypography.French, null);
}
