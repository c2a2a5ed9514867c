using CytaVex.Cashiers.Dtos;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects;
using CytaVex.Projects.Units;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Cashiers;

/// <summary>
/// Encaissement guichet — the single path that mints a receipt and lands its
/// generated schedule line.
///
/// A unit receipt is still created through <c>CashierAppService.CreateAsync</c>;
/// what makes it a guichet receipt is <b>which door it came through</b>. This
/// service reads the unit the receipt is charged to, passes that unit's project
/// on, and then reconciles the receipt's schedule line against the unit.
/// </summary>
public class CounterPaymentService : AppServiceBase, ICounterPaymentService
{
    private readonly ICashierAppService _cashiers;
    private readonly IRepository<Cashier, Guid> _receipts;
    private readonly IRepository<ScheduleApartment, Guid> _apartmentSchedules;
    private readonly IRepository<SchedulePremise, Guid> _premiseSchedules;
    private readonly IRepository<ScheduleParking, Guid> _parkingSchedules;
    private readonly IUnitLookupService _units;
    private readonly IReservationOptionService _reservationOptions;
    private readonly IUnitOfWork _unitOfWork;

    public CounterPaymentService(
        ICashierAppService cashiers,
        IRepository<Cashier, Guid> receipts,
        IRepository<ScheduleApartment, Guid> apartmentSchedules,
        IRepository<SchedulePremise, Guid> premiseSchedules,
        IRepository<ScheduleParking, Guid> parkingSchedules,
        IUnitLookupService units,
        IReservationOptionService reservationOptions,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _cashiers = cashiers;
        _receipts = receipts;
        _apartmentSchedules = apartmentSchedules;
        _premiseSchedules = premiseSchedules;
        _parkingSchedules = parkingSchedules;
        _units = units;
        _reservationOptions = reservationOptions;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Entry point for a desk payment. The unit is read before the receipt is created, because the
    /// receipt's project is taken from that unit. A null unit means the receipt is not charged to
    /// an apartment, parking or premise.
    /// </summary>
    public async Task<GetCashierDto> CollectAsync(CreateCashierDto input)
    {
        UnitSummaryDto? unit = await ChargedUnitAsync(input.PropertyType, input.PropertyId);

        // A unit's project is reached from the unit, not from the screen: the
        // form never shows a project field, and handing the receipt an empty
        // one is what stranded a payment into a project the cashier's project
        // filter could not match. A carrier is taken as the promotion the
        // client chose; otherwise the unit's own project is the promotion.
        input.ProjectId = PromotionOf(unit, input.Carrier, input.ProjectId);

        // The receipt is created through the cashier service. Nothing here creates it a second
        // way, so the line below only reconciles a receipt that already exists.
        GetCashierDto created = await _cashiers.CreateAsync(input);

        // Only a unit receipt has a line to file. A receipt with no unit skips the whole
        // reconcile, including the reservation refresh.
        if (unit != null)
        {
            await AttachAsync(created.Id);
        }

        return created;
    }

    /// <summary>
    /// Unlike CollectAsync, this always reconciles, even when no unit is charged. A receipt moved
    /// off its unit then has its old line dropped, because the target comes back null.
    /// </summary>
    public async Task RecollectAsync(EditCashierDto input)
    {
        // The same promotion as the receipt, or the recapture and the edit
        // would put the two in different places.
        UnitSummaryDto? unit = await ChargedUnitAsync(input.PropertyType, input.PropertyId);
        // Uses the same rule as CollectAsync, so an edit cannot move the receipt into a different
        // project from the one it was created under.
        input.ProjectId = PromotionOf(unit, input.Carrier, input.ProjectId);

        await _cashiers.UpdateAsync(input);

        await AttachAsync(input.Id);
    }

    /// <summary>
    /// Returns the current project when there is no unit or when a carrier is given. Only a unit
    /// with no carrier replaces it with the unit's project.
    /// </summary>
    private static Guid? PromotionOf(UnitSummaryDto? unit, CarrierRef? carrier, Guid? current)
    {
        if (unit == null || carrier != null)
        {
            return current;
        }

        return unit.ProjectId;
    }

    /// <summary>
    /// Reconcile the receipt to the unit it is charged against: its one generated
    /// line is placed into that unit's schedule, and any other line it left in a
    /// different unit's is dropped.
    ///
    /// <para>
    /// <b>Idempotent.</b> Both <c>CollectAsync</c> and <c>RecollectAsync</c> call
    /// this, and a second pass over the same receipt changes nothing further:
    ///
    /// <list type="bullet">
    /// <item><description>a generated line already filed under the target is
    ///   restamped with the current share, payment type and client;</description></item>
    /// <item><description>when the receipt has an agent's line, nothing is removed
    ///   or restamped — the agent's line is the agent's;</description></item>
    /// <item><description>a generated line anywhere else is dropped, and a new one
    ///   is filed under the target.</description></item>
    /// </list>
    /// </para>
    ///
    /// <para>
    /// Dropping the line left in the old unit, rather than leaving it in place, is
    /// what moves the progress: the screens read progress and buyer per unit, so a
    /// second line in the old unit kept it paying.
    /// </para>
    /// </summary>
    private async Task AttachAsync(Guid cashierId)
    {
        // Read without tracking, so the receipt is never modified here. Only the schedule rows,
        // which are tracked, are saved.
        Cashier? receipt = await _receipts.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(row => row.Id == cashierId);

        // An unknown id does nothing: no lines are removed and no status is refreshed.
        if (receipt == null)
        {
            return;
        }

        List<ScheduleLine> existing = await LinesOfAsync(cashierId);

        // Only generated lines are the desk's to move. An agent's line is the
        // agent's, and its Affectation updates when the agent's own receipt is
        // re-attached. Reading capacity off it here is what stranded GUICHET-0015:
        // the agent's 100% line was counted against the desk's unit, so nothing
        // ever filed the desk's line anywhere.
        if (existing.Any(line => line.Origin == ScheduleOrigin.Agent))
        {
            return;
        }

        // A null target means every line this receipt has gets dropped by the loop below. That
        // covers a removed receipt, an outflow, a non-client entity, or no unit.
        ChargedUnit? target = await TargetAsync(receipt);

        // Drops lines from every unit kind, not only the target's kind, so a receipt that moved
        // from a parking to an apartment loses its parking line.
        foreach (ScheduleLine line in existing.Where(line => !line.Is(target)))
        {
            await DeleteAsync(line);
        }

        // Inserts only when no existing line is on the target, which keeps a second pass from
        // adding a duplicate.
        if (target != null && existing.All(line => !line.Is(target)))
        {
            await InsertAsync(receipt, target);
        }
        else if (target != null)
        {
            // Updates the first matching line only. Any further duplicates on the target are
            // neither updated nor removed.
            await ResetShareAsync(existing.First(line => line.Is(target)), receipt, target);
        }

        // A single save covers the deletes and the insert or update, so they commit together
        // before the status refresh runs.
        await _unitOfWork.SaveChangesAsync();

        // The transition the Itérations rel review asked for: "toute création de
        // paiement depuis un espace dédié ... doit obligatoirement basculer le
        // statut E.O → Vendu". Refreshing at the only place a payment can land
        // means no creation path can forget it, and every later pass is a no-op
        // because the option is no longer in Signee.
        if (target == null)
        {
            return;
        }

        // Any exception from the refresh is swallowed. The schedule changes are already saved, so
        // a later pass over the receipt runs the refresh again.
        try
        {
            await _reservationOptions.RefreshAsync(target.OptionKind, target.Unit.Id);
        }
        catch (Exception)
        {
            // The receipt is already minted; a pass that fails here is retried by
            // the next one. Failing the whole collection for it would lose the
            // guichet's deposit over a state bump.
        }
    }

    /// <summary>
    /// The unit this receipt is charged against, or none.
    ///
    /// A deleted receipt has none either — its schedule line goes, which is what
    /// returns the unit's progress and lifts the block, without this service
    /// having to know a delete is underway.
    /// </summary>
    private async Task<ChargedUnit?> TargetAsync(Cashier receipt)
    {
        // A removed receipt is handled before the direction check, so its line goes even when it
        // is an inflow to a client.
        if (receipt.IsRemoved)
        {
            return null;
        }

        // Money into the unit, and a named one. An outflow shares a client type,
        // so the type alone is what decides whether a line belongs.
        if (receipt.TransactionType != TransactionType.Inflow
            || receipt.EntityType != CashierEntityType.Client
            || receipt.EntityId == null)
        {
            return null;
        }

        // Unit lookup uses the persisted receipt's fields, not the input, so the receipt as saved
        // decides the target.
        UnitSummaryDto? unit = await ChargedUnitAsync(receipt.PropertyType, receipt.PropertyId);

        return unit == null ? null : new ChargedUnit(unit, receipt.EntityId.Value);
    }

    private async Task<UnitSummaryDto?> ChargedUnitAsync(CashierPropertyType? kind, Guid? id)
    {
        // Any other property type, or a missing id, counts as no unit. The lookup is never called
        // for those.
        if (kind is not (CashierPropertyType.Apartment
                       or CashierPropertyType.Parking
                       or CashierPropertyType.Premise) || id == null)
        {
            return null;
        }

        return await _units.GetAsync(kind.Value, id.Value);
    }

    /// <summary>
    /// Collects this receipt's lines from all three schedule tables into one list. The rows are
    /// tracked so they can be deleted or updated in place.
    /// </summary>
    private async Task<List<ScheduleLine>> LinesOfAsync(Guid cashierId)
    {
        var lines = new List<ScheduleLine>();

        foreach (ScheduleApartment row in await _apartmentSchedules.GetAll()
            .Where(row => row.CashierId == cashierId).ToListAsync())
        {
            lines.Add(new ScheduleLine(CashierPropertyType.Apartment, row.ApartmentId, row.Origin, row));
        }

        foreach (SchedulePremise row in await _premiseSchedules.GetAll()
            .Where(row => row.CashierId == cashierId).ToListAsync())
        {
            lines.Add(new ScheduleLine(CashierPropertyType.Premise, row.PremiseId, row.Origin, row));
        }

        foreach (ScheduleParking row in await _parkingSchedules.GetAll()
            .Where(row => row.CashierId == cashierId).ToListAsync())
        {
            lines.Add(new ScheduleLine(CashierPropertyType.Parking, row.ParkingId, row.Origin, row));
        }

        return lines;
    }

    private async Task DeleteAsync(ScheduleLine line)
    {
        // A line whose entity is none of the three kinds is silently left alone.
        switch (line.Entity)
        {
            case ScheduleApartment row:
                await _apartmentSchedules.DeleteAsync(row);
                break;
            case SchedulePremise row:
                await _premiseSchedules.DeleteAsync(row);
                break;
            case ScheduleParking row:
                await _parkingSchedules.DeleteAsync(row);
                break;
        }
    }

    private async Task InsertAsync(Cashier receipt, ChargedUnit target)
    {
        // A missing amount counts as zero, so the line is still filed, with a 0% share.
        double share = Share(receipt.Amount ?? 0m, target.Unit.Price);
        PaymentType paymentType = PaymentMeans.ToPaymentType(receipt.CashierType);

        // Each new line is marked Counter origin and latest schedule. The Counter origin is what
        // keeps it from being treated as an agent's line by the early return above.
        switch (target.Unit.Kind)
        {
            case CashierPropertyType.Apartment:
                await _apartmentSchedules.InsertAsync(new ScheduleApartment
                {
                    ApartmentId = target.Unit.Id,
                    ClientId = target.ClientId,
                    CashierId = receipt.Id,
                    Percentage = share,
                    PaymentStatus = PaymentStatus.Scheduled,
                    PaymentType = paymentType,
                    IsLatestSchedule = true,
                    Origin = ScheduleOrigin.Counter
                });
                break;

            case CashierPropertyType.Premise:
                await _premiseSchedules.InsertAsync(new SchedulePremise
                {
                    PremiseId = target.Unit.Id,
                    ClientId = target.ClientId,
                    CashierId = receipt.Id,
                    Percentage = share,
                    PaymentStatus = PaymentStatus.Scheduled,
                    PaymentType = paymentType,
                    IsLatestSchedule = true,
                    Origin = ScheduleOrigin.Counter
                });
                break;

            case CashierPropertyType.Parking:
                await _parkingSchedules.InsertAsync(new ScheduleParking
                {
                    ParkingId = target.Unit.Id,
                    ClientId = target.ClientId,
                    CashierId = receipt.Id,
                    Percentage = share,
                    PaymentStatus = PaymentStatus.Scheduled,
                    PaymentType = paymentType,
                    IsLatestSchedule = true,
                    Origin = ScheduleOrigin.Counter
                });
                break;
        }
    }

    private async Task ResetShareAsync(ScheduleLine line, Cashier receipt, ChargedUnit target)
    {
        // Recomputed from the current amount and price, so editing the amount or repricing the
        // unit changes the share on the next pass.
        double share = Share(receipt.Amount ?? 0m, target.Unit.Price);
        PaymentType paymentType = PaymentMeans.ToPaymentType(receipt.CashierType);

        switch (line.Entity)
        {
            case ScheduleApartment row:
                row.Percentage = share;
                row.PaymentType = paymentType;
                row.ClientId = target.ClientId;
                await _apartmentSchedules.UpdateAsync(row);
                break;

            case SchedulePremise row:
                row.Percentage = share;
                row.PaymentType = paymentType;
                row.ClientId = target.ClientId;
                await _premiseSchedules.UpdateAsync(row);
                break;

            case ScheduleParking row:
                row.Percentage = share;
                row.PaymentType = paymentType;
                row.ClientId = target.ClientId;
                await _parkingSchedules.UpdateAsync(row);
                break;
        }
    }

    /// <summary>
    /// Percent of the unit's price — rounded to two places, and zero off a price
    /// not yet set rather than a division by nothing.
    /// </summary>
    private static double Share(decimal amount, decimal price)
    {
        // A price of zero or below gives a share of 0 instead of dividing by zero.
        if (price <= 0m)
        {
            return 0d;
        }

        // Example: amount 250000 on a price of 1000000 gives 25.00. The rounding happens in
        // decimal, before the cast to double.
        return (double)Math.Round(amount / price * 100m, 2);
    }

    /// <summary>
    /// The unit a receipt is charged against, and the client it charges.
    /// <c>OptionKind</c> is the reservation-option table's own discriminator for
    /// the kind — apartment / parking / local — which is not the receipt's.
    /// </summary>
    private sealed record ChargedUnit(UnitSummaryDto Unit, Guid ClientId)
    {
        /// <summary>
        /// Derived from <see cref="Unit"/> rather than carried beside it, so the
        /// option kind and the unit always agree.
        /// </summary>
        public string OptionKind => Unit.Kind switch
        {
            CashierPropertyType.Parking => "parking",
            CashierPropertyType.Premise => "local",
            _ => "apartment",
        };
    }

    /// <summary>One schedule line, whatever the unit kind filed it under.</summary>
    private sealed record ScheduleLine(
        CashierPropertyType Kind,
        Guid? UnitId,
        ScheduleOrigin Origin,
        object Entity)
    {
        /// <summary>
        /// Whether this line is filed under the target unit. The id is read from
        /// the line as well as the kind: a receipt re-attached after a carrier
        /// swap can name a different unit of the same kind.
        /// </summary>
        public bool Is(ChargedUnit? target) =>
            target != null && target.Unit.Kind == Kind && UnitId == target.Unit.Id;
    }
}
