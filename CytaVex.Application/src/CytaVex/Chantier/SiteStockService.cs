/*
 * Records stock movements for carrier sites and derives each site's balance and weighted-average
 * cost by replaying those movements. Every write (entry, consumption, adjustment, transfer)
 * validates its input and checks that the article exists. All but the entry then replay the
 * carrier's movements through PositionAsync and Position to get the quantity on hand and its
 * average cost. Each write builds its rows with NewMovement, inserts them, saves once through the
 * unit of work, and re-reads the article so it can map the result. The read methods load movements
 * untracked, group them by carrier and article, and look up article, phase and carrier names in
 * batches rather than once per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Carriers;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// The stock of a carrier site — a chantier or one of its annexes — and its
/// stock movements.
///
/// <para>
/// The balance is never stored: it is the sum of the movements on the site, so
/// it cannot drift out of step with them. A saved movement is immutable —
/// rectifying the ledger means recording an <em>Adjustment</em>. The same site
/// number may exist twice — on the chantier and on one of its annexes — so the
/// carrier's identity is the pair (kind, id).
/// </para>
/// </summary>
public class SiteStockService : AppServiceBase, ISiteStockService
{
    private readonly IRepository<StockArticle, Guid> _articles;
    private readonly IRepository<StockMovement, Guid> _movements;
    private readonly IRepository<ConstructionPhase, Guid> _phases;
    /// <summary>
    /// Inserts are persisted only by SaveChangesAsync, and each write method calls it once after
    /// inserting all of its rows.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Used only by NamesAsync, to turn a batch of carrier references into display names.
    /// </summary>
    private readonly ICarrierRegistry _carriers;

    public SiteStockService(
        IRepository<StockArticle, Guid> articles,
        IRepository<StockMovement, Guid> movements,
        IRepository<ConstructionPhase, Guid> phases,
        ICarrierRegistry carriers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _articles = articles;
        _movements = movements;
        _phases = phases;
        _carriers = carriers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// The includeInactive flag sits inside the query predicate, so both cases run as one query,
    /// ordered by name.
    /// </summary>
    public async Task<List<StockArticleDto>> GetArticlesAsync(bool includeInactive = false)
    {
        var articles = await _articles.GetAll()
            .AsNoTracking()
            .Where(article => includeInactive || article.IsActive)
            .OrderBy(article => article.Name)
            .ToListAsync();

        return articles.Select(MapArticle).ToList();
    }

    /// <summary>
    /// An Id of Guid.Empty creates a new article; any other Id updates an existing one, and an
    /// unknown Id throws rather than creating one.
    /// </summary>
    public async Task<StockArticleDto> SaveArticleAsync(SaveStockArticleDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Name))
        {
            throw new AppException("StockArticleNeedsName");
        }

        if (string.IsNullOrWhiteSpace(input.Unit))
        {
            throw new AppException("StockArticleNeedsUnit");
        }

        var name = input.Name.Trim();

        // The check uses the trimmed name and skips the article's own Id, so an article can be
        // saved again under its current name. A name of " Sand " collides with an existing "Sand".
        var nameTaken = await _articles.GetAll()
            .AsNoTracking()
            .AnyAsync(candidate => candidate.Name == name && candidate.Id != input.Id);
        if (nameTaken)
        {
            throw new AppException("StockArticleNameTaken");
        }

        // A non-empty Id that matches no article throws StockArticleNotFound here, before any
        // change is made.
        var article = input.Id == Guid.Empty
            ? null
            : await _articles.FirstOrDefaultAsync(candidate => candidate.Id == input.Id)
              ?? throw new AppException("StockArticleNotFound");

        ConcurrencyArming.ArmFor(_articles, article, input);

        if (article is null)
        {
            article = new StockArticle
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty
            };

            // The new article is inserted before its fields are filled. The assignments below
            // cover both new and loaded articles and are saved by the single SaveChangesAsync.
            await _articles.InsertAsync(article);
        }

        article.Name = name;
        article.Unit = input.Unit.Trim();
        // A blank family is stored as null rather than as whitespace.
        article.Family = string.IsNullOrWhiteSpace(input.Family) ? null : input.Family.Trim();

        await _unitOfWork.SaveChangesAsync();

        return MapArticle(article);
    }

    /// <summary>
    /// Loads every movement of the one carrier and replays each article's group through Position.
    /// Rows at exactly zero are dropped, but overdrawn rows stay: Position gives them an average
    /// cost of 0, so their Value is 0.
    /// </summary>
    public async Task<List<StockRowDto>> GetStockAsync(CarrierRef carrier)
    {
        var movements = await CarrierMovementsAsync(carrier);

        var articles = await _articles.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(article => article.Id);

        return movements
            .GroupBy(movement => movement.ArticleId)
            .Select(group =>
            {
                var (quantity, averageCost) = Position(group);
                // An article missing from the lookup still yields a row, with an empty name and
                // unit.
                var article = articles.GetValueOrDefault(group.Key);

                return new StockRowDto
                {
                    Carrier = carrier,
                    ArticleId = group.Key,
                    ArticleName = article?.Name ?? string.Empty,
                    Unit = article?.Unit ?? string.Empty,
                    Family = article?.Family,
                    Quantity = quantity,
                    AverageCost = averageCost,
                    Value = Math.Round(quantity * averageCost, 2)
                };
            })
            .Where(row => row.Quantity != 0)
            .OrderBy(row => row.ArticleName)
            .ToList();
    }

    public async Task<List<StockRowDto>> GetAllStockAsync()
    {
        // Tenant-wide: every movement whatever the carrier, so a chantier and an
        // annex that share a number are told apart by their kind and identifier.
        var movements = await _movements.GetAll().AsNoTracking().ToListAsync();
        // Returning early skips the article and carrier-name queries when there is nothing to
        // list.
        if (movements.Count == 0)
        {
            return new List<StockRowDto>();
        }

        var articles = await _articles.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(article => article.Id);

        // One name lookup per carrier, not per row : the listing — every carrier
        // of every group — and the export of it both name the sites.
        var names = await NamesAsync(movements);

        return movements
            .Select(movement => new { Movement = movement, Carrier = CarrierRef.Of(movement.CarrierType, movement.CarrierId) })
            .Where(row => row.Carrier is not null)
            .GroupBy(row => new { Carrier = row.Carrier!.Value, row.Movement.ArticleId })
            .Select(group =>
            {
                var (quantity, averageCost) = Position(group.Select(row => row.Movement));
                var article = articles.GetValueOrDefault(group.Key.ArticleId);

                return new StockRowDto
                {
                    Carrier = group.Key.Carrier,
                    SiteName = names.GetValueOrDefault(group.Key.Carrier, string.Empty),
                    ArticleId = group.Key.ArticleId,
                    ArticleName = article?.Name ?? string.Empty,
                    Unit = article?.Unit ?? string.Empty,
                    Family = article?.Family,
                    Quantity = quantity,
                    AverageCost = averageCost,
                    Value = Math.Round(quantity * averageCost, 2)
                };
            })
            .Where(row => row.Quantity != 0)
            .OrderBy(row => row.SiteName)
            .ThenBy(row => row.ArticleName)
            .ToList();
    }

    /// <summary>
    /// Sorted newest first in the query, and take caps the number of rows fetched. Dates are stored
    /// as whole days, so CreationTime orders movements within the same day.
    /// </summary>
    public async Task<List<StockMovementDto>> GetAllMovementsAsync(int take = 200)
    {
        var movements = await _movements.GetAll()
            .AsNoTracking()
            .OrderByDescending(movement => movement.Date)
            .ThenByDescending(movement => movement.CreationTime)
            .Take(take)
            .ToListAsync();

        if (movements.Count == 0)
        {
            return new List<StockMovementDto>();
        }

        var articles = await _articles.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(article => article.Id);

        // Both lookups run once for the whole page, not once per movement.
        var phases = await PhaseNamesAsync(movements);
        var names = await NamesAsync(movements);

        return movements
            .Select(movement =>
            {
                var carrier = CarrierRef.Of(movement.CarrierType, movement.CarrierId);

                return Map(
                    movement,
                    articles.GetValueOrDefault(movement.ArticleId),
                    movement.PhaseId is { } phaseId ? phases.GetValueOrDefault(phaseId) : null,
                    carrier is not null ? names.GetValueOrDefault(carrier.Value, string.Empty) : string.Empty);
            })
            .ToList();
    }

    /// <summary>
    /// The name of each carrier a batch of movements is addressed to (a chantier
    /// or one of its annexes), keyed by carrier.
    /// </summary>
    private async Task<IReadOnlyDictionary<CarrierRef, string>> NamesAsync(
        IReadOnlyCollection<StockMovement> movements)
    {
        // Distinct ensures each carrier is named only once, however many movements it has.
        var carriers = movements
            .Select(movement => CarrierRef.Of(movement.CarrierType, movement.CarrierId))
            .Where(carrier => carrier is not null)
            .Select(carrier => carrier!.Value)
            .Distinct()
            .ToList();

        return await _carriers.NamesAsync(carriers);
    }

    /// <summary>
    /// The name of each phase a batch of movements is charged to — one query,
    /// not one per row.
    /// </summary>
    private async Task<Dictionary<Guid, string>> PhaseNamesAsync(
        IReadOnlyCollection<StockMovement> movements)
    {
        // The distinct ids go into a single Contains query. Phases that no longer exist are simply
        // absent, and Map then receives a null phase name.
        var phaseIds = movements
            .Where(movement => movement.PhaseId.HasValue)
            .Select(movement => movement.PhaseId!.Value)
            .Distinct()
            .ToList();

        return await _phases.GetAll()
            .AsNoTracking()
            .Where(phase => phaseIds.Contains(phase.Id))
            .ToDictionaryAsync(phase => phase.Id, phase => phase.Name);
    }

    /// <summary>
    /// The article filter runs in memory after all of the carrier's movements are loaded. The site
    /// name is left at its default, because the caller already knows the carrier.
    /// </summary>
    public async Task<List<StockMovementDto>> GetMovementsAsync(CarrierRef carrier, Guid? articleId = null)
    {
        var movements = await CarrierMovementsAsync(carrier);

        if (articleId.HasValue)
        {
            var id = articleId.Value;
            movements = movements.Where(movement => movement.ArticleId == id).ToList();
        }

        var articles = await _articles.GetAll()
            .AsNoTracking()
            .ToDictionaryAsync(article => article.Id);

        // The ledger is already on the page here, so one query names it.
        var phases = await PhaseNamesAsync(movements);

        return movements
            .OrderByDescending(movement => movement.Date)
            .ThenByDescending(movement => movement.CreationTime)
            .Select(movement => Map(
                movement,
                articles.GetValueOrDefault(movement.ArticleId),
                movement.PhaseId is { } phaseId ? phases.GetValueOrDefault(phaseId) : null))
            .ToList();
    }

    /// <summary>
    /// A receipt needs a strictly positive quantity, while a unit cost of zero is accepted and only
    /// negative costs are refused. No phase is attached to an entry.
    /// </summary>
    public async Task<StockMovementDto> EnterAsync(
        CarrierRef carrier,
        Guid articleId,
        decimal quantity,
        decimal unitCost,
        DateTime date,
        string? note = null)
    {
        if (quantity <= 0)
        {
            throw new AppException("StockNeedsPositiveQuantity");
        }

        if (unitCost < 0)
        {
            throw new AppException("StockNeedsCost");
        }

        await EnsureArticleAsync(articleId);

        var movement = NewMovement(carrier, articleId, StockMovementKind.Entry, quantity, unitCost, date, note);

        await _movements.InsertAsync(movement);
        await _unitOfWork.SaveChangesAsync();

        // The article is read again after the save only to fill in the name and unit of the
        // returned DTO.
        var article = await ArticleAsync(articleId);

        return Map(movement, article, phaseName: null);
    }

    /// <summary>
    /// A consumption is stored as a negative quantity priced at the site's current average cost. It
    /// may exceed the quantity on hand only when an override reason is given. For example, with 10
    /// on hand, consuming 12 with no reason throws StockInsufficient. With a reason it is recorded
    /// as -12, and the position drops to -2 at cost 0.
    /// </summary>
    public async Task<StockMovementDto> ConsumeAsync(
        CarrierRef carrier,
        Guid articleId,
        decimal quantity,
        DateTime date,
        Guid? phaseId = null,
        string? note = null,
        string? overrideReason = null)
    {
        if (quantity <= 0)
        {
            throw new AppException("StockNeedsPositiveQuantity");
        }

        await EnsureArticleAsync(articleId);

        var (onHand, averageCost) = await PositionAsync(carrier, articleId);

        var exceedsStock = quantity > onHand;

        if (exceedsStock && string.IsNullOrWhiteSpace(overrideReason))
        {
            throw new AppException("StockInsufficient");
        }

        // The sign is flipped here, so callers always pass a positive quantity.
        var movement = NewMovement(carrier, articleId, StockMovementKind.Consumption, -quantity, averageCost, date, note);
        movement.PhaseId = phaseId;

        if (exceedsStock)
        {
            // The reason and the authorising user are recorded only when the override was actually
            // needed; a consumption within stock keeps both empty.
            movement.Reason = overrideReason!.Trim();
            movement.AuthorizedBy = AuthorName();
        }

        await _movements.InsertAsync(movement);
        await _unitOfWork.SaveChangesAsync();

        var article = await ArticleAsync(articleId);

        return Map(movement, article, phaseName: null);
    }

    /// <summary>Sets the counted quantity back into the stock.</summary>
    public async Task<StockMovementDto> AdjustAsync(
        CarrierRef carrier,
        Guid articleId,
        decimal countedQuantity,
        string reason,
        DateTime date)
    {
        if (countedQuantity < 0)
        {
            throw new AppException("StockNeedsPositiveQuantity");
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("StockAdjustmentNeedsReason");
        }

        await EnsureArticleAsync(articleId);

        var (onHand, averageCost) = await PositionAsync(carrier, articleId);

        // The adjustment books the difference, not the count. For example, 8 counted against 10 on
        // hand gives -2, priced at the current average. 5 counted against an overdrawn -3 gives +8
        // at cost 0, because Position prices non-positive stock at 0.
        var delta = countedQuantity - onHand;
        // Counting exactly what the ledger already holds is refused, so every adjustment row moves
        // the balance.
        if (delta == 0)
        {
            throw new AppException("StockAdjustmentIsNull");
        }

        var movement = NewMovement(carrier, articleId, StockMovementKind.Adjustment, delta, averageCost, date, note: null);
        movement.Reason = reason.Trim();
        movement.AuthorizedBy = AuthorName();

        await _movements.InsertAsync(movement);
        await _unitOfWork.SaveChangesAsync();

        var article = await ArticleAsync(articleId);

        return Map(movement, article, phaseName: null);
    }

    /// <summary>
    /// Moves stock between two carriers as a pair of linked Transfer movements. There is no
    /// override here, so a transfer can never overdraw its source.
    /// </summary>
    public async Task<(StockMovementDto leaving, StockMovementDto arriving)> TransferAsync(
        CarrierRef from,
        CarrierRef to,
        Guid articleId,
        decimal quantity,
        DateTime date)
    {
        if (quantity <= 0)
        {
            throw new AppException("StockNeedsPositiveQuantity");
        }

        // Kind and id are compared together, because a chantier and an annex may share the same
        // id.
        if (from.Kind == to.Kind && from.Id == to.Id)
        {
            throw new AppException("StockTransferSameSite");
        }

        await EnsureArticleAsync(articleId);

        var (onHand, averageCost) = await PositionAsync(from, articleId);

        if (quantity > onHand)
        {
            throw new AppException("StockInsufficient");
        }

        // The two legs move together, at the average cost of the source.
        var exit = NewMovement(from, articleId, StockMovementKind.Transfer, -quantity, averageCost, date, note: null);
        var entry = NewMovement(to, articleId, StockMovementKind.Transfer, quantity, averageCost, date, note: null);

        // NewMovement assigns each Id on construction, so the two legs can point at each other
        // before either is saved.
        exit.LinkedMovementId = entry.Id;
        entry.LinkedMovementId = exit.Id;

        await _movements.InsertAsync(exit);
        await _movements.InsertAsync(entry);
        // A single save writes both legs together.
        await _unitOfWork.SaveChangesAsync();

        var article = await ArticleAsync(articleId);

        return (Map(exit, article, null), Map(entry, article, null));
    }

    /// <summary>
    /// Sums only Consumption movements; transfers and adjustments do not count as consumed. Stored
    /// quantities are negative, so they are negated, and each movement is rounded before summing.
    /// For example, -3 at 12.50 contributes 37.50.
    /// </summary>
    public async Task<decimal> ConsumedValueAsync(CarrierRef carrier)
    {
        var movements = await CarrierMovementsAsync(carrier);

        return movements
            .Where(movement => movement.Kind == StockMovementKind.Consumption)
            .Sum(movement => Math.Round(-movement.Quantity * movement.UnitCost, 2));
    }

    /// <summary>
    /// The quantity and the average cost a carrier currently holds of an article.
    /// </summary>
    private async Task<(decimal Quantity, decimal AverageCost)> PositionAsync(
        CarrierRef carrier,
        Guid articleId)
    {
        // Loads all of the carrier's movements and filters them to the article in memory before
        // the replay.
        var movements = await CarrierMovementsAsync(carrier);

        return Position(movements.Where(movement => movement.ArticleId == articleId));
    }

    /// <summary>
    /// Replays the given movements in order, into a quantity and an average,
    /// weighted cost.
    /// <para>
    /// A receipt is valued at its own unit cost ; an issue takes its quantity out
    /// at the current average and leaves the average untouched. When entries
    /// carry different costs the average moves with each of them — the weighted
    /// average of what the site has actually received. The cost is rounded once,
    /// on the way out, so the rounding does not itself drift through the replay.
    /// </para>
    /// </summary>
    private static (decimal Quantity, decimal AverageCost) Position(IEnumerable<StockMovement> movements)
    {
        // total is the value of the stock on hand, and the average is total divided by quantity at
        // any point in the replay.
        var quantity = 0m;
        var total = 0m;

        // Movements are replayed by date and then by creation time, so a backdated movement takes
        // effect at its date and not at its entry time.
        foreach (var movement in movements.OrderBy(candidate => candidate.Date).ThenBy(candidate => candidate.CreationTime))
        {
            // Only positive quantities count as receipts. A zero quantity goes to the issue
            // branch, which leaves both totals unchanged.
            if (movement.Quantity > 0)
            {
                // For example, from -3 with total 0, a receipt of 5 at 4 gives quantity 2 and
                // total 8 (2 × 4). A receipt of only 2 leaves -1 with total 0.
                var wasOverdrawn = quantity < 0;
                total += movement.Quantity * movement.UnitCost;
                quantity += movement.Quantity;

                // A receipt into an overdrawn position values only what is left after covering the
                // shortfall, at its own cost.
                if (wasOverdrawn)
                {
                    total = quantity > 0 ? quantity * movement.UnitCost : 0;
                }
            }
            else
            {
                // For example, after 10 @ 5 and 10 @ 8 the total is 130 for 20 units. An issue of
                // 5 then takes out 32.50 at the 6.50 average, leaving 97.50 for 15, still 6.50.
                var averageCost = quantity == 0 ? 0m : total / quantity;

                total += movement.Quantity * averageCost;
                quantity += movement.Quantity;

                // Resetting to zero stops leftover value, or a negative value, from an emptied or
                // overdrawn position leaking into the cost of later receipts.
                if (quantity <= 0)
                {
                    total = 0;
                }
            }
        }

        // An empty or overdrawn position reports an average cost of 0, which callers then use to
        // price issues and adjustments.
        return quantity <= 0
            ? (quantity, 0)
            : (quantity, Math.Round(total / quantity, 2));
    }

    /// <summary>
    /// Matches on both carrier kind and id, since an id alone can belong to a chantier and to an
    /// annex. Results are untracked and used only for reading.
    /// </summary>
    private async Task<List<StockMovement>> CarrierMovementsAsync(CarrierRef carrier)
    {
        return await _movements.GetAll()
            .AsNoTracking()
            .Where(movement => movement.CarrierType == carrier.Kind && movement.CarrierId == carrier.Id)
            .ToListAsync();
    }

    /// <summary>
    /// The caller supplies the quantity's sign: positive for a receipt, negative for an issue. The
    /// Id is generated here so that transfer legs can link to each other before saving.
    /// </summary>
    private StockMovement NewMovement(
        CarrierRef carrier,
        Guid articleId,
        StockMovementKind kind,
        decimal quantity,
        decimal unitCost,
        DateTime date,
        string? note)
    {
        // The unit cost is rounded to two places and the date is truncated to the day. A blank
        // note is stored as null.
        return new StockMovement
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            ArticleId = articleId,
            CarrierType = carrier.Kind,
            CarrierId = carrier.Id,
            Kind = kind,
            Quantity = quantity,
            UnitCost = Math.Round(unitCost, 2),
            Date = date.Date,
            Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim()
        };
    }

    /// <summary>Who authorised — the user behind the operation.</summary>
    private string AuthorName()
    {
        // Falls back to the user id as text when there is no user name, and to "?" when there is
        // neither.
        if (!string.IsNullOrWhiteSpace(CurrentUser.UserName))
        {
            return CurrentUser.UserName;
        }

        return CurrentUser.UserId?.ToString() ?? "?";
    }

    /// <summary>
    /// Checks only that the article exists, not whether it is active, so inactive articles can
    /// still be moved.
    /// </summary>
    private async Task EnsureArticleAsync(Guid articleId)
    {
        var exists = await _articles.GetAll()
            .AsNoTracking()
            .AnyAsync(article => article.Id == articleId);

        if (!exists)
        {
            throw new AppException("StockArticleNotFound");
        }
    }

    /// <summary>
    /// May return null; Map then shows an empty name and unit.
    /// </summary>
    private async Task<StockArticle?> ArticleAsync(Guid articleId)
    {
        return await _articles.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(article => article.Id == articleId);
    }

    private static StockArticleDto MapArticle(StockArticle article)
    {
        return new StockArticleDto
        {
            Id = article.Id,
            Name = article.Name,
            Unit = article.Unit,
            Family = article.Family,
            IsActive = article.IsActive
        };
    }

    /// <summary>
    /// Value is recomputed from the stored quantity and unit cost, so issues show a negative value.
    /// Carrier is null when CarrierRef.Of cannot resolve the movement's kind and id.
    /// </summary>
    private static StockMovementDto Map(StockMovement movement, StockArticle? article, string? phaseName, string siteName = "")
    {
        return new StockMovementDto
        {
            Carrier = CarrierRef.Of(movement.CarrierType, movement.CarrierId),
            SiteName = siteName,
            Id = movement.Id,
            ArticleId = movement.ArticleId,
            ArticleName = article?.Name ?? string.Empty,
            Unit = article?.Unit ?? string.Empty,
            Kind = movement.Kind,
            Quantity = movement.Quantity,
            UnitCost = movement.UnitCost,
            Value = Math.Round(movement.Quantity * movement.UnitCost, 2),
            Date = movement.Date,
            PhaseId = movement.PhaseId,
            PhaseName = phaseName,
            Note = movement.Note,
            Reason = movement.Reason,
            AuthorizedBy = movement.AuthorizedBy
        };
    }
}
