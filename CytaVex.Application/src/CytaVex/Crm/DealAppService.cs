/*
 * Manages sales deals, each tied to a client and optionally to one property, and answers list,
 * save, stage and report requests for them. Every read funnels loaded deals through
 * WithClientNamesAsync, which batch-loads client names, project names, owners and scores into
 * DealDto rows. Saving writes the deal first, then sets its owner through the assignment service
 * and moves its row in the separate deal–property link table. A property reservation closes the
 * buyer's deal as Won and flags other clients' links as lost. Pipeline and conversion reports
 * summarize stages and amounts.
 */
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Lists;
using CytaVex.Modularity;
using CytaVex.Projects;

namespace CytaVex.Crm;

public class DealAppService : CytaVex.AppServiceBase, IDealAppService {
	/// <summary>
	/// Ordered stages reported by GetPipelineAsync; Lost is not in this list, so lost deals fall
	/// into no pipeline bucket.
	/// </summary>
	private static readonly DealStage[] Funnel = [DealStage.New, DealStage.Contacted, DealStage.Visit, DealStage.Offer, DealStage.Reservation, DealStage.Won];
	private readonly IRepository<Client, Guid> _clients;
	private readonly IRepository<Deal, Guid> _deals;
	private readonly IUnitOfWork _unitOfWork;
	private readonly IRepository<DealProperty, Guid> _links;
	private readonly IEntityAssignmentService _assignments;
    /// <summary>
    /// Subject key sent to the assignment service together with deal ids, both when an owner is set
    /// and when owners are read back.
    /// </summary>
    internal const string DealSubject = "deal";
	private readonly IRepository<Apartment, Guid> _apartments;
	private readonly IRepository<Premise, Guid> _premises;
	private readonly IRepository<Parking, Guid> _parkings;
	private readonly IRepository<LeadScore, Guid> _scores;
	/// <summary>
	/// Maps sort names a paged request may carry to deal expressions, applied in GetPagedAsync;
	/// Score, ExpectedClose and Amount are nullable columns and are registered with AddNullsLast.
	/// </summary>
	private static readonly SortKeyMap<Deal> Order = SortKeyMap<Deal>
		.KeyedBy("Newest", d => d.Id).DescendingByDefault()
		.Add("Newest", d => d.CreationTime)
		.Add("Title", d => d.Title)
		.Add("Client", d => d.Client.LastName)
		.Add("Property", d => d.PropertyName)
		.AddNullsLast("Score", d => d.Score)
		.AddNullsLast("ExpectedClose", d => d.ExpectedCloseDate)
		.AddNullsLast("Amount", d => d.Amount)
		.Add("Stage", d => d.Stage);
	public DealAppService(IRepository<Deal, Guid> deals, IRepository<Client, Guid> clients, IRepository<DealProperty, Guid> links, IRepository<LeadScore, Guid> scores, IRepository<Apartment, Guid> apartments, IRepository<Premise, Guid> premises, IRepository<Parking, Guid> parkings, IEntityAssignmentService assignments, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany) {
		_deals = deals;
		_clients = clients;
		_links = links;
		_scores = scores;
		_apartments = apartments;
		_premises = premises;
		_parkings = parkings;
		_assignments = assignments;
		_unitOfWork = unitOfWork;
	}
	/// <summary>
	/// Filters compose, so OpenOnly together with Stage = Won matches no rows.
	/// </summary>
	public async Task<PagedResultDto<DealDto>> GetPagedAsync(PagedDealRequestDto input) {
		IQueryable<Deal> query = _deals.GetAll().AsNoTracking();
		if (input.OpenOnly) {
			query = query.Where(d => d.Stage != DealStage.Won && d.Stage != DealStage.Lost);
		}
		if (input.Stage is { } stage) {
			query = query.Where(d => d.Stage == stage);
		}
		if (!string.IsNullOrWhiteSpace(input.Search)) {
			var s = input.Search.Trim();
			// The client part matches the combined "first last" string, so a search spanning both
			// names, such as a first name, a space and a surname, still hits.
			query = query.Where(d => d.Title.Contains(s) || d.PropertyName.Contains(s) || (d.Client.FirstName + " " + d.Client.LastName).Contains(s));
		}
		// Counted after filtering but before sorting and paging, so the total covers every
		// matching deal and not just the returned page.
		var total = await query.CountAsync();
		var deals = await Order.Apply(query, input).Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
		return new(total, await WithClientNamesAsync(deals));
	}
	/// <summary>
	/// Unpaged list, newest first, with the same open filter as the paged query.
	/// </summary>
	public async Task<List<DealDto>> GetAllAsync(bool openOnly = false) {
		IQueryable<Deal> q = _deals.GetAll().AsNoTracking();
		if (openOnly) {
			q = q.Where(d => d.Stage != DealStage.Won && d.Stage != DealStage.Lost);
		}
		var deals = await q.OrderByDescending(d => d.CreationTime).ToListAsync();
		return await WithClientNamesAsync(deals);
	}
	public async Task<List<DealDto>> GetForClientAsync(Guid clientId) {
		var deals = await _deals.GetAll().AsNoTracking().Where(d => d.ClientId == clientId).OrderByDescending(d => d.CreationTime).ToListAsync();
		return await WithClientNamesAsync(deals);
	}
	/// <summary>
	/// Reuses the batch mapper with a one-element list and takes its single row; an unknown id
	/// returns null without throwing.
	/// </summary>
	public async Task<DealDto?> GetAsync(Guid id) {
		var deal = await _deals.GetAll().AsNoTracking().FirstOrDefaultAsync(d => d.Id == id);
		return deal == null ? null : (await WithClientNamesAsync([deal]))[0];
	}
	/// <summary>
	/// Checks run in order: non-empty client id, non-blank title, then a client row that exists. A
	/// non-empty Id matching no deal falls through to creation with a fresh Guid rather than the
	/// supplied one.
	/// </summary>
	public async Task<DealDto> SaveAsync(SaveDealDto input) {
		if (input.ClientId == Guid.Empty) {
			throw new AppException("A deal must belong to a client.");
		}
		if (string.IsNullOrWhiteSpace(input.Title)) {
			throw new AppException("A deal needs a title.");
		}
		if (await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == input.ClientId) == null) {
			throw new AppException("Client not found.");
		}
		Deal? existing = input.Id == Guid.Empty ? null : await _deals.GetAll().FirstOrDefaultAsync(d => d.Id == input.Id);
		ConcurrencyArming.ArmFor(_deals, existing, input);
		// ClientId is set only on creation, so an update never moves an existing deal to another
		// client even when input.ClientId differs.
		var deal = existing ?? new Deal {
			Id = Guid.NewGuid(),
			CompanyId = CurrentCompany.CompanyId,
			ClientId = input.ClientId
		};
		// The old property kind and id are captured before being overwritten so
		// SyncPropertyLinkAsync can tell whether the property changed.
		var previousKind = deal.PropertyKind;
		var previousProperty = deal.PropertyId;
		deal.Title = input.Title.Trim();
		deal.PropertyKind = input.PropertyKind;
		deal.PropertyId = input.PropertyId;
		deal.PropertyName = input.PropertyName;
		deal.Amount = input.Amount;
		deal.ExpectedCloseDate = input.ExpectedCloseDate;
		if (existing == null) {
			await _deals.InsertAsync(deal);
		} else {
			await _deals.UpdateAsync(deal);
		}
		// The deal is saved before the link sync because LinkPropertyAsync queries for the deal
		// and throws when it is not stored yet, which would fail for a new deal.
		await _unitOfWork.SaveChangesAsync();
		await _assignments.SetOwnerAsync(new EntityRef(DealSubject, deal.Id), input.AssignedToUserId);
		await SyncPropertyLinkAsync(deal, previousKind, previousProperty);
		return (await WithClientNamesAsync([deal]))[0];
	}
	/// <summary>
	/// Moves the "linked property" key: when the property changed, unlinks the one the deal left,
	/// then links the current one, refreshing its label.
	/// </summary>
	private async Task SyncPropertyLinkAsync(Deal deal, PropertyKind? previousKind, Guid? previousProperty) {
		// Example: a deal moved from apartment A to parking P deletes the (Apartment, A) link,
		// then upserts (Parking, P). With no change only the relink runs, which refreshes the
		// label and clears IsLost on the existing row.
		if (previousProperty != deal.PropertyId || previousKind != deal.PropertyKind) {
			if (previousKind is { } previousPropertyKind && previousProperty is { } previousPropertyId) {
				await UnlinkPropertyAsync(deal.Id, previousPropertyKind, previousPropertyId);
			}
		}
		if (deal.PropertyKind is { } propertyKind && deal.PropertyId is { } propertyId) {
			await LinkPropertyAsync(deal.Id, propertyKind, propertyId, deal.PropertyName ?? string.Empty);
		}
	}
	/// <summary>
	/// Unknown ids are a silent no-op; link rows for the deal are not touched here.
	/// </summary>
	public async Task DeleteAsync(Guid id) {
		var deal = await _deals.GetAll().FirstOrDefaultAsync(d => d.Id == id);
		if (deal == null) {
			return;
		}
		await _deals.DeleteAsync(deal);
		await _unitOfWork.SaveChangesAsync();
	}
	/// <summary>
	/// Loss reason and note are kept only for Lost; every other stage resets them to Other and
	/// null.
	/// </summary>
	public async Task<DealDto> SetStageAsync(Guid id, DealStage stage, LossReason lossReason = LossReason.Other, string? lossNote = null) {
		var deal = await _deals.GetAll().FirstOrDefaultAsync(d => d.Id == id) ?? throw new AppException("Deal not found.");
		deal.Stage = stage;
		if (stage == DealStage.Lost) {
			deal.LossReason = lossReason;
			deal.LossNote = lossNote;
		} else {
			deal.LossReason = LossReason.Other;
			deal.LossNote = null;
		}
		// The first closing time survives a move between Won and Lost, while moving back to an
		// open stage clears it. Example: Won at time T, then Lost keeps T; then Offer sets null.
		deal.ClosedAt = stage is DealStage.Won or DealStage.Lost ? deal.ClosedAt ?? DateTime.Now : null;
		await _deals.UpdateAsync(deal);
		await _unitOfWork.SaveChangesAsync();
		return (await WithClientNamesAsync([deal]))[0];
	}
	/// <summary>
	/// Returns every link of the deal, including those flagged lost, ordered by label.
	/// </summary>
	public async Task<List<DealPropertyDto>> GetLinkedPropertiesAsync(Guid dealId) {
		return await _links.GetAll().AsNoTracking()
			.Where(l => l.DealId == dealId)
			.OrderBy(l => l.PropertyLabel)
			.Select(l => new DealPropertyDto {
				DealId = l.DealId,
				PropertyKind = l.PropertyKind,
				PropertyId = l.PropertyId,
				PropertyLabel = l.PropertyLabel,
				IsLost = l.IsLost
			})
			.ToListAsync();
	}
	/// <summary>
	/// Unions deals reached through link rows with deals whose own PropertyId matches; that second
	/// test compares only the id, not the kind.
	/// </summary>
	public async Task<List<DealDto>> GetDealsForPropertyAsync(PropertyKind kind, Guid propertyId) {
		var dealIds = await _links.GetAll().AsNoTracking()
			.Where(l => l.PropertyKind == kind && l.PropertyId == propertyId)
			.Select(l => l.DealId)
			.ToListAsync();
		var deals = await _deals.GetAll().AsNoTracking()
			.Where(d => dealIds.Contains(d.Id) || d.PropertyId == propertyId)
			.OrderByDescending(d => d.CreationTime)
			.ToListAsync();
		return await WithClientNamesAsync(deals);
	}
    /// <summary>
    /// Upsert keyed by deal, kind and property id; the deal must already be stored or an
    /// AppException is thrown.
    /// </summary>
    public async Task LinkPropertyAsync(Guid dealId, PropertyKind kind, Guid propertyId, string propertyLabel) {
		if (await _deals.GetAll().AsNoTracking().FirstOrDefaultAsync(d => d.Id == dealId) == null) {
			throw new AppException("Affaire introuvable.");
		}
		// An existing link gets the new label and is un-flagged as lost instead of a second row
		// being added.
		var existing = await _links.GetAll().FirstOrDefaultAsync(l => l.DealId == dealId && l.PropertyKind == kind && l.PropertyId == propertyId);
		if (existing != null) {
			existing.PropertyLabel = propertyLabel;
			existing.IsLost = false;
			await _unitOfWork.SaveChangesAsync();
			return;
		}
		await _links.InsertAsync(new DealProperty {
			Id = Guid.NewGuid(),
			CompanyId = CurrentCompany.CompanyId,
			DealId = dealId,
			PropertyKind = kind,
			PropertyId = propertyId,
			PropertyLabel = propertyLabel
		});
		await _unitOfWork.SaveChangesAsync();
	}
	/// <summary>
	/// Removing a link that does not exist is a no-op.
	/// </summary>
	public async Task UnlinkPropertyAsync(Guid dealId, PropertyKind kind, Guid propertyId) {
		var existing = await _links.GetAll().FirstOrDefaultAsync(l => l.DealId == dealId && l.PropertyKind == kind && l.PropertyId == propertyId);
		if (existing == null) {
			return;
		}
		await _links.DeleteAsync(existing);
		await _unitOfWork.SaveChangesAsync();
	}
	/// <summary>
	/// Loads links and deals with tracking, mutates them in memory, and writes everything with one
	/// save at the end. Links whose deal row is not found are skipped.
	/// </summary>
	public async Task OnPropertyReservedAsync(PropertyKind kind, Guid propertyId, Guid buyerClientId, string propertyLabel) {
		var links = await _links.GetAll().Where(l => l.PropertyKind == kind && l.PropertyId == propertyId).ToListAsync();
		if (links.Count == 0) {
			return;
		}
		var dealIds = links.Select(l => l.DealId).ToList();
		var deals = await _deals.GetAll().Where(d => dealIds.Contains(d.Id)).ToListAsync();
		foreach (var link in links) {
			var deal = deals.FirstOrDefault(d => d.Id == link.DealId);
			if (deal == null) {
				continue;
			}
			// The buyer's deal becomes Won only while still open, so a deal already Lost stays
			// Lost. Other clients' deals keep their stage; only their link is flagged lost.
			if (deal.ClientId == buyerClientId) {
				if (deal.Stage != DealStage.Won && deal.Stage != DealStage.Lost) {
					deal.Stage = DealStage.Won;
					deal.ClosedAt = DateTime.Now;
					deal.LossReason = LossReason.Other;
					deal.LossNote = null;
				}
			} else {
				link.IsLost = true;
			}
		}
		await _unitOfWork.SaveChangesAsync();
	}
	/// <summary>
	/// Finds the newest deal for this client and property id (kind is not compared) or creates one
	/// titled with the property name, or a dash when the name is blank. Unlike SaveAsync, no link
	/// row or owner is written here.
	/// </summary>
	public async Task<DealDto> EnsureForPropertyAsync(Guid clientId, PropertyKind kind, Guid propertyId, string propertyName, DealStage stage, decimal? amount = null) {
		if (clientId == Guid.Empty) {
			throw new AppException("A deal must belong to a client.");
		}
		var deal = await _deals.GetAll()
			.Where(d => d.ClientId == clientId && d.PropertyId == propertyId)
			.OrderByDescending(d => d.CreationTime)
			.FirstOrDefaultAsync();
		if (deal == null) {
			deal = new Deal {
				Id = Guid.NewGuid(),
				CompanyId = CurrentCompany.CompanyId,
				ClientId = clientId,
				Title = string.IsNullOrWhiteSpace(propertyName) ? "—" : propertyName,
				PropertyKind = kind,
				PropertyId = propertyId,
				PropertyName = propertyName,
				Amount = amount,
				Stage = stage,
				ClosedAt = stage is DealStage.Won or DealStage.Lost ? DateTime.Now : null
			};
			await _deals.InsertAsync(deal);
		} else {
			// Stages only move forward by RankOf. Example: existing Offer (3) with Contacted (1)
			// stays Offer. Lost ranks -1, so it never replaces an existing stage, while any other
			// stage reopens a Lost deal and clears ClosedAt, e.g. Visit (2) > -1.
			if (RankOf(stage) > RankOf(deal.Stage)) {
				deal.Stage = stage;
				deal.ClosedAt = stage is DealStage.Won or DealStage.Lost ? deal.ClosedAt ?? DateTime.Now : null;
			}
			// Amount and name are overwritten only when supplied, so a caller without them keeps
			// earlier values.
			if (amount is { }) {
				deal.Amount = amount;
			}
			if (!string.IsNullOrWhiteSpace(propertyName)) {
				deal.PropertyName = propertyName;
			}
			await _deals.UpdateAsync(deal);
		}
		await _unitOfWork.SaveChangesAsync();
		return (await WithClientNamesAsync([deal]))[0];
	}
	/// <summary>Funnel rank of a stage; Won ranks highest and Lost ranks below every other stage.</summary>
	private static int RankOf(DealStage stage) => stage switch {
		DealStage.New => 0,
		DealStage.Contacted => 1,
		DealStage.Visit => 2,
		DealStage.Offer => 3,
		DealStage.Reservation => 4,
		DealStage.Won => 5,
		DealStage.Lost => -1,
		_ => 0,
	};
	/// <summary>
	/// Loads stage and amount of every deal into memory, then counts and sums per funnel stage,
	/// with a null amount counting as 0.
	/// </summary>
	public async Task<List<DealStageCountDto>> GetPipelineAsync() {
	    var deals = await _deals.GetAll().AsNoTracking()
	        .Select(d => new { d.Stage, d.Amount })
	        .ToListAsync();
	    return
		    [
			    ..Funnel.Select(stage => new DealStageCountDto {
				    Stage = stage,
				    Count = deals.Count(d => d.Stage == stage),
				    Value = deals.Where(d => d.Stage == stage).Sum(d => d.Amount ?? 0)
			    })
		    ];
	}
    public async Task<DealConversionDto> GetConversionAsync(DateTime? from = null, DateTime? to = null) {
		// Defaults to one year before today. The end is midnight after the 'to' day and is
		// exclusive, so the whole 'to' day is included whatever its time of day.
		DateTime start = from?.Date ?? DateTime.Now.Date.AddYears(-1);
		DateTime end = (to ?? DateTime.Now).Date.AddDays(1);
		var deals = await _deals.GetAll().AsNoTracking()
			.Where(d => d.CreationTime >= start && d.CreationTime < end)
			.Select(d => new { d.Stage, d.Amount, d.CreationTime, d.ClosedAt })
			.ToListAsync();
		var won = deals.Where(d => d.Stage == DealStage.Won).ToList();
		var lost = deals.Where(d => d.Stage == DealStage.Lost).ToList();
		var open = deals.Where(d => d.Stage is not (DealStage.Won or DealStage.Lost)).ToList();
		var decided = won.Count + lost.Count;
		// Uses both won and lost deals that have a closing time; negative spans, where ClosedAt
		// precedes creation, are dropped.
		var daysToClose = won.Concat(lost).Where(d => d.ClosedAt != null).Select(d => (d.ClosedAt!.Value - d.CreationTime).TotalDays).Where(days => days >= 0).ToList();
		return new DealConversionDto {
			Won = won.Count,
			Lost = lost.Count,
			Open = open.Count,
			WonValue = won.Sum(d => d.Amount ?? 0),
			OpenValue = open.Sum(d => d.Amount ?? 0),
			WinRate = decided == 0 ? 0 : (double)won.Count / decided,
			MedianDaysToClose = Median(daysToClose)
		};
	}
	/// <summary>
	/// Example: [4, 1, 3] sorts to [1, 3, 4] and returns 3; [1, 2, 3, 10] returns (2 + 3) / 2 =
	/// 2.5; an empty list returns 0.
	/// </summary>
	private static double Median(List<double> values) {
		if (values.Count == 0) {
			return 0;
		}
		var sorted = values.OrderBy(v => v).ToList();
		var mid = sorted.Count / 2;
		return sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2.0;
	}
	/// <summary>
	/// Runs a fixed number of queries however many deals come in: clients, up to three project
	/// lookups, owners and scores. Output keeps input order, and an empty input returns before any
	/// query.
	/// </summary>
	private async Task<List<DealDto>> WithClientNamesAsync(IReadOnlyList<Deal> deals) {
		if (deals.Count == 0) {
			return [];
		}
		var clientIds = deals.Select(d => d.ClientId).Distinct().ToList();
		// Names are trimmed so a client with an empty first name does not carry a leading space; a
		// client with no row maps to an empty name below.
		var byId = (await _clients.GetAll().AsNoTracking().Where(c => clientIds.Contains(c.Id)).Select(c => new { c.Id, Name = c.FirstName + " " + c.LastName }).ToListAsync()).ToDictionary(n => n.Id, n => n.Name.Trim());
		var projects = await ProjectNamesAsync(deals);
		var dealIds = deals.Select(d => d.Id).ToList();
		var owners = await _assignments.GetOwnersAsync(DealSubject, dealIds);
		var scores = (await _scores.GetAll().AsNoTracking().Where(s => dealIds.Contains(s.DealId)).ToListAsync()).ToDictionary(s => s.DealId);
		return deals.Select(d => new DealDto {
			Id = d.Id,
			RowVersion = d.RowVersion,
			ClientId = d.ClientId,
			ClientName = byId.TryGetValue(d.ClientId, out var name) ? name : string.Empty,
			Title = d.Title,
			Stage = d.Stage,
			PropertyKind = d.PropertyKind,
			PropertyId = d.PropertyId,
			PropertyName = d.PropertyName,
			ProjectName = d.PropertyKind is { } pk && d.PropertyId is { } pid && projects.TryGetValue((pk, pid), out var pname) ? pname : string.Empty,
			Amount = d.Amount,
			ExpectedCloseDate = d.ExpectedCloseDate,
		    Score = d.Score,
		    ScoreExplanation = scores.TryGetValue(d.Id, out LeadScore? score) ? score.Explanation : null,
		    AssignedToUserId = !owners.TryGetValue(d.Id, out var owner) ? null : owner,
			LossReason = d.LossReason,
			LossNote = d.LossNote,
			ClosedAt = d.ClosedAt,
			CreationTime = d.CreationTime,
			IsOpen = d.IsOpen
		}).ToList();
	}
	/// <summary>Resolves each deal's linked property to its project's name — three small queries, one per kind.</summary>
	private async Task<Dictionary<(PropertyKind Kind, Guid Id), string>> ProjectNamesAsync(IReadOnlyList<Deal> deals) {
		// Groups distinct property ids by kind, so only kinds actually present trigger a query.
		// Apartments reach their project through Floor and Bloc, while premises and parkings link
		// to it directly.
		var byKind = deals.Where(d => d.PropertyKind != null && d.PropertyId != null)
			.GroupBy(d => d.PropertyKind!.Value)
			.ToDictionary(g => g.Key, g => g.Select(d => d.PropertyId!.Value).Distinct().ToList());
		var names = new Dictionary<(PropertyKind, Guid), string>();
		if (byKind.TryGetValue(PropertyKind.Apartment, out var apartments)) {
			var rows = await _apartments.GetAll().AsNoTracking()
				.Where(apartment => apartments.Contains(apartment.Id))
				.Select(apartment => new { apartment.Id, Project = apartment.Floor.Bloc.Project.Name })
				.ToListAsync();
			foreach (var row in rows) {
				names[(PropertyKind.Apartment, row.Id)] = row.Project;
			}
		}
		if (byKind.TryGetValue(PropertyKind.Premise, out var premises)) {
			var rows = await _premises.GetAll().AsNoTracking()
				.Where(premise => premises.Contains(premise.Id))
				.Select(premise => new { premise.Id, Project = premise.Project.Name })
				.ToListAsync();
			foreach (var row in rows) {
				names[(PropertyKind.Premise, row.Id)] = row.Project;
			}
		}
		if (byKind.TryGetValue(PropertyKind.Parking, out var parkings)) {
			var rows = await _parkings.GetAll().AsNoTracking()
				.Where(parking => parkings.Contains(parking.Id))
				.Select(parking => new { parking.Id, Project = parking.Project.Name })
				.ToListAsync();
			foreach (var row in rows) {
				names[(PropertyKind.Parking, row.Id)] = row.Project;
			}
		}
		return names;
	}
}
