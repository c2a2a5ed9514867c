using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Legal;
using CytaVex.Sales;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>
/// Transfert d’un client d’un lot à un autre. Le client récupère le nouveau lot,
/// avec ses encaissements. Le lot d’origine repart en vente.
///
/// Les encaissements sont rebasculés sur le lot d’arrivée (c’est par lui que
/// les soldes sont calculés), quitte à laisser un trop-perçu si le nouveau lot
/// est moins cher — auquel cas rien n’est facturé : l’écart est signalé, il
/// revient au service financier.
/// </summary>
public class LotTransferService(
    IRepository<Apartment, Guid> apartments,
    IRepository<ScheduleApartment, Guid> schedules,
    IRepository<Cashier, Guid> cashiers,
    IRepository<LegalChain, Guid> chains,
    ILegalChainService legalChains,
    IFgcmpiService fgcmpi,
    IPartyInteractionAppService interactions,
    IQuoteAppService quotes,
    IReservationOptionService reservationOptions,
    IRepository<Client, Guid> clients,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), ILotTransferService
{
    /// <summary>
    /// Lots disponibles sur lesquels le client peut être rebasculé, hors lot
    /// d’origine : ceux du même programme d’abord, puis par programme et par lot.
    /// </summary>
    public async Task<List<TransferTargetDto>> GetTargetsAsync(Guid sourceApartmentId)
    {
        // Null when the source lot does not exist; then no target matches the project test and the
        // list is ordered by project and lot only.
        var sourceProject = await apartments.GetAll().AsNoTracking()
            .Where(a => a.Id == sourceApartmentId)
            .Select(a => (Guid?)a.Floor.Bloc.ProjectId)
            .FirstOrDefaultAsync();

        var targets = await apartments.GetAll().AsNoTracking()
            .Where(a => a.Status == Status.Available && a.Id != sourceApartmentId)
            .Select(a => new
            {
                a.Id,
                a.Name,
                ProjectId = a.Floor.Bloc.ProjectId,
                ProjectName = a.Floor.Bloc.Project.Name,
                BlocName = a.Floor.Bloc.Name,
                FloorName = a.Floor.Name,
            })
            .ToListAsync();

        // Sorted in memory after the query. With a descending sort on a boolean, lots of the
        // source's project come first.
        return targets
            .OrderByDescending(a => a.ProjectId == sourceProject)
            .ThenBy(a => a.ProjectName)
            .ThenBy(a => a.Name)
            .Select(a => new TransferTargetDto
            {
                Id = a.Id,
                Name = $"{a.Name} — {a.BlocName}/{a.FloorName} — {a.ProjectName}",
            })
            .ToList();
    }

    public async Task<LotTransferResultDto> TransferAsync(Guid sourceApartmentId, Guid targetApartmentId)
    {
        if (sourceApartmentId == targetApartmentId)
        {
            throw new AppException("TransferNeedsAnotherLot");
        }

        var source = await apartments.GetAll()
            .Include(a => a.Floor!.Bloc)
            .FirstOrDefaultAsync(a => a.Id == sourceApartmentId);
        if (source == null)
        {
            throw new AppException("Appartement introuvable.");
        }

        var target = await apartments.GetAll()
            .Include(a => a.Floor!.Bloc)
            .FirstOrDefaultAsync(a => a.Id == targetApartmentId);
        if (target == null)
        {
            throw new AppException("Appartement introuvable.");
        }

        // The source must carry a client and be reserved or sold. Any other status is refused
        // before anything is changed.
        if (source.ClientId == null || source.Status is not (Status.Reserved or Status.Sold))
        {
            throw new AppException("TransferNeedsCommittedSource");
        }

        var clientId = source.ClientId.Value;

        if (target.Status != Status.Available)
        {
            throw new AppException("TransferTargetNotAvailable");
        }

        // Contrôle FGCMPI : la vente doit être autorisée sur le lot d’arrivée.
        await fgcmpi.EnsureSaleAllowedAsync(targetApartmentId);

        var clientName = source.Name ?? string.Empty;
        var originName = target.Name ?? string.Empty;
        // Captured now because the source status is reset to available further down, and the
        // target takes over this value.
        var originStatus = source.Status;

        // L’argent d’abord : une fois le lot libéré, on ne retrouverait plus
        // quels encaissements lui appartenaient.
        var cashes = await cashiers.GetAll()
            .Where(c => c.PropertyType == CashierPropertyType.Apartment
                && c.PropertyId == sourceApartmentId
                && c.TransactionType == TransactionType.In
                && !c.IsRemoved)
            .ToListAsync();
        foreach (var cash in cashes)
        {
            cash.PropertyId = targetApartmentId;
        }

        // Summed after the move, so it counts every cash receipt now on the target. A null amount
        // counts as zero.
        var moved = cashes.Sum(c => c.Amount ?? 0);

        // A positive stored amount wins. Otherwise the price is size times unit price, e.g. 80 ×
        // 2,500 = 200,000.
        var targetPrice = target.Amount is > 0 ? target.Amount.Value : (decimal)target.Size * target.Price;

        // Échéances en cours du lot d’origine : celles qui sont payées suivent
        // le client sur le lot d’arrivée, leur pourcentage recalculé sur son
        // prix ; les autres sont supprimées.
        var schedules1st = await schedules.GetAll()
            .Include(s => s.Cashier)
            .Where(s => s.ApartmentId == sourceApartmentId && s.IsLatestSchedule)
            .ToListAsync();

        // Only the latest schedule rows of the source are handled. Unpaid ones are deleted rather
        // than moved, so the target keeps only paid history plus the balance line below.
        foreach (var schedule in schedules1st)
        {
            if (schedule.PaymentStatus == PaymentStatus.Paid)
            {
                schedule.ApartmentId = targetApartmentId;
                if (targetPrice > 0 && schedule.Cashier?.Amount is { } paid)
                {
                    // Rebased on the target price, e.g. 50,000 paid on 200,000 gives 25. This is
                    // skipped when the price is zero, to avoid dividing by zero.
                    schedule.Percentage = Math.Round((double)(paid / targetPrice * 100), 2);
                }
            }
            else
            {
                await schedules.DeleteAsync(schedule);
            }
        }

        // At most one of these two values is non-zero. For example, 250,000 moved onto a 200,000
        // lot gives an overpayment of 50,000 and nothing due.
        var remainingDue = Math.Max(0m, targetPrice - moved);
        var overpaid = Math.Max(0m, moved - targetPrice);

        // No instalment is created when the balance is exact or overpaid. An overpayment is only
        // reported.
        if (remainingDue > 0)
        {
            await schedules.InsertAsync(new ScheduleApartment
            {
                Id = Guid.NewGuid(),
                ApartmentId = targetApartmentId,
                ClientId = clientId,
                PaymentStatus = PaymentStatus.Pending,
                PaymentType = source.PaymentType.GetValueOrDefault(),
                IsLatestSchedule = true,
                PendingPaymentDate = DateTime.Today.AddDays(30),
                PendingAmount = remainingDue,
                Percentage = targetPrice > 0 ? Math.Round((double)(remainingDue / targetPrice * 100), 2) : 0,
            });
        }

        // Aux lots eux-mêmes : source libérée, cible portée au même statut.
        target.Status = originStatus;
        // The target takes the source's client, status and payment type before the source is
        // cleared.
        target.ClientId = clientId;
        target.PaymentType = source.PaymentType;
        source.Status = Status.Available;
        source.ClientId = null;
        source.PaymentType = null;

        // One save covers the moved receipts, the schedules and both lots. The calls that follow
        // run after it, so a failure there leaves the transfer itself saved.
        await unitOfWork.SaveChangesAsync();

        // Dossier de vente ouvert sur le lot d’origine : clos sans suite par le
        // service, avec le motif du transfert.
        var chain = await chains.GetAll().AsNoTracking()
            .Where(c => c.ApartmentId == sourceApartmentId && c.Status == LegalChainStatus.Open)
            .FirstOrDefaultAsync();
        // Only the first open file found on the source lot is closed.
        if (chain != null)
        {
            await legalChains.CloseWithoutOutcomeAsync(chain.Id, $"Transfert du client vers le lot {originName}");
        }

        await reservationOptions.CloseForTransferAsync("apartment", sourceApartmentId);

        // A reservation option is reopened on the target only when the source was reserved. A sold
        // source gets none.
        if (originStatus == Status.Reserved)
        {
            await reservationOptions.OpenAsync("apartment", targetApartmentId, clientId, targetPrice);
            await reservationOptions.RefreshAsync("apartment", targetApartmentId);
        }

        // Quotes on the target are expired, because the lot is no longer on offer.
        await quotes.ExpireForReservedPropertyAsync(PropertyKind.Apartment, targetApartmentId, null);

        var client = await clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId);
        // Empty when the client record is missing, so the log lines still get written.
        var who = client == null ? string.Empty : $"{client.FirstName} {client.LastName}".Trim();

        // Overpayment is tested first. Because at most one of the two amounts is non-zero, exactly
        // one wording applies.
        var settled = overpaid > 0
            ? $"trop-perçu de {overpaid:N0} à traiter"
            : remainingDue > 0
                ? $"reste à payer {remainingDue:N0}"
                : "solde exact";

        await interactions.LogSubjectEventAsync(
            ActivitySubjectType.Apartment, sourceApartmentId,
            "Client transféré",
            $"{who} — vers le lot {originName}. Le lot repart en vente.");
        await interactions.LogSubjectEventAsync(
            ActivitySubjectType.Apartment, targetApartmentId,
            "Client transféré ici",
            $"{who} — depuis le lot {clientName} ; {moved:N0} imputés, {settled}.");
        // This third entry is logged against the client, while the two above are logged against
        // the lots.
        await interactions.LogAsync(new CreatePartyInteractionDto
        {
            Party = new PartyRef(PartyType.Client, clientId),
            Type = InteractionType.Note,
            Subject = $"Transfert de lot : {clientName} → {originName}",
            Notes = $"{moved:N0} d'encaissements suivis ; {settled}.",
        });

        return new LotTransferResultDto
        {
            PaidMoved = moved,
            TargetPrice = targetPrice,
            RemainingDue = remainingDue,
            Overpaid = overpaid,
        };
    }
}
