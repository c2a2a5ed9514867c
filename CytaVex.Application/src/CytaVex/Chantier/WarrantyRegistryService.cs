/*
 * Derives warranties from validated provisional receptions, without a warranty table of its own.
 * For each carrier and scope, only the most recently signed reception counts, and each warranty
 * kind for which it gives an end date becomes one row. Scopes are compared trimmed and
 * lower-cased, and receptions with no signing date rank last. Expiry flags are computed against
 * today's date.
 */
using CytaVex.Carriers;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>Le registre des garanties d'un bien (forme consolidée — la garantie, désormais générique, est ici la page garanties d'un chantier et des fenêtres annexes). Pas d'entité propre, le PV de réception est la source de vérité.</summary>
public class WarrantyRegistryService : IWarrantyRegistryService
{
    private readonly IRepository<Reception, Guid> _receptions;

    public WarrantyRegistryService(IRepository<Reception, Guid> receptions) => _receptions = receptions;

    /// <summary>
    /// A null carrier lists warranties for every carrier, ordered by end date.
    /// </summary>
    public async Task<List<WarrantyDto>> GetAsync(CarrierRef? carrier = null)
    {
        var query = _receptions.GetAll().AsNoTracking()
            .Where(reception => reception.Kind == ReceptionKind.Provisoire && reception.Status == ReceptionStatus.Valide);
        if (carrier is { } c)
        {
            var kind = c.Kind;
            var id = c.Id;
            // Kind and id are copied into locals so the query captures plain values rather than
            // the nullable struct.
            query = query.Where(reception => reception.CarrierType == kind && reception.CarrierId == id);
        }
        var receptions = await query.ToListAsync();
        // Today is read once so all rows share the same reference date; grouping then treats " Lot
        // A" and "lot a" as the same scope.
        var today = DateTime.Today;
        // Une ligne par objet de garantie : ne garder que le PV le plus récent.
        return receptions
            .GroupBy(reception => (reception.CarrierType, reception.CarrierId, Scope: (reception.Scope ?? string.Empty).Trim().ToLowerInvariant()))
            .Select(group => group.OrderByDescending(reception => reception.SignedAt ?? DateTime.MinValue).First())
            .SelectMany(reception => Enum.GetValues<WarrantyKind>()
                .Where(kind => reception.WarrantyUntil(kind) is not null)
                .Select(kind => Map(reception, kind, today)))
            .OrderBy(warranty => warranty.Until)
            .ToList();
    }

    /// <summary>
    /// Filters on carrier id only, not carrier type. Returns null when the carrier has no validated
    /// provisional reception, true when any latest-per-scope reception covers the date for this
    /// kind, and false otherwise.
    /// </summary>
    public async Task<bool?> IsCoveredAsync(Guid carrierId, WarrantyKind kind, DateTime at)
    {
        var receptions = await _receptions.GetAll().AsNoTracking()
            .Where(reception => reception.CarrierId == carrierId
                                && reception.Kind == ReceptionKind.Provisoire && reception.Status == ReceptionStatus.Valide)
            .ToListAsync();
        if (receptions.Count == 0)
        {
            return null;
        }
        var lastBySubject = receptions
            .GroupBy(reception => (reception.Scope ?? string.Empty).Trim().ToLowerInvariant())
            .Select(group => group.OrderByDescending(reception => reception.SignedAt ?? DateTime.MinValue).First());
        return lastBySubject.Any(reception =>
        {
            var until = reception.WarrantyUntil(kind);
            // Only date parts are compared, so the whole end day is still covered.
            return until is not null && at.Date <= until.Value.Date;
        });
    }

    /// <summary>
    /// The caller only passes kinds with an end date, so the forced Value holds. An end date of
    /// today is active and inside both windows. One 45 days away is inside the 60-day window but
    /// not the 30-day one, and a past date clears all three flags.
    /// </summary>
    private static WarrantyDto Map(Reception reception, WarrantyKind kind, DateTime today)
    {
        var until = reception.WarrantyUntil(kind)!.Value;
        return new WarrantyDto
        {
            Carrier = reception.Carrier,
            Scope = reception.Scope,
            Kind = kind,
            From = reception.Date,
            Until = until,
            ReceptionId = reception.Id,
            ReceptionNumber = reception.Number,
            PvFileId = reception.PvId,
            ArchivePath = reception.ArchivePath,
            IsActive = until.Date >= today,
            ExpiresWithin60Days = until.Date >= today && until.Date <= today.AddDays(60),
            ExpiresWithin30Days = until.Date >= today && until.Date <= today.AddDays(30)
        };
    }
}

/// <summary>
/// One row per reception and warranty kind, built by Map.
/// </summary>
public sealed class WarrantyDto
{
    public CarrierRef? Carrier { get; set; }
    public string? Scope { get; set; }
    public WarrantyKind Kind { get; set; }
    public DateTime From { get; set; }
    public DateTime Until { get; set; }
    public Guid ReceptionId { get; set; }
    public string ReceptionNumber { get; set; } = string.Empty;
    public Guid? PvFileId { get; set; }
    public string? ArchivePath { get; set; }

    /// <summary>Sous garantie aujourd'hui.</summary>
    public bool IsActive { get; set; }

    /// <summary>Expire dans les 60 jours.</summary>
    public bool ExpiresWithin60Days { get; set; }

    /// <summary>Expire dans les 30 jours.</summary>
    public bool ExpiresWithin30Days { get; set; }
}
