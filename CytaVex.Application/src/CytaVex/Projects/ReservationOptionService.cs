/*
 * Manages reservation options that hold an apartment, premise or parking unit for a client until a
 * deposit is paid or a deadline passes. One policy row sets how many days an option lasts and how
 * the required deposit is worked out. The paid deposit is never stored: PaidAsync recomputes it
 * each time by summing income cashier entries on the unit made since the option was created.
 * RefreshAsync and ExpireDueAsync confirm options once that sum reaches the requirement, and
 * ExpireDueAsync expires the rest and frees their unit. Cancellation has two steps: CancelAsync
 * records the intended outcome and passes ApplyCancelDecisionAsync to the validation service as
 * the callback that refunds the deposit and frees the unit.
 */
using CytaVex.Rentals;
using Microsoft.EntityFrameworkCore;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Validations;

namespace CytaVex.Projects;

/// <summary>Politique + option : cycle de vie d'une option jusqu'à sa validation ou son expiration.</summary>
public class ReservationOptionService : AppServiceBase, IReservationOptionService
{
    /// <summary>
    /// Unit kind keys. Any string other than the local or parking key is handled as an apartment
    /// when choosing the cashier property type, the repository to free and the refund property.
    /// </summary>
    public const string ApartmentKind = "apartment";
    public const string LocalKind = "local", ParkingKind = "parking";

    private readonly IRepository<ReservationOption, Guid> _options;
    private readonly IRepository<ReservationPolicy, Guid> _policies;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IPartyInteractionAppService _interactions;
    private readonly IValidationService _validations;
    private readonly ICashierAppService _cashierAppService;
    private readonly ICashierNameAppService _cashierNames;
    private readonly IUnitOfWork _unitOfWork;

    public ReservationOptionService(
        IRepository<ReservationOption, Guid> options,
        IRepository<ReservationPolicy, Guid> policies,
        IRepository<Cashier, Guid> cashiers,
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IPartyInteractionAppService interactions,
        IValidationService validations,
        ICashierAppService cashierAppService,
        ICashierNameAppService cashierNames,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _options = options;
        _policies = policies;
        _cashiers = cashiers;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
        _interactions = interactions;
        _validations = validations;
        _cashierAppService = cashierAppService;
        _cashierNames = cashierNames;
        _unitOfWork = unitOfWork;
    }

    public async Task<ReservationPolicyDto> GetPolicyAsync()
    {
        // Reads the first policy row without any ordering. With no row, the caller gets a default
        // DTO, and OpenAsync then reads null deposits as zero.
        var policy = await _policies.GetAll().AsNoTracking().FirstOrDefaultAsync();
        return policy is null ? new ReservationPolicyDto()
            : new ReservationPolicyDto
            {
                OptionDays = policy.OptionDays,
                DepositPercent = policy.DepositPercent,
                DepositFixed = policy.DepositFixed
            };
    }

