/*
 * Records and lists supplier evaluations, and keeps each supplier's Rating as the rounded mean of
 * its evaluations' per-criterion averages. GetForSupplierAsync reads a supplier's evaluations and
 * fills in linked purchase order numbers with one batched lookup. AddAsync checks the scores and
 * the optional order link, inserts the evaluation, recomputes the supplier's Rating and commits
 * everything with a single SaveChangesAsync. RatingAsync reads the stored Rating back.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Purchases;

namespace CytaVex.Suppliers;

/// <summary>DTO d'une évaluation fournisseur.</summary>
public sealed class SupplierEvaluationDto
{
    public Guid Id { get; set; }
    public Guid SupplierId { get; set; }
    public Guid? PurchaseOrderId { get; set; }
    public string? PurchaseOrderNumber { get; set; }
    public DateTime Date { get; set; } = DateTime.Today;
    /// <summary>
    /// The three scores default to 3, the middle of the 1–5 range AddAsync enforces, so an
    /// untouched DTO has an Overall of 3.0; scores 3, 4 and 5 give 4.0.
    /// </summary>
    public int DelayScore { get; set; } = 3;
    public int QualityScore { get; set; } = 3;
    public int PriceScore { get; set; } = 3;
    public string? Comment { get; set; }
    /// <summary>Note globale (moyenne des trois critères).</summary>
    public double Overall => (DelayScore + QualityScore + PriceScore) / 3.0;
}

/// <summary>
/// Évaluation des fournisseurs. Chaque évaluation peut être liée à un
/// bon de commande et met à jour la note (1 à 5) du fournisseur, moyenne de toutes
/// ses évaluations.
/// </summary>
public class SupplierEvaluationService : AppServiceBase, ISupplierEvaluationService
{
    private readonly IRepository<SupplierEvaluation, Guid> _evaluations;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IUnitOfWork _unitOfWork;

    public SupplierEvaluationService(
        IRepository<SupplierEvaluation, Guid> evaluations,
        IRepository<Supplier, Guid> suppliers,
        IRepository<PurchaseOrder, Guid> orders,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _evaluations = evaluations;
        _suppliers = suppliers;
        _orders = orders;
        _unitOfWork = unitOfWork;
    }

    /// <summary>Évaluations d'un fournisseur, de la plus récente à la plus ancienne.</summary>
    public async Task<List<SupplierEvaluationDto>> GetForSupplierAsync(Guid supplierId)
    {
        // Read-only query; newest evaluations come first.
        var rows = await _evaluations.GetAll().AsNoTracking()
            .Where(e => e.SupplierId == supplierId)
            .OrderByDescending(e => e.Date)
            .ToListAsync();

        var orderIds = rows.Where(r => r.PurchaseOrderId.HasValue)
            .Select(r => r.PurchaseOrderId!.Value).ToList();
        // The order query is skipped when no evaluation links an order; an order id with no
        // matching row leaves PurchaseOrderNumber null through GetValueOrDefault.
        var numbers = orderIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await _orders.GetAll().AsNoTracking()
                .Where(o => orderIds.Contains(o.Id))
                .ToDictionaryAsync(o => o.Id, o => o.Number);

        return rows.Select(e => new SupplierEvaluationDto
        {
            Id = e.Id,
            SupplierId = e.SupplierId,
            PurchaseOrderId = e.PurchaseOrderId,
            PurchaseOrderNumber = e.PurchaseOrderId.HasValue
                ? numbers.GetValueOrDefault(e.PurchaseOrderId.Value)
                : null,
            Date = e.Date,
            DelayScore = e.DelayScore,
            QualityScore = e.QualityScore,
            PriceScore = e.PriceScore,
            Comment = e.Comment
        }).ToList();
    }

    /// <summary>
    /// Enregistre une évaluation puis recalcule la note du fournisseur : moyenne de
    /// toutes ses évaluations (1 à 5).
    /// </summary>
    public async Task<SupplierEvaluationDto> AddAsync(SupplierEvaluationDto input)
    {
        // Each score must be within 1–5, and this check runs before any database access.
        foreach (var score in new[] { input.DelayScore, input.QualityScore, input.PriceScore })
        {
            if (score < 1 || score > 5)
                throw new AppException("EvaluationScoreOutOfRange");
        }

        // Loaded with tracking, unlike the other queries, so the Rating set below is saved through
        // UpdateAsync and SaveChangesAsync.
        var supplier = await _suppliers.GetAll()
            .FirstOrDefaultAsync(s => s.Id == input.SupplierId)
            ?? throw new AppException("SupplierNotFound");

        if (input.PurchaseOrderId is { } orderId)
        {
            var order = await _orders.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(o => o.Id == orderId)
                ?? throw new AppException("PurchaseOrderNotFound");
            // The linked order must belong to the same supplier, and no other evaluation may
            // already reference it.
            if (order.SupplierId != input.SupplierId)
                throw new AppException("EvaluationOrderOtherSupplier");
            if (await _evaluations.GetAll().AsNoTracking()
                .AnyAsync(e => e.PurchaseOrderId == orderId))
                throw new AppException("EvaluationAlreadyDone");
        }

        // Only the date part of Date is stored, and a blank or whitespace-only comment is stored
        // as null, otherwise trimmed.
        var entity = new SupplierEvaluation
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            SupplierId = input.SupplierId,
            PurchaseOrderId = input.PurchaseOrderId,
            Date = input.Date.Date,
            DelayScore = input.DelayScore,
            QualityScore = input.QualityScore,
            PriceScore = input.PriceScore,
            Comment = string.IsNullOrWhiteSpace(input.Comment) ? null : input.Comment.Trim()
        };

        await _evaluations.InsertAsync(entity);
        // Per-criterion scores of the supplier's evaluations as the database returns them; the new
        // evaluation's Overall is appended separately.
        var scores = await _evaluations.GetAll().AsNoTracking()
            .Where(e => e.SupplierId == input.SupplierId)
            .Select(e => new { e.DelayScore, e.QualityScore, e.PriceScore })
            .ToListAsync();
        var averages = scores.Select(e => (e.DelayScore + e.QualityScore + e.PriceScore) / 3.0)
            .Append(entity.Overall).ToList();
        // Mean of the per-evaluation averages, rounded half away from zero and kept within 1–5;
        // averages 3.0 and 4.0 give 3.5, which becomes 4.
        supplier.Rating = (int)Math.Clamp(
            Math.Round(averages.Average(), MidpointRounding.AwayFromZero), 1, 5);
        await _suppliers.UpdateAsync(supplier);
        await _unitOfWork.SaveChangesAsync();

        // The returned DTO is the caller's input with only Id set, so its Date and Comment keep
        // their submitted form.
        input.Id = entity.Id;
        return input;
    }

    /// <summary>Note en cours (1 à 5) d'un fournisseur, ou <c>null</c> s'il n'est pas évalué.</summary>
    public async Task<int?> RatingAsync(Guid supplierId)
    {
        // If no supplier matches, FirstOrDefaultAsync returns the default of the projected Rating.
        return await _suppliers.GetAll().AsNoTracking()
            .Where(s => s.Id == supplierId)
            .Select(s => s.Rating)
            .FirstOrDefaultAsync();
    }
}
