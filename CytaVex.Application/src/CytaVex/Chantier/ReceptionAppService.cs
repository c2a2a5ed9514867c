/*
 * Manages the reception records (procès-verbaux) of a carrier: listing them, editing drafts,
 * keeping the company's warranty policy, and signing. For a final reception, SignAsync requires a
 * signed provisional reception of the same scope dated at least MinGapMonths earlier. If reserves
 * are still open, it puts the reception in PendingApproval, and ApplySignDecisionAsync settles it
 * later. Both signing paths end in SealAsync. SealAsync sets the warranty dates, writes the
 * rendered act as an HTML file under ArchiveDirectory, and, for an unscoped final reception, asks
 * the work-situation service to release retentions on the carrier's purchase orders. Signed
 * receptions are not edited or deleted; RectifyAsync adds a new linked reception instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CytaVex.Carriers;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Print.Documents;
using CytaVex.Purchases;
using CytaVex.Sav;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>
/// Implémentation du service métier <see cref="IReceptionAppService"/>
/// pour CytaVex.
/// </summary>
public class ReceptionAppService : AppServiceBase, IReceptionAppService
{
    private readonly IRepository<Reception, Guid> _receptions;
    private readonly IRepository<ReceptionPolicy, Guid> _policies;
    private readonly IRepository<Reserve, Guid> _reserves;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    /// <summary>
    /// Used only by SealAsync, which passes it the carrier's order ids so their retentions can be
    /// released.
    /// </summary>
    private readonly IWorkSituationAppService _situations;
    /// <summary>
    /// Supplies numbers from the "REC" sequence, both for new drafts and for rectifications.
    /// </summary>
    private readonly INumberSequenceService _numbers;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Turns the ReceptionAct model into the HTML that SealAsync writes to the archive.
    /// </summary>
    private readonly IDocumentRenderer _renderer;

    public ReceptionAppService(
        IRepository<Reception, Guid> receptions,
        IRepository<ReceptionPolicy, Guid> policies,
        IRepository<Reserve, Guid> reserves,
        IRepository<PurchaseOrder, Guid> orders,
        IWorkSituationAppService situations,
        INumberSequenceService numbers,
        IUnitOfWork unitOfWork,
        IDocumentRenderer renderer,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _receptions = receptions;
        _policies = policies;
        _reserves = reserves;
        _orders = orders;
        _situations = situations;
        _numbers = numbers;
        _unitOfWork = unitOfWork;
        _renderer = renderer;
    }

    /// <summary>Dossier d'archive des procès-verbaux signés.</summary>
    public static string ArchiveDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData),
        "CytaVex", "receptions");

    /// <summary>
    /// Returns every reception of one carrier, newest date first and, for the same date, highest
    /// number first. The rows are read without tracking and only mapped to DTOs.
    /// </summary>
    public async Task<List<ReceptionDto>> GetAsync(CarrierRef carrier)
    {
        string kind = carrier.Kind;
        Guid id = carrier.Id;
        var rows = await _receptions.GetAll()
            .AsNoTracking()
            .Where(reception => reception.CarrierType == kind
                && reception.CarrierId == id)
            .OrderByDescending(reception => reception.Date)
            .ThenByDescending(reception => reception.Number)
            .ToListAsync();
        return rows.Select(reception => Map(reception)).ToList();
    }

    /// <summary>
    /// Enregistre un procès-verbal.
    /// </summary>
    public async Task<ReceptionDto> SaveDraftAsync(SaveReceptionDto input)
    {
        // A draft must name a carrier. This is checked even when an existing reception is edited,
        // although the carrier is applied only when a reception is created.
        if (!input.Carrier.HasValue)
            throw new AppException("ReceptionNeedsCarrier");
        // An empty id means a new reception. An id that matches nothing also yields null, so it
        // creates a new record with a fresh id rather than failing.
        Reception? reception = input.Id == Guid.Empty
            ? null
            : await _receptions.FirstOrDefaultAsync(
                candidate => candidate.Id == input.Id);
        ConcurrencyArming.ArmFor(_receptions, reception, input);
        // Only drafts can be edited: a signed or pending-approval reception is refused before any
        // field is touched.
        if (reception is { Status: not ReceptionStatus.Draft })
            throw new AppException("ReceptionSignedIsImmutable");

        if (reception is null)
        {
            // A new reception takes the next "REC" number and is inserted here; the fields set
            // below are saved by the SaveChangesAsync call at the end.
            reception = new Reception
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                Number = await _numbers.NextAsync("REC")
            };
            // The carrier is set only on creation, so later saves keep the first carrier whatever
            // the input holds.
            reception.SetCarrier(input.Carrier);
            await _receptions.InsertAsync(reception);
        }

        reception.Kind = input.Kind;
        // A blank scope is stored as null, which signing treats as the contractor's whole works;
        // any other scope is trimmed.
        reception.Scope = string.IsNullOrWhiteSpace(input.Scope)
            ? null
            : input.Scope.Trim();
        // Only the calendar day is kept, so the warranty end dates computed at signing fall on
        // whole days.
        reception.Date = input.Date.Date;
        reception.PvId = input.PvId;
        await _unitOfWork.SaveChangesAsync();
        return Map(reception);
    }

    /// <summary>
    /// Lit la politique des garanties légales de l'entreprise.
    /// </summary>
    public async Task<ReceptionPolicyDto> GetPolicyAsync()
    {
        // Reads the first stored policy row. When there is none, a default DTO is returned, so
        // callers such as SignAsync always get a policy.
        ReceptionPolicy? policy = await _policies.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync();
        return policy is null
            ? new ReceptionPolicyDto()
            : new ReceptionPolicyDto
            {
                ParfaitAchevementMonths = policy.ParfaitAchevementMonths,
                BonFonctionnementMonths = policy.BonFonctionnementMonths,
                DecennaleYears = policy.DecennaleYears,
                MinGapMonths = policy.MinGapMonths,
                RetentionReleaseMonths = policy.RetentionReleaseMonths
            };
    }

    /// <summary>
    /// Enregistre la politique des garanties légales de l'entreprise.
    /// </summary>
    public async Task<ReceptionPolicyDto> SavePolicyAsync(
        ReceptionPolicyDto input)
    {
        // The three warranty durations must be at least 1, while the minimum gap may be 0.
        // RetentionReleaseMonths is stored without a range check.
        if (input.ParfaitAchevementMonths <= 0
            || input.BonFonctionnementMonths <= 0
            || input.DecennaleYears <= 0
            || input.MinGapMonths < 0)
        {
            throw new AppException("ReceptionPolicyNeedsPositiveDurations");
        }

        // The policy is kept as a single row: the first row found is updated, and a new one is
        // inserted only when none exists.
        ReceptionPolicy? stored = await _policies.GetAll().FirstOrDefaultAsync();
        if (stored is null)
        {
            stored = new ReceptionPolicy
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty
            };
            await _policies.InsertAsync(stored);
        }

        stored.ParfaitAchevementMonths = input.ParfaitAchevementMonths;
        stored.BonFonctionnementMonths = input.BonFonctionnementMonths;
        stored.DecennaleYears = input.DecennaleYears;
        stored.MinGapMonths = input.MinGapMonths;
        stored.RetentionReleaseMonths = input.RetentionReleaseMonths;
        await _unitOfWork.SaveChangesAsync();
        // Returns the values as read back through GetPolicyAsync.
        return await GetPolicyAsync();
    }

    /// <summary>
    /// Signe un procès-verbal : fige les garanties, archive l'acte et
    /// libère les retenues d'une réception finale.
    /// </summary>
    public async Task<ReceptionDto> SignAsync(
        Guid id, ReceptionPolicyDto? policy = null)
    {
        Reception reception = await LoadAsync(id);
        // A policy passed by the caller applies to this signature only; otherwise the stored
        // policy is used.
        policy ??= await GetPolicyAsync();
        if (reception.Status == ReceptionStatus.Signed)
            throw new AppException("ReceptionSignedIsImmutable");

        if (reception.Kind == ReceptionKind.Final)
        {
            // A final reception needs a signed provisional reception with the same carrier and the
            // same normalized scope.
            Reception? provisional = await ProvisionalOfAsync(reception);
            if (provisional is null)
                throw new AppException("ReceptionFinalNeedsProvisional");
            // Example: with MinGapMonths 12, the provisional date plus 12 months must not be later
            // than the final date. A final dated exactly twelve months after the provisional
            // passes; one a day earlier is refused. With 0, both may share a date.
            if (provisional.Date.AddMonths(policy.MinGapMonths)
                > reception.Date)
            {
                throw new AppException("ReceptionFinalTooEarly");
            }

            // Open reserves send a final reception to approval instead of blocking it. Only the
            // status change is saved: nothing is archived or released until ApplySignDecisionAsync
            // approves it.
            if (await OpenReserveCountAsync(reception) > 0)
            {
                reception.Status = ReceptionStatus.PendingApproval;
                await _unitOfWork.SaveChangesAsync();
                return Map(reception);
            }
        }

        // Provisional receptions, and final receptions that passed the checks above, are sealed at
        // once.
        return await SealAsync(reception, policy);
    }

    /// <summary>
    /// Settles a reception held in PendingApproval; a reception in any other status is refused.
    /// </summary>
    public async Task<ReceptionDto> ApplySignDecisionAsync(
        Guid id, bool approved, string? reason = null,
        ReceptionPolicyDto? policy = null)
    {
        Reception reception = await LoadAsync(id);
        if (reception.Status != ReceptionStatus.PendingApproval)
            throw new AppException("ReceptionNotPending");
        // A rejection returns the reception to Draft, so it can be edited and signed again. The
        // reason is not used in this case.
        if (!approved)
        {
            reception.Status = ReceptionStatus.Draft;
            await _unitOfWork.SaveChangesAsync();
            return Map(reception);
        }

        // An approval needs a non-blank reason. It is trimmed and stored, and the act prints it in
        // place of the default no-open-reserve reason.
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("ReceptionApprovalNeedsReason");
        reception.ApprovalReason = reason.Trim();
        return await SealAsync(reception, policy ?? await GetPolicyAsync());
    }

    /// <summary>
    /// A signed act is never changed. A correction is a new reception copying the carrier, kind,
    /// scope, date and PvId, with RectifiesId pointing at the original, which stays as it is.
    /// Status, warranty dates and archive path are not copied, and the act printed for the new
    /// reception is marked as rectifying.
    /// </summary>
    public async Task<ReceptionDto> RectifyAsync(Guid id)
    {
        Reception reception = await LoadAsync(id);
        if (reception.Status != ReceptionStatus.Signed)
            throw new AppException("ReceptionRectifyNeedsSigned");
        var rectificative = new Reception
        {
            Id = Guid.NewGuid(),
            CompanyId = reception.CompanyId,
            Number = await _numbers.NextAsync("REC"),
            CarrierType = reception.CarrierType,
            CarrierId = reception.CarrierId,
            Kind = reception.Kind,
            Scope = reception.Scope,
            Date = reception.Date,
            PvId = reception.PvId,
            RectifiesId = reception.Id
        };
        await _receptions.InsertAsync(rectificative);
        await _unitOfWork.SaveChangesAsync();
        return Map(rectificative);
    }

    /// <summary>
    /// Supprime un procès-verbal en brouillon ; un acte signé ne s'efface
    /// pas.
    /// </summary>
    public async Task DeleteDraftAsync(Guid id)
    {
        // Only drafts are deleted; pending and signed receptions raise the same immutability
        // error.
        Reception reception = await LoadAsync(id);
        if (reception.Status != ReceptionStatus.Draft)
            throw new AppException("ReceptionSignedIsImmutable");
        await _receptions.DeleteAsync(reception);
        await _unitOfWork.SaveChangesAsync();
    }

    private async Task<ReceptionDto> SealAsync(
        Reception reception, ReceptionPolicyDto policy)
    {
        // SignedAt is stamped in local time.
        reception.Status = ReceptionStatus.Signed;
        reception.SignedAt = DateTime.Now;
        // Warranty dates are set only for a provisional reception and count from its reception
        // date, not from the signing time. Example: with 12 and 24 months and 10 years, they end
        // one, two and ten years after that date. A final reception gets none here, and Warranty
        // prints an unset date as empty text.
        if (reception.Kind == ReceptionKind.Provisional)
        {
            reception.WarrantyParfaitAchevementUntil = reception.Date
                .AddMonths(policy.ParfaitAchevementMonths);
            reception.WarrantyBonFonctionnementUntil = reception.Date
                .AddMonths(policy.BonFonctionnementMonths);
            reception.WarrantyDecennaleUntil = reception.Date
                .AddYears(policy.DecennaleYears);
        }

        // The archive folder is created on demand. The file is named after the reception number,
        // so a later write under the same number replaces it, and it is written as UTF-8 without a
        // byte-order mark.
        Directory.CreateDirectory(ArchiveDirectory);
        string archive = Path.Combine(
            ArchiveDirectory, reception.Number + ".html");
        await File.WriteAllTextAsync(
            archive, await BuildActHtmlAsync(reception), new UTF8Encoding(false));
        reception.ArchivePath = archive;

        int released = 0;
        // Only a final reception with no scope, meaning one covering the whole works, releases
        // retentions; a scoped final reception reports 0.
        if (reception.Kind == ReceptionKind.Final
            && string.IsNullOrWhiteSpace(reception.Scope))
        {
            string kind = reception.CarrierType;
            Guid? carrierId = reception.CarrierId;
            // Only the carrier's orders in Confirmed, DeliveryScheduled or Cancelled status are
            // passed on. The count the situation service returns becomes ReleasedOrderCount.
            var orders = await _orders.GetAll()
                .AsNoTracking()
                .Where(order => order.CarrierType == kind
                    && order.CarrierId == carrierId)
                .Where(order => order.Status == PurchaseOrderStatus.Confirmed
                    || order.Status == PurchaseOrderStatus.DeliveryScheduled
                    || order.Status == PurchaseOrderStatus.Cancelled)
                .Select(order => order.Id)
                .ToListAsync();
            released = await _situations.RegisterFinalAcceptanceAsync(
                orders, reception.Date, policy.RetentionReleaseMonths);
        }

        // One save stores the status, the warranty dates, the archive path and any approval reason
        // set by the caller.
        await _unitOfWork.SaveChangesAsync();
        return Map(reception, released);
    }

    /// <summary>
    /// Provisional receptions are filtered by carrier in the query and by normalized scope in
    /// memory. When several match, the one with the latest date is chosen.
    /// </summary>
    private async Task<Reception?> ProvisionalOfAsync(Reception final)
    {
        string kind = final.CarrierType;
        Guid? carrierId = final.CarrierId;
        var provisionals = await _receptions.GetAll()
            .AsNoTracking()
            .Where(reception => reception.CarrierType == kind
                && reception.CarrierId == carrierId)
            .Where(reception => reception.Kind == ReceptionKind.Provisional
                && reception.Status == ReceptionStatus.Signed)
            .ToListAsync();
        // Null, blank, padded and differently cased scopes compare equal after Normalize; for
        // example " Lot A" matches "lot a".
        string scope = Normalize(final.Scope);
        return provisionals
            .Where(reception => Normalize(reception.Scope) == scope)
            .OrderByDescending(reception => reception.Date)
            .FirstOrDefault();
    }

    /// <summary>
    /// Counts reserves whose ProjectId equals the reception's carrier id and whose status is Open
    /// or Withdrawn. Any count above zero sends a final signing to approval.
    /// </summary>
    private async Task<int> OpenReserveCountAsync(Reception reception)
    {
        Guid? carrierId = reception.CarrierId;
        return await _reserves.GetAll()
            .AsNoTracking()
            .Where(reserve => reserve.ProjectId == carrierId)
            .CountAsync(reserve =>
                reserve.Status == ReserveStatus.Open
                || reserve.Status == ReserveStatus.Withdrawn);
    }

    private static string Normalize(string? scope)
        => (scope ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Produit l'acte signé.
    /// </summary>
    private async Task<string> BuildActHtmlAsync(Reception reception)
    {
        // A blank scope prints the generic contractor-works label, and any kind other than Final
        // prints as provisional. A final reception with no stored reason prints the NoOpenReserve
        // reason, since it was sealed without approval.
        var model = new ReceptionAct
        {
            Number = reception.Number,
            IsProvisional = reception.Kind != ReceptionKind.Final,
            KindKey = reception.Kind.ToString(),
            Scope = string.IsNullOrWhiteSpace(reception.Scope)
                ? "Ouvrages de l'entrepreneur"
                : reception.Scope,
            Date = CytaVex.Formatting.FrenchTypography.LongDate(reception.Date),
            IsRectifying = reception.RectifiesId != null,
            ApprovalReason = reception.Kind == ReceptionKind.Final
                ? reception.ApprovalReason ?? ReceptionApprovalReasons.NoOpenReserve
                : null,
            ParfaitAchevementUntil = Warranty(reception.WarrantyParfaitAchevementUntil),
            BonFonctionnementUntil = Warranty(reception.WarrantyBonFonctionnementUntil),
            DecennaleUntil = Warranty(reception.WarrantyDecennaleUntil)
        };
        // The reception number is given to the renderer as the document name, and only the HTML of
        // the result is kept.
        return (await _renderer.RenderAsync(
            DocumentKeys.ReceptionAct, model, CytaVex.Enums.Language.Fr,
            reception.Number)).Html;
    }

    /// <summary>A warranty end date as printed; empty when the warranty has not started.</summary>
    private static string Warranty(DateTime? until) =>
        until is { } date ? CytaVex.Formatting.FrenchTypography.ShortDate(date) : string.Empty;

    /// <summary>
    /// Used by every id-based operation; an unknown id throws ReceptionNotFound.
    /// </summary>
    private async Task<Reception> LoadAsync(Guid id)
    {
        return await _receptions.FirstOrDefaultAsync(
            reception => reception.Id == id)
            ?? throw new AppException("ReceptionNotFound");
    }

    /// <summary>
    /// released defaults to 0, so only SealAsync can report released orders.
    /// </summary>
    private static ReceptionDto Map(Reception reception, int released = 0)
        => new()
        {
            Id = reception.Id,
            RowVersion = reception.RowVersion,
            Number = reception.Number,
            Carrier = reception.Carrier,
            Kind = reception.Kind,
            Scope = reception.Scope,
            Date = reception.Date,
            PvId = reception.PvId,
            Status = reception.Status,
            SignedAt = reception.SignedAt,
            ApprovalReason = reception.ApprovalReason,
            RectifiesId = reception.RectifiesId,
            WarrantyParfaitAchevementUntil =
                reception.WarrantyParfaitAchevementUntil,
            WarrantyBonFonctionnementUntil =
                reception.WarrantyBonFonctionnementUntil,
            WarrantyDecennaleUntil = reception.WarrantyDecennaleUntil,
            ArchivePath = reception.ArchivePath,
            IsSigned = reception.IsSigned,
            ReleasedOrderCount = released
        };
}