    public async Task<ReservationPolicyDto> SavePolicyAsync(ReservationPolicyDto input)
    {
        // OptionDays must be positive. Both deposit fields may be null, because the `is < 0`
        // patterns do not match null; a percent must lie between 0 and 100 and a fixed amount must
        // not be negative.
        if (input.OptionDays <= 0)
            throw new AppException("ReservationPolicyNeedsOptionDays");
        if (input.DepositPercent is < 0 or > 100 || input.DepositFixed is < 0)
            throw new AppException("ReservationPolicyDepositInvalid");

        // Loaded with tracking, so the assignments below are saved for both an existing row and a
        // newly inserted one. When there is no current company, CompanyId falls back to
        // Guid.Empty.
        var stored = await _policies.GetAll().FirstOrDefaultAsync();
        if (stored is null)
        {
            stored = new ReservationPolicy
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty
            };
            await _policies.InsertAsync(stored);
        }
        stored.OptionDays = input.OptionDays;
        stored.DepositPercent = input.DepositPercent;
        stored.DepositFixed = input.DepositFixed;
        await _unitOfWork.SaveChangesAsync();
        // Re-reads the row so the caller gets the stored values.
        return await GetPolicyAsync();
    }

    public async Task<ReservationOptionDto> OpenAsync(
        string unitKind, Guid unitId, Guid clientId, decimal unitPrice)
    {
        var policy = await GetPolicyAsync();
        // The requirement is the larger of the rounded percentage and the fixed amount, with null
        // read as 0. For example, a price of 250000 at 10% gives 25000.00, and a fixed amount of
        // 30000 makes the requirement 30000. Math.Round uses banker's rounding by default.
        var required = Math.Max(
            Math.Round(unitPrice * (policy.DepositPercent ?? 0m) / 100, 2),
            policy.DepositFixed ?? 0m);

        // Every still-active option on the same unit is cancelled, so only the new one stays
        // active. Confirmed options are left untouched. These changes are saved together with the
        // insert.
        var dangling = await _options.GetAll()
            .Where(o => o.UnitKind == unitKind && o.UnitId == unitId
                        && o.Status == ReservationOptionStatus.Active).ToListAsync();
        foreach (var o in dangling)
        {
            o.Status = ReservationOptionStatus.Cancelled;
            o.CancelledAt = DateTime.Now;
        }

        var option = new ReservationOption
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            UnitKind = unitKind,
            UnitId = unitId,
            ClientId = clientId,
            OptionUntil = DateTime.Today.AddDays(policy.OptionDays),
            DepositRequired = required
        };
        await _options.InsertAsync(option);
        await _unitOfWork.SaveChangesAsync();
        return await MapAsync(option);
    }

    public async Task<ReservationOptionDto?> GetAsync(Guid id)
    {
        var option = await _options.GetAll().AsNoTracking().FirstOrDefaultAsync(o => o.Id == id);
        return option is null ? null : await MapAsync(option);
    }

    public async Task<ReservationOptionDto?> GetForUnitAsync(string unitKind, Guid unitId)
    {
        // Latest option for the unit by CreationTime, whatever its status.
        var option = await _options.GetAll().AsNoTracking()
            .Where(o => o.UnitKind == unitKind && o.UnitId == unitId)
            .OrderByDescending(o => o.CreationTime).FirstOrDefaultAsync();
        return option is null ? null : await MapAsync(option);
    }

    /// <summary>
    /// Counts only Income entries that are not removed, on the same property type and id, created
    /// at or after the option. Payments made before the option opened do not count, and the entries
    /// are not filtered by client. A null sum is read as zero.
    /// </summary>
    private async Task<decimal> PaidAsync(ReservationOption option)
    {
        var propertyType = option.UnitKind switch
        {
            LocalKind => CashierPropertyType.Premise,
            ParkingKind => CashierPropertyType.Parking,
            _ => CashierPropertyType.Apartment
        };
        var total = await _cashiers.GetAll().AsNoTracking()
            .Where(c => c.PropertyType == propertyType && c.PropertyId == option.UnitId
                        && c.TransactionType == TransactionType.Income && !c.IsRemoved
                        && c.CreationTime >= option.CreationTime)
            .SumAsync(c => c.Amount);
        return total ?? 0m;
    }

    /// <summary>Confirme l'option dès que les arrhes sont constituées (appelé après chaque règlement).</summary>
    public async Task RefreshAsync(string unitKind, Guid unitId)
    {
        var option = await _options.GetAll()
            .Where(o => o.UnitKind == unitKind && o.UnitId == unitId && o.Status == ReservationOptionStatus.Active)
            .OrderByDescending(o => o.CreationTime).FirstOrDefaultAsync();
        if (option is null)
            return;

        var paid = await PaidAsync(option);
        // Needs a positive payment even when DepositRequired is zero. For example, with 30000
        // required, a paid total of 29999 leaves the option Active.
        if (paid <= 0m || paid < option.DepositRequired)
            return;

        option.Status = ReservationOptionStatus.Confirmed;
        option.ConfirmedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
        // The history note is posted after the save, so a failed note cannot undo the
        // confirmation.
        await PostAsync(option, "Réservation confirmée",
            $"Arrhes encaissées ({paid:N0}) — l'option ne peut plus expirer.");
    }

    public async Task CloseForSaleAsync(string unitKind, Guid unitId)
    {
        // Confirms the first active option found, without checking payments and without posting a
        // note.
        var option = await _options.GetAll().Where(o => o.UnitKind == unitKind && o.UnitId == unitId
                        && o.Status == ReservationOptionStatus.Active).FirstOrDefaultAsync();
        if (option is null)
            return;
        option.Status = ReservationOptionStatus.Confirmed;
        option.ConfirmedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Le lot change de propriétaire : option fermée sans remboursement —
    /// le lot n'est plus remis en vente, il quitte le stock.
    /// </summary>
    public async Task CloseForTransferAsync(string unitKind, Guid unitId)
    {
        // Cancels active and confirmed options alike. It neither creates a refund entry nor calls
        // FreeUnitAsync, so the unit's status is left as it is.
        var options = await _options.GetAll()
            .Where(o => o.UnitKind == unitKind && o.UnitId == unitId
                        && (o.Status == ReservationOptionStatus.Active
                            || o.Status == ReservationOptionStatus.Confirmed))
            .ToListAsync();
        foreach (var option in options)
        {
            option.Status = ReservationOptionStatus.Cancelled;
            option.CancelledAt = DateTime.Now;
            option.CancelReason = "Transfert de lot";
        }
        if (options.Count > 0)
            await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>Expire les options échues faute d'arrhes et libère leurs lots. Retourne le nombre libéré.</summary>
    public async Task<int> ExpireDueAsync(DateTime? now = null)
    {
        // Reduced to a date so the comparison with OptionUntil ignores the time of day. The
        // optional argument lets the caller choose the reference day.
        var today = (now ?? DateTime.Now).Date;
        var due = await _options.GetAll().Where(o => o.Status == ReservationOptionStatus.Active
                                                     && o.OptionUntil < today).ToListAsync();
        var freed = 0;
        foreach (var option in due)
        {
            var paid = await PaidAsync(option);
            // An option whose deposit arrived before it became due is confirmed here rather than
            // expired, and it is not counted in the returned total.
            if (paid > 0m && paid >= option.DepositRequired)
            {
                option.Status = ReservationOptionStatus.Confirmed;
                option.ConfirmedAt = DateTime.Now;
                continue;
            }

            option.Status = ReservationOptionStatus.Expired;
            option.ExpiredAt = DateTime.Now;
            // Only a unit still marked Reserved goes back to Available.
            await FreeUnitAsync(option);
            // The note is posted before the batch save below; PostAsync swallows its own failures,
            // so the loop keeps going.
            await PostAsync(option, "Option expirée",
                $"Aucune arrhe encaissée avant le {option.OptionUntil:dd/MM/yyyy} — le lot repart en vente.");
            freed++;
        }

        // One save covers every confirmation, expiry and freed unit in the batch.
        if (due.Count > 0)
            await _unitOfWork.SaveChangesAsync();
        return freed;
    }

    public async Task<int> CountRecentlyExpiredAsync(int days = 7)
    {
        // The window is counted from the current time, not from midnight. With days = 7, an option
        // counts if ExpiredAt falls within the last 7 × 24 hours.
        var since = DateTime.Now.AddDays(-days);
        return await _options.GetAll().AsNoTracking()
            .Where(o => o.Status == ReservationOptionStatus.Expired && o.ExpiredAt >= since).CountAsync();
    }

    public async Task<ReservationCancelResultDto> CancelAsync(
        string unitKind, Guid unitId, bool withholdDeposit, string reason)
    {
        // Targets the most recent active or confirmed option on the unit and throws if there is
        // none.
        var option = await _options.GetAll()
            .Where(o => o.UnitKind == unitKind && o.UnitId == unitId
                        && (o.Status == ReservationOptionStatus.Active
                            || o.Status == ReservationOptionStatus.Confirmed))
            .OrderByDescending(o => o.CreationTime).FirstOrDefaultAsync()
            ?? throw new AppException("ReservationOptionNotFound");
        if (withholdDeposit && string.IsNullOrWhiteSpace(reason))
            throw new AppException("ReservationWithholdNeedsReason");

        // The outcome and reason are saved before submission because ApplyCancelDecisionAsync
        // reloads the option by id and reads CancelOutcome from the database. Status is not
        // changed yet.
        option.CancelOutcome = withholdDeposit ? DepositOutcome.Withheld : DepositOutcome.Refunded;
        option.CancelReason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        await _unitOfWork.SaveChangesAsync();

        // This amount is what the validation step is shown; ApplyCancelDecisionAsync computes the
        // paid sum again when it runs.
        var deposit = await PaidAsync(option);

        // Remboursement : sortie de caisse, soumise au workflow de validation.
        var outcome = await _validations.SubmitOrExecuteAsync(
            ValidationActType.OptionCancellation, deposit,
            $"Annulation de réservation — arrhes {deposit:N0} {(withholdDeposit ? "retenues" : "remboursées")}",
            option.Id,
            () => ApplyCancelDecisionAsync(option.Id, approved: true));
        // Executed reports whether the validation service ran the callback immediately.
        return new ReservationCancelResultDto { Executed = outcome.Executed };
    }

    /// <summary>
    /// Applique l'annulation quand elle est validée : libère le lot, crée la sortie de caisse
    /// de remboursement.
    /// </summary>
    public async Task ApplyCancelDecisionAsync(Guid optionId, bool approved)
    {
        // Options already cancelled or expired are ignored, so a repeated decision does nothing.
        var option = await _options.GetAll().FirstOrDefaultAsync(o => o.Id == optionId);
        if (option is null || option.Status is ReservationOptionStatus.Cancelled
                          or ReservationOptionStatus.Expired)
            return;

        // A rejection clears the pending outcome and reason and leaves the option in its previous
        // status.
        if (!approved)
        {
            option.CancelOutcome = null;
            option.CancelReason = null;
            await _unitOfWork.SaveChangesAsync();
            return;
        }

        // Read before the status change and the refund entry. The refund is an Outcome entry, so
        // PaidAsync, which sums Income entries only, would not count it.
        var paid = await PaidAsync(option);
        option.Status = ReservationOptionStatus.Cancelled;
        option.CancelledAt = DateTime.Now;

        // A refund entry is made only for a refunded outcome with something actually paid.
        // Withheld deposits produce no cashier entry.
        if (option.CancelOutcome == DepositOutcome.Refunded && paid > 0m)
        {
            var propertyType = option.UnitKind switch
            {
                LocalKind => CashierPropertyType.Premise,
                ParkingKind => CashierPropertyType.Parking,
                _ => CashierPropertyType.Apartment
            };
            var refund = await _cashierAppService.CreateAsync(new CreateCashierDto
            {
                Date = DateTime.Now,
                Amount = paid,
                CashierType = CytaVex.Cashiers.CashierType.Output,
                EntityType = CashierEntityType.Client,
                EntityId = option.ClientId,
                PropertyType = propertyType,
                PropertyId = option.UnitId,
                TransactionType = TransactionType.Outcome,
                Comment = "Annulation de réservation — arrhes remboursées",
                CashierNameId = await _cashierNames.GetDefaultCashierName()
            });
            // The refund id is stored only when CreateAsync returns an entry.
            option.RefundCashierId = refund?.Id;
        }

        // The unit is freed first, then one save covers the status, the refund id and the unit.
        await FreeUnitAsync(option);
        await _unitOfWork.SaveChangesAsync();
        await PostAsync(option, "Réservation annulée",
            option.CancelOutcome == DepositOutcome.Withheld
                ? $"Arrhes retenues ({paid:N0}) — {option.CancelReason}"
                : paid > 0m ? $"Arrhes remboursées ({paid:N0}) par la caisse." : "Aucune arrhe n'avait été encaissée.");
    }

    private async Task FreeUnitAsync(ReservationOption option)
    {
        // Picks the repository from the unit kind. Units in any status other than Reserved are
        // left untouched. Nothing is saved here; the caller saves.
        switch (option.UnitKind)
        {
            case LocalKind:
                var premise = await _premises.GetAll().FirstOrDefaultAsync(p => p.Id == option.UnitId);
                if (premise is not null && premise.Status == Status.Reserved)
                {
                    premise.Status = Status.Available;
                    premise.ClientId = null;
                }
                break;
            case ParkingKind:
                var parking = await _parkings.GetAll().FirstOrDefaultAsync(p => p.Id == option.UnitId);
                if (parking is not null && parking.Status == Status.Reserved)
                {
                    parking.Status = Status.Available;
                    parking.ClientId = null;
                }
                break;
            default:
                var apartment = await _apartments.GetAll().FirstOrDefaultAsync(a => a.Id == option.UnitId);
                if (apartment is not null && apartment.Status == Status.Reserved)
                {
                    apartment.Status = Status.Available;
                    apartment.ClientId = null;
                }
                break;
        }
    }

    private async Task PostAsync(ReservationOption option, string title, string detail)
    {
        try
        {
            // Every note is logged against the Apartment subject type with the unit id, whatever
            // the unit kind. Exceptions are swallowed, so a failed note never stops the caller.
            await _interactions.LogSubjectEventAsync(
                ActivitySubjectType.Apartment, option.UnitId, title, detail);
        }
        catch
        {
            // sans gravité
        }
    }

    /// <summary>
    /// DepositPaid is computed live through PaidAsync, which costs one sum query for each mapped
    /// option.
    /// </summary>
    private async Task<ReservationOptionDto> MapAsync(ReservationOption option) => new()
    {
        Id = option.Id,
        UnitKind = option.UnitKind,
        UnitId = option.UnitId,
        ClientId = option.ClientId,
        OptionUntil = option.OptionUntil,
        DepositRequired = option.DepositRequired,
        DepositPaid = await PaidAsync(option),
        Status = option.Status,
        ConfirmedAt = option.ConfirmedAt,
        ExpiredAt = option.ExpiredAt,
        CancelOutcome = option.CancelOutcome,
        CancelReason = option.CancelReason
    };
}
