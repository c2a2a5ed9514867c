/*
 * Manages price requests sent to several suppliers. It saves a request with its ranked lines and
 * one offer per supplier, reads requests back as DTOs, compares the offers' prices, awards a
 * request to one supplier by drafting a purchase order, and cancels or deletes it. Most loads go
 * through Full(), which brings the lines, the offers and the offer prices in one query, and both
 * reads end in MapAllAsync. Only a Draft request can be saved again or awarded, and an awarded one
 * can no longer be cancelled or deleted. Each write ends with a single SaveChangesAsync on the
 * unit of work.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

using Scrutor;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Carriers;
using CytaVex.Suppliers;

namespace CytaVex.Purchases;

/// <summary>Demandes de prix — consultations auprès de fournisseurs, et comparatif.</summary>
public class PriceRequestService : AppServiceBase, IPriceRequestService
{
    private readonly IRepository<PriceRequest, Guid> _requests;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IPurchaseOrderAppService _orderService;
    private readonly INumberSequenceService _numbers;
    private readonly IUnitOfWork _unitOfWork;
    // New rows of a reopened request are added through their own store: met only through the
    // tracked request, a row whose id is already set would be taken for a stored one and updated.
    private readonly IRepository<PriceRequestLine, Guid> _lines;
    /// <summary>
    /// Offers and offer prices created during a save are likewise inserted through their own
    /// stores, next to being added to their parent's collection.
    /// </summary>
    private readonly IRepository<PriceRequestOffer, Guid> _offers;
    private readonly IRepository<PriceRequestOfferLine, Guid> _prices;

    public PriceRequestService(IRepository<PriceRequest, Guid> requests, IRepository<Supplier, Guid> suppliers,
        IRepository<PurchaseOrder, Guid> orders, IPurchaseOrderAppService orderService,
        INumberSequenceService numbers, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany,
        IRepository<PriceRequestLine, Guid> lines, IRepository<PriceRequestOffer, Guid> offers,
        IRepository<PriceRequestOfferLine, Guid> prices) : base(currentUser, currentCompany)
    {
        _lines = lines;
        _offers = offers;
        _prices = prices;
        _requests = requests;
        _suppliers = suppliers;
        _orders = orders;
        _orderService = orderService;
        _numbers = numbers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Loads a request with its lines, its offers and each offer's price rows, so that mapping,
    /// saving, awarding and deleting all see the whole request.
    /// </summary>
    private IQueryable<PriceRequest> Full() => _requests.GetAll()
        .Include(r => r.Lines).Include(r => r.Offers).ThenInclude(o => o.Lines);

    /// <summary>
    /// Reads without tracking, keeps only the given status when one is passed, and returns the
    /// newest requests first.
    /// </summary>
    public async Task<List<PriceRequestDto>> GetAllAsync(PriceRequestStatus? status = null)
    {
        var query = Full().AsNoTracking();
        if (status.HasValue) { var wanted = status.Value; query = query.Where(r => r.Status == wanted); }
        var list = await query.OrderByDescending(r => r.CreationTime).ToListAsync();
        return await MapAllAsync(list);
    }

    /// <summary>
    /// Returns null when no request has this id; otherwise the single request goes through the same
    /// mapping as the list.
    /// </summary>
    public async Task<PriceRequestDto?> GetAsync(Guid id)
    {
        var r = await Full().AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        return r is null ? null : (await MapAllAsync(new() { r }))[0];
    }

    /// <summary>
    /// Fetches the numbers of all linked purchase orders in one query and skips that query when no
    /// request has an order.
    /// </summary>
    private async Task<List<PriceRequestDto>> MapAllAsync(List<PriceRequest> requests)
    {
        var orderIds = requests.Where(r => r.PurchaseOrderId.HasValue)
            .Select(r => r.PurchaseOrderId!.Value).ToList();
        var numbers = orderIds.Count == 0 ? new Dictionary<Guid, string>()
            : await _orders.GetAll().AsNoTracking().Where(o => orderIds.Contains(o.Id))
                .ToDictionaryAsync(o => o.Id, o => o.Number);

        // An order id whose order is not found gets a null number, and the awarded supplier's name
        // is null unless an offer from that supplier is still present. Lines are sorted by rank
        // and offers by supplier name.
        return requests.Select(r => new PriceRequestDto
        {
            Id = r.Id, Number = r.Number, Subject = r.Subject,
            Carrier = CarrierRef.Of(r.CarrierType, r.CarrierId), ProjectId = r.ProjectId,
            DueDate = r.DueDate, Notes = r.Notes, Status = r.Status,
            AwardedSupplierId = r.AwardedSupplierId,
            AwardedSupplierName = r.Offers.FirstOrDefault(o => o.SupplierId == r.AwardedSupplierId)?.SupplierName,
            AwardReason = r.AwardReason, AwardedAt = r.AwardedAt,
            PurchaseOrderId = r.PurchaseOrderId,
            PurchaseOrderNumber = r.PurchaseOrderId is { } poId ? numbers.GetValueOrDefault(poId) : null,
            CreationTime = r.CreationTime,
            Lines = r.Lines.OrderBy(l => l.Rank).Select(l => new PriceRequestLineDto
            {
                Id = l.Id, Rank = l.Rank, Designation = l.Designation,
                Quantity = l.Quantity, Unit = l.Unit,
            }).ToList(),
            Offers = r.Offers.OrderBy(o => o.SupplierName).Select(o => new PriceRequestOfferDto
            {
                Id = o.Id, SupplierId = o.SupplierId, SupplierName = o.SupplierName,
                IsReceived = o.IsReceived, ReceivedAt = o.ReceivedAt,
                DelayDays = o.DelayDays, Notes = o.Notes,
                Prices = o.Lines.Select(p => new OfferPriceDto
                {
                    LineId = p.LineId, UnitPrice = p.UnitPrice, VatRate = p.VatRate,
                }).ToList(),
            }).ToList(),
        }).ToList();
    }

    public async Task<PriceRequestDto> SaveAsync(PriceRequestDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Subject))
            throw new AppException("PriceRequestNeedsSubject");
        // Lines with a blank designation are dropped silently before the checks, so a request
        // whose lines are all blank fails with PriceRequestNeedsLines.
        var lines = input.Lines.Where(l => !string.IsNullOrWhiteSpace(l.Designation)).ToList();
        if (lines.Count == 0) throw new AppException("PriceRequestNeedsLines");
        if (lines.Any(l => l.Quantity <= 0)) throw new AppException("PriceRequestQuantityInvalid");
        if (input.Offers.Count == 0) throw new AppException("PriceRequestNeedsSuppliers");
        if (input.Offers.Select(o => o.SupplierId).Distinct().Count() != input.Offers.Count)
            throw new AppException("PriceRequestSupplierTwice");

        // An id that matches no stored request falls through to creating a new request, which gets
        // a fresh id and not the one passed in.
        var existing = input.Id == Guid.Empty ? null : await Full().FirstOrDefaultAsync(r => r.Id == input.Id);
        if (existing is { Status: not PriceRequestStatus.Draft })
            throw new AppException("PriceRequestFrozen");

        // Un fournisseur consulté doit exister — une consultation fantôme fausserait le comparatif.
        var supplierIds = input.Offers.Select(o => o.SupplierId).ToList();
        var suppliers = await _suppliers.GetAll().AsNoTracking().Where(s => supplierIds.Contains(s.Id))
            .ToDictionaryAsync(s => s.Id, s => s.CompanyName);
        // Duplicate suppliers were already rejected above, so a shorter dictionary means that at
        // least one id has no supplier.
        if (suppliers.Count != supplierIds.Count) throw new AppException("SupplierNotFound");

        // Only a new request draws a number from the "DP" sequence; a reopened one keeps its
        // number.
        var request = existing ?? new PriceRequest
        {
            Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId,
            Number = await _numbers.NextAsync("DP"),
        };
        request.Subject = input.Subject.Trim();
        request.CarrierType = input.Carrier?.Kind;
        request.CarrierId = input.Carrier?.Id;
        request.ProjectId = input.ProjectId;
        // Only the date part of the due date is kept.
        request.DueDate = input.DueDate?.Date;
        request.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();

        // Postes — les postes existants gardent leur Id.
        var keptLines = new HashSet<Guid>();
        // Ranks follow the order of the kept input lines from 0 with no gaps: input lines A,
        // blank, B give A rank 0 and B rank 1.
        var rank = 0;
        foreach (var line in lines)
        {
            // Rows are matched by id. A non-empty id that is not found keeps that id on the new
            // row, so offer prices sent with that id still attach to it.
            var row = request.Lines.FirstOrDefault(l => l.Id == line.Id);
            if (row is null)
            {
                row = new() { Id = line.Id == Guid.Empty ? Guid.NewGuid() : line.Id, PriceRequestId = request.Id };
                request.Lines.Add(row);
                await _lines.InsertAsync(row);
            }
            row.Rank = rank++;
            row.Designation = line.Designation.Trim();
            row.Quantity = line.Quantity;
            row.Unit = string.IsNullOrWhiteSpace(line.Unit) ? null : line.Unit.Trim();
            // The final id is written back into the input line, which gives a new line that
            // arrived with an empty id its generated id.
            line.Id = row.Id;
            keptLines.Add(row.Id);
        }
        // Stored lines that are absent from the input are removed from the request.
        request.Lines.RemoveAll(l => !keptLines.Contains(l.Id));

        // Consultations — une par fournisseur, avec ses prix.
        var keptOffers = new HashSet<Guid>();
        foreach (var offer in input.Offers)
        {
            // Offers are matched by supplier and not by offer id, so a supplier who stays in the
            // list keeps its offer row and its received date.
            var row = request.Offers.FirstOrDefault(o => o.SupplierId == offer.SupplierId);
            if (row is null)
            {
                row = new() { Id = Guid.NewGuid(), PriceRequestId = request.Id, SupplierId = offer.SupplierId };
                request.Offers.Add(row);
                await _offers.InsertAsync(row);
            }
            row.SupplierName = suppliers[offer.SupplierId] ?? string.Empty;
            row.DelayDays = offer.DelayDays;
            row.Notes = string.IsNullOrWhiteSpace(offer.Notes) ? null : offer.Notes.Trim();

            // Offre sans aucun prix : on la range comme non reçue plutôt que de compter un
            // fournisseur « reçu » à 0 € sur toute la longueur du comparatif.
            var prices = offer.Prices.Where(p => keptLines.Contains(p.LineId) && p.UnitPrice > 0).ToList();
            // Prices are rebuilt on every save: the old rows are cleared, and each surviving price
            // gets a new row with a new id.
            row.Lines.Clear();
            row.Lines.AddRange(prices.Select(p => new PriceRequestOfferLine
            {
                Id = Guid.NewGuid(), OfferId = row.Id,
                LineId = p.LineId, UnitPrice = p.UnitPrice, VatRate = p.VatRate,
            }));
            foreach (var price in row.Lines)
                await _prices.InsertAsync(price);
            // An offer counts as received only if it is flagged so and keeps at least one price.
            // ReceivedAt is stamped when it becomes received, kept while it stays received, and
            // cleared otherwise.
            var received = offer.IsReceived && row.Lines.Count > 0;
            if (received && !row.IsReceived) row.ReceivedAt = DateTime.Now;
            if (!received) row.ReceivedAt = null;
            row.IsReceived = received;
            keptOffers.Add(row.Id);
        }
        request.Offers.RemoveAll(o => !keptOffers.Contains(o.Id));

        if (existing is null) await _requests.InsertAsync(request);
        else await _requests.UpdateAsync(request);
        await _unitOfWork.SaveChangesAsync();
        // The saved request is read back and mapped again, so the caller receives the stored
        // state, including the generated ids and number.
        return (await GetAsync(request.Id))!;
    }

    public async Task<PriceComparisonDto> GetComparisonAsync(Guid id)
    {
        var request = await GetAsync(id) ?? throw new AppException("PriceRequestNotFound");
        return Compare(request);
    }

    /// <summary>Comparatif pur, sur le modèle court des DTO — testable sans base de données.</summary>

    public static PriceComparisonDto Compare(PriceRequestDto request)
    {
        var comparison = new PriceComparisonDto { RequestId = request.Id, Lines = request.Lines };
        foreach (var offer in request.Offers)
        {
            var row = new ComparisonRowDto
            {
                SupplierId = offer.SupplierId, SupplierName = offer.SupplierName,
                IsReceived = offer.IsReceived, DelayDays = offer.DelayDays,
                IsAwarded = request.AwardedSupplierId == offer.SupplierId,
            };
            foreach (var line in request.Lines)
            {
                // A price from an offer that is not received counts as missing, so it adds nothing
                // to the totals and is shown as null.
                var price = offer.IsReceived ? offer.Prices.FirstOrDefault(p => p.LineId == line.Id) : null;
                row.LinePrices.Add(price?.UnitPrice);
                // The line amount is rounded to cents, with halves away from zero: quantity 3 at
                // 1.335 gives 4.005, which becomes 4.01.
                var amount = price is null ? null : (decimal?)Math.Round(line.Quantity * price.UnitPrice,
                    2, MidpointRounding.AwayFromZero);
                row.LineAmounts.Add(amount);
                if (price is not null && amount is { } excl)
                {
                    row.TotalExclTax += excl;
                    // VAT is rounded per line before it is added: 4.01 at a 20 rate gives 0.802,
                    // which becomes 0.80, so the total with tax grows by 4.81.
                    row.TotalInclTax += excl + Math.Round(excl * price.VatRate / 100, 2,
                        MidpointRounding.AwayFromZero);
                }
            }
            comparison.Rows.Add(row);
        }

        // Les moins-disants d'abord ; seules les offres reçues et chiffrées sont classées.
        var ranked = comparison.Rows.Where(r => r.IsReceived && r.TotalExclTax > 0)
            .OrderBy(r => r.TotalExclTax).ToList();
        for (var rank = 0; rank < ranked.Count; rank++) ranked[rank].Rank = rank + 1;
        if (ranked.Count > 0)
        {
            ranked[0].IsCheapest = true;
            // The spread is the dearest ranked total minus the cheapest one, and it is 0 when a
            // single offer is ranked.
            comparison.Spread = ranked[^1].TotalExclTax - ranked[0].TotalExclTax;
            // The fastest offer is chosen only among ranked offers that give a delay; on equal
            // delays, the cheaper one wins.
            var fastest = ranked.Where(r => r.DelayDays is not null).OrderBy(r => r.DelayDays).FirstOrDefault();
            if (fastest is not null) fastest.IsFastest = true;
        }

        // LinePrices holds one entry per request line in the same order, so index i refers to the
        // same line in every row.
        for (var i = 0; i < request.Lines.Count; i++)
        {
            var best = comparison.Rows
                .Where(r => r.IsReceived && r.LinePrices[i] is not null)
                .OrderBy(r => r.LinePrices[i])
                .FirstOrDefault();
            // Null is stored when no received offer prices this line. Otherwise the lowest unit
            // price wins, and ties go to the earlier row.
            comparison.BestSupplierPerLine.Add(best?.SupplierId);
        }
        return comparison;
    }

    public async Task<PurchaseOrderDto> AwardAsync(Guid id, Guid supplierId, string reason)
    {
        // The request is loaded tracked and complete, because its status and award fields are
        // changed and saved below.
        var request = await Full().FirstOrDefaultAsync(r => r.Id == id)
            ?? throw new AppException("PriceRequestNotFound");
        if (request.Status != PriceRequestStatus.Draft) throw new AppException("PriceRequestFrozen");
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("PriceRequestNeedsReason");

        var offer = request.Offers.FirstOrDefault(o => o.SupplierId == supplierId)
            ?? throw new AppException("PriceRequestSupplierNotConsulted");
        // An offer must be received and hold at least one price before it can be awarded.
        if (!offer.IsReceived || offer.Lines.Count == 0)
            throw new AppException("PriceRequestOfferNotReceived");

        // La commande reprend le prix du poste dans l'ordre des postes ; les postes que le
        // fournisseur n'a pas chiffrés sont laissés de côté.
        var lines = request.Lines.OrderBy(l => l.Rank)
            .Select(l => new { Line = l, Price = offer.Lines.FirstOrDefault(p => p.LineId == l.Id) })
            .Where(x => x.Price is not null)
            .Select(x => new PurchaseOrderLineDto
            {
                Designation = x.Line.Designation, Quantity = x.Line.Quantity,
                Unit = x.Line.Unit, UnitPrice = x.Price!.UnitPrice, VatRate = x.Price.VatRate,
            }).ToList();

        // The purchase order draft is created first, and its id is then stored on the request. A
        // request without a project sends Guid.Empty.
        var order = await _orderService.SaveDraftAsync(new CreatePurchaseOrderDto
        {
            Carrier = CarrierRef.Of(request.CarrierType, request.CarrierId),
            ProjectId = request.ProjectId ?? Guid.Empty,
            SupplierId = supplierId, Subject = request.Subject,
            ExecutionDelay = offer.DelayDays is { } days ? $"{days} jours" : null,
            Notes = $"Consultation {request.Number} — {offer.SupplierName} retenu : {reason.Trim()}",
            Lines = lines,
        });

        request.Status = PriceRequestStatus.Awarded;
        request.AwardedSupplierId = supplierId;
        request.AwardReason = reason.Trim();
        request.AwardedAt = DateTime.Now;
        request.PurchaseOrderId = order.Id;
        await _requests.UpdateAsync(request);
        await _unitOfWork.SaveChangesAsync();
        return order;
    }

    public async Task CancelAsync(Guid id)
    {
        // The request is loaded without its children, since only the status changes here.
        var request = await _requests.GetAll().FirstOrDefaultAsync(r => r.Id == id)
            ?? throw new AppException("PriceRequestNotFound");
        // Draft and already cancelled requests can be cancelled. A cancelled request is no longer
        // Draft, so it can no longer be saved or awarded.
        if (request.Status == PriceRequestStatus.Awarded) throw new AppException("PriceRequestFrozen");
        request.Status = PriceRequestStatus.Cancelled;
        await _requests.UpdateAsync(request);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task DeleteAsync(Guid id)
    {
        // A missing id is a silent no-op. The request is loaded with its lines and offers before
        // it is deleted, and any status except Awarded may be deleted.
        var request = await Full().FirstOrDefaultAsync(r => r.Id == id);
        if (request is null) return;
        if (request.Status == PriceRequestStatus.Awarded) throw new AppException("PriceRequestFrozen");
        await _requests.DeleteAsync(request);
        await _unitOfWork.SaveChangesAsync();
    }
}
