/*
 * Links construction milestones to purchase orders and client payment instalments, maintains
 * phases and tasks, and totals what a task or a whole site has cost. Milestone-to-order links live
 * in their own link rows: when a milestone is reached, the supplier of each linked order gets a
 * system-generated follow-up interaction due seven days after the reached date. An instalment tied
 * to a milestone takes its due date from the milestone's reached date plus a payment term. Task
 * and site costs both go through one private helper that loads the non-cancelled orders matching a
 * predicate and sums the payments recorded on their supplier dues. Write methods change tracked
 * entities and then save through the unit of work.
 */
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Purchases;
using CytaVex.Lists;
using CytaVex.Projects;
using CytaVex.Suppliers;

namespace CytaVex.Chantier
{
    public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
    {
        /// <summary>
        /// Signale aux fournisseurs des marchés rattachés à un jalon que celui-ci est atteint :
        /// une interaction créée automatiquement et marquée système, avec relance à 7 jours.
        /// </summary>
        private async Task AnnounceToBuyersAsync(ConstructionMilestone milestone, DateTime reached)
        {
            // Only the link rows are read first, giving the order ids that the next query filters
            // on; nothing here is modified, so tracking is off.
            var orderIds = await _milestoneOrders.GetAll().AsNoTracking()
                .Where(link => link.MilestoneId == milestone.Id)
                .Select(link => link.PurchaseOrderId)
                .ToListAsync();

            // With no linked order there is nothing to announce, and the orders query is skipped.
            if (orderIds.Count == 0)
            {
                return;
            }

            var linked = await _orders.GetAll().AsNoTracking()
                .Where(o => orderIds.Contains(o.Id))
                .ToListAsync();

            // Orders are selected by id, so an order appears once here and produces one
            // interaction for its supplier.
            foreach (var order in linked)
            {
                // The try sits inside the loop, so a failure to log one supplier's interaction is
                // swallowed and the loop moves on to the next order; the caller never sees it.
                try
                {
                    // The follow-up date counts from the reached date, not from now: a milestone
                    // reached on the 3rd of a month gives a follow-up on the 10th, however late
                    // this runs, while OccurredAt is the local current time.
                    await _interactions.LogAsync(new CreatePartyInteractionDto
                    {
                        Party = PartyRef.Supplier(order.SupplierId),
                        Type = InteractionType.FollowUp,
                        Subject = $"Situation attendue — {milestone.Name}",
                        Notes = $"Jalon « {milestone.Name} » atteint le {reached:dd/MM/yyyy}. "
                            + $"Une situation de travaux est attendue sur le marché {order.Number} — {order.Subject}.",
                        OccurredAt = DateTime.Now,
                        // La situation attendue est un point de relance, pas un rapport.
                        FollowUpDate = reached.AddDays(7),
                        FollowUpNote = "Réclamer la situation de travaux",
                        IsSystemGenerated = true,
                    });
                }
                catch (Exception)
                {
                    // Une relance manquée ne bloque pas le jalon.
                }
            }
        }

        /// <summary>Les marchés d'un projet rattachables à un jalon, rattachés ou non.</summary>
        public async Task<List<MilestoneOrderDto>> GetLinkableOrdersAsync(Guid projectId, Guid milestoneId)
        {
            // The milestone's current links, used only to set IsLinked on each returned order.
            var linkedIds = await _milestoneOrders.GetAll().AsNoTracking()
                .Where(link => link.MilestoneId == milestoneId)
                .Select(link => link.PurchaseOrderId)
                .ToListAsync();

            // Draft and cancelled orders are never offered; the rest of the project's orders are
            // sorted by number.
            var ordersOfProject = await _orders.GetAll().AsNoTracking()
                .Where(o => o.ProjectId == projectId && o.Status != PurchaseOrderStatus.Draft && o.Status != PurchaseOrderStatus.Cancelled)
                .OrderBy(o => o.Number)
                .ToListAsync();

            // Null text columns become empty strings. IsLinked is true when the order id is among
            // the milestone's link rows.
            return ordersOfProject.Select(o => new MilestoneOrderDto
            {
                Id = o.Id,
                Number = o.Number ?? string.Empty,
                SupplierName = o.SupplierName ?? string.Empty,
                Subject = o.Subject ?? string.Empty,
                TotalInclTax = o.TotalInclTax,
                IsLinked = linkedIds.Contains(o.Id),
            }).ToList();
        }

        /// <summary>
        /// Brings the link row into line with linked. If it already matches, so that linking an
        /// existing link or unlinking a missing one, the method returns without saving.
        /// </summary>
        public async Task SetOrderLinkAsync(Guid milestoneId, Guid purchaseOrderId, bool linked)
        {
            // Tracked query, since the row found may be deleted below.
            var link = await _milestoneOrders.GetAll()
                .FirstOrDefaultAsync(l => l.MilestoneId == milestoneId && l.PurchaseOrderId == purchaseOrderId);

            if (linked && link == null)
            {
                // The new link row carries the current company id alongside the two keys.
                await _milestoneOrders.InsertAsync(new ConstructionMilestoneOrder
                {
                    Id = Guid.NewGuid(),
                    CompanyId = CurrentCompany.CompanyId,
                    MilestoneId = milestoneId,
                    PurchaseOrderId = purchaseOrderId,
                });
            }
            else if (!linked && link != null)
            {
                await _milestoneOrders.DeleteAsync(link);
            }
            else
            {
                // No change was needed, so nothing is saved.
                return;
            }

            await _unitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Apartment and client are included only to build the display labels. The sort by
        /// apartment label runs in memory after mapping.
        /// </summary>
        public async Task<List<MilestoneInstalmentDto>> GetMilestoneInstalmentsAsync(Guid milestoneId)
        {
            var rows = await _instalments.GetAll().AsNoTracking()
                .Include(i => i.Apartment)
                .Include(i => i.Client)
                .Where(i => i.MilestoneId == milestoneId)
                .ToListAsync();

            return rows
                .Select(i => new MilestoneInstalmentDto
                {
                    Id = i.Id,
                    ApartmentId = i.ApartmentId,
                    ApartmentLabel = i.Apartment?.Name ?? string.Empty,
                    ClientName = i.Client is null ? string.Empty : $"{i.Client.FirstName} {i.Client.LastName}".Trim(),
                    Percentage = i.Percentage,
                    Amount = i.PendingAmount,
                    DueDate = i.PendingPaymentDate,
                    PaymentTermDays = i.PaymentTermDays,
                    IsPaid = i.PaymentStatus == PaymentStatus.Paid,
                })
                .OrderBy(i => i.ApartmentLabel)
                .ToList();
        }

        /// <summary>
        /// Sets or clears the milestone that triggers an instalment. Paid instalments are refused,
        /// and so are negative terms, before anything is changed.
        /// </summary>
        public async Task LinkInstalmentAsync(Guid scheduleId, Guid? milestoneId, int paymentTermDays = 15)
        {
            var instalment = await _instalments.GetAll().FirstOrDefaultAsync(i => i.Id == scheduleId)
                ?? throw new AppException("Échéance introuvable.");

            if (instalment.PaymentStatus == PaymentStatus.Paid)
            {
                throw new AppException("Une échéance réglée ne change pas de déclencheur.");
            }

            if (paymentTermDays < 0)
            {
                throw new AppException("Un délai de paiement ne peut pas être négatif.");
            }

            // Clearing the trigger leaves PaymentTermDays and PendingPaymentDate as they were.
            if (milestoneId == null)
            {
                instalment.MilestoneId = null;
                await _unitOfWork.SaveChangesAsync();
                return;
            }

            var milestone = await _milestones.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(m => m.Id == milestoneId)
                ?? throw new AppException("Jalon introuvable.");

            instalment.MilestoneId = milestone.Id;

            // Le jalon donne la date de référence : échue au jalon + son délai.
            instalment.PaymentTermDays = paymentTermDays;
            // An unreached milestone gives no due date yet. A milestone reached on 1 June with the
            // default 15 days gives 16 June.
            instalment.PendingPaymentDate = milestone.ReachedDate == null
                ? null
                : milestone.ReachedDate.Value.AddDays(paymentTermDays);

            await _unitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Only milestones not yet reached can be deleted. Their order links and instalments are
        /// not touched here.
        /// </summary>
        public async Task DeleteMilestoneAsync(Guid id)
        {
            var milestone = await _milestones.GetAll().FirstOrDefaultAsync(m => m.Id == id)
                ?? throw new AppException("Jalon introuvable.");

            if (milestone.ReachedDate != null)
            {
                throw new AppException("Un jalon atteint ne se supprime pas : il fait partie de l'historique.");
            }

            await _milestones.DeleteAsync(milestone);
            await _unitOfWork.SaveChangesAsync();
        }

        /// <summary>Crée (id vide) ou met à jour une phase d'un site.</summary>
        public async Task<ConstructionPhaseDto> SavePhaseAsync(Guid id, CarrierRef site, string name, int order)
        {
            // The name is checked before any lookup or insert.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new AppException("Une phase porte un nom.");
            }

            // An empty Guid means creation. A non-empty id that matches no phase also creates a
            // phase, under a fresh id rather than the given one.
            var phase = id == default
                ? null
                : await _phases.GetAll().FirstOrDefaultAsync(p => p.Id == id);

            if (phase == null)
            {
                phase = new ConstructionPhase { Id = Guid.NewGuid() };
                // The site is set only at creation. An existing phase keeps its site whatever site
                // is passed.
                phase.SetCarrier(site);
                await _phases.InsertAsync(phase);
            }

            // Name and order are assigned to new and existing phases alike, after the insert, so a
            // single save stores them.
            phase.Name = name.Trim();
            phase.Order = order;

            await _unitOfWork.SaveChangesAsync();

            return new ConstructionPhaseDto
            {
                Id = phase.Id,
                Carrier = phase.Carrier,
                Name = phase.Name,
                Order = phase.Order,
                ProgressPercent = phase.ProgressPercent,
            };
        }

        /// <summary>
        /// Enregistre l'avancement d'une phase. Un recul exige un motif. A 100 %, remonte les
        /// tâches encore ouvertes de la phase : **l'affichage de l'alerte est le travail du
        /// client** — le service n'ouvre rien en silence.
        /// </summary>
        public async Task<PhaseProgressResultDto> SetPhaseProgressAsync(Guid phaseId, decimal percent, string? correctionReason = null)
        {
            // Both bounds are allowed: 0 and 100 are valid.
            if (percent < 0m || percent > 100m)
            {
                throw new AppException("L'avancement vit entre 0 et 100 %.");
            }

            var phase = await _phases.GetAll().FirstOrDefaultAsync(p => p.Id == phaseId)
                ?? throw new AppException("Phase introuvable.");

            // Only a decrease needs a reason: from 60 to 40 it must be given, while keeping 60 or
            // raising it needs none and leaves any earlier reason in place.
            if (percent < phase.ProgressPercent)
            {
                if (string.IsNullOrWhiteSpace(correctionReason))
                {
                    throw new AppException("L'avancement baisse : saisir le motif de la correction.");
                }
                phase.ProgressCorrectionReason = correctionReason.Trim();
            }
            phase.ProgressPercent = percent;

            // Progress is saved before the open tasks are looked up, so it stays stored even if
            // that lookup fails.
            await _unitOfWork.SaveChangesAsync();

            var result = new PhaseProgressResultDto();
            // At 100 % the pending and in-progress tasks of the phase are only returned for the
            // caller to show. Their status is not changed here.
            if (percent >= 100m)
            {
                var open = await _tasks.GetAll().AsNoTracking()
                    .Include(t => t.Phase)
                    .Where(t => t.PhaseId == phaseId &&
                                (t.Status == ConstructionTaskStatus.Pending || t.Status == ConstructionTaskStatus.InProgress))
                    .ToListAsync();
                result.OpenTasks = await WithNamesAsync(open);
            }
            return result;
        }

        /// <summary>
        /// Prix de revient d'UNE tâche : ses marchés, les dus fournisseurs qu'ils portent, les
        /// règlements déjà reçus. Marchés annulés hors compte.
        /// </summary>
        public Task<ConstructionCostDto> GetTaskCostAsync(Guid taskId)
        {
            // The filter is passed as an expression so the helper can apply it inside the database
            // query.
            return CostOfAsync(order => order.ConstructionTaskId == taskId);
        }

        /// <summary>Les marchés d'UNE tâche, du plus récent au plus ancien.</summary>
        public async Task<List<ConstructionOrderDto>> GetTaskOrdersAsync(Guid taskId)
        {
            // Sorted newest first and projected to the DTO within the query.
            var orders = await _orders.GetAll().AsNoTracking()
                .Include(order => order.Lines)
                .Where(order => order.ConstructionTaskId == taskId)
                .OrderByDescending(order => order.CreationTime)
                .Select(order => new ConstructionOrderDto
                {
                    Id = order.Id,
                    Number = order.Number,
                    TotalInclTax = order.TotalInclTax,
                    InvoicedTotal = order.InvoicedTotal,
                    Status = order.Status,
                })
                .ToListAsync();

            return orders;
        }

        /// <summary>Prix de revient CUMULÉ d'un site : toutes ses tâches, tous ses marchés.</summary>
        public async Task<ConstructionCostDto> GetSiteCostAsync(CarrierRef site)
        {
            // Kind and id are copied to locals so the query filters on plain values.
            var kind = site.Kind;
            var id = site.Id;
            var taskIds = await _tasks.GetAll().AsNoTracking()
                .Where(t => t.CarrierType == kind && t.CarrierId == id)
                .Select(t => t.Id)
                .ToListAsync();

            // A site without tasks gets an empty cost, and no orders are queried.
            if (taskIds.Count == 0)
            {
                return new ConstructionCostDto();
            }

            // Orders not attached to any task are excluded by the null check before Value is read.
            return await CostOfAsync(order => order.ConstructionTaskId != null && taskIds.Contains(order.ConstructionTaskId.Value));
        }

        /// <summary>Les marchés d'un prix de revient — avec leurs lignes, pour la ventilation.</summary>
        private async Task<ConstructionCostDto> CostOfAsync(System.Linq.Expressions.Expression<Func<PurchaseOrder, bool>> predicate)
        {
            // Cancelled orders are excluded by their cancellation timestamp, not by their status,
            // on top of the caller's predicate.
            var orders = await _orders.GetAll().AsNoTracking()
                .Include(order => order.Lines)
                .Where(predicate)
                .Where(order => order.CancelledAt == null)
                .ToListAsync();

            // No matching order gives an empty cost, and no dues query is run.
            if (orders.Count == 0)
            {
                return new ConstructionCostDto();
            }

            var orderIds = orders.Select(order => order.Id).ToList();

            // Réglé = règlements reçus sur les DUS de ces marchés — pas les paiements liés
            // directement : ce sont les dus que la trésorerie a ventilés.
            var paid = (await _supplierDues.GetAll().AsNoTracking()
                .Where(due => due.PurchaseOrderId != null && orderIds.Contains(due.PurchaseOrderId.Value))
                .SumAsync(due => (decimal?)due.PaidAmount)) ?? 0;

            // Committed and invoiced are plain sums over the orders: two orders of 1,200 and 800
            // including tax give 2,000 committed.
            return new ConstructionCostDto
            {
                CommittedInclTax = orders.Sum(order => order.TotalInclTax),
                InvoicedTotal = orders.Sum(order => order.InvoicedTotal),
                PaidTotal = paid,
                OrderCount = orders.Count,
            };
        }

        /// <summary>
        /// Crée (id vide) ou met à jour une tâche. **Édition jamais muette (RG-3)** : une tâche
        /// « Faite » refuse toute modification. La phase est obligatoire (RG-1) et son site recopié
        /// (RG-2). Au plus un exécutant : `AssigneeUserId` ou `SupplierId`.
        /// </summary>
        public async Task<ConstructionTaskDto> SaveTaskAsync(SaveConstructionTaskDto input)
        {
            // Title and date checks run before anything is loaded.
            if (string.IsNullOrWhiteSpace(input.Title))
            {
                throw new AppException("Une tâche porte un titre.");
            }

            // Equal start and end dates are accepted. The check applies only when both dates are
            // set.
            if (input.StartDate.HasValue && input.EndDate.HasValue && input.EndDate < input.StartDate)
            {
                throw new AppException("La fin d'une tâche ne précède pas son début.");
            }

            // RG-1 : une tâche a toujours une phase et hérite du site de sa phase (RG-2).
            var phase = await _phases.GetAll().AsNoTracking().FirstOrDefaultAsync(p => p.Id == input.PhaseId)
                ?? throw new AppException("Une tâche a toujours une phase (RG-1).");

            // Tracked load, since the task is updated in place.
            var task = input.Id == default
                ? null
                : await _tasks.GetAll().FirstOrDefaultAsync(t => t.Id == input.Id);

            // Arme le contrôle de concurrence sur la tâche chargée.
            CytaVex.ConcurrencyArming.ArmFor(_tasks, task, input);

            // A new task is inserted before its fields are set. The tracked entity then takes the
            // values below and one save stores everything. An existing task marked Done is
            // refused.
            if (task == null)
            {
                task = new ConstructionTask { Id = Guid.NewGuid() };
                await _tasks.InsertAsync(task);
            }
            else if (task.Status == ConstructionTaskStatus.Done)
            {
                throw new AppException("Une tâche faite est immuable (RG-3).");
            }

            // The site is copied from the phase on every save, so moving a task to another phase
            // also moves it to that phase's site.
            task.PhaseId = phase.Id;
            task.SetCarrier(phase.Carrier);
            task.Title = input.Title.Trim();
            task.Description = string.IsNullOrWhiteSpace(input.Description) ? null : input.Description.Trim();

            // Un seul exécutant : un utilisateur ou un fournisseur.
            if (input.AssigneeUserId.HasValue && input.SupplierId.HasValue)
            {
                // The fields above are already set on the tracked task, but throwing here means
                // this method never reaches its save.
                throw new AppException("ConstructionTaskTwoExecutors");
            }

            task.AssigneeUserId = input.AssigneeUserId;
            task.SupplierId = input.SupplierId;
            // The supplier's company name is copied onto the task at save time. Clearing the
            // supplier also clears the copied name.
            if (input.SupplierId.HasValue)
            {
                var supplierId = input.SupplierId.Value;
                var supplier = await _suppliers.GetAll().AsNoTracking()
                    .FirstOrDefaultAsync(s => s.Id == supplierId)
                    ?? throw new AppException("ConstructionTaskSupplierNotFound");
                task.SupplierName = supplier.CompanyName;
            }
            else
            {
                task.SupplierName = null;
            }

            task.StartDate = input.StartDate;
            task.EndDate = input.EndDate;
            task.Priority = input.Priority;

            // Contrat remplacer-l'ensemble. `null` = dépendances inchangées.
            if (input.BlockedByTaskIds != null)
            {
                // An empty list replaces the dependencies with none. Null, checked above, leaves
                // them unchanged.
                await SetTaskDependenciesAsync(task, input.BlockedByTaskIds);
            }

            // The agenda is synced before the save, so its changes are stored in the same
            // SaveChangesAsync call as the task.
            await SyncAgendaAsync(task);

            await _unitOfWork.SaveChangesAsync();

            // The saved task goes through the same name-filling step as the open-task list, and
            // the single result is returned.
            return (await WithNamesAsync(new[] { task }))[0];
        }
    }
}
