/*
 * Builds the context for a quick action that asks for a French analysis of one supplier's overdue
 * payments. GatherAsync gets the due service from the injected factory, loads the supplier's
 * schedule, keeps the late rows that still have a balance, and sorts them oldest first. It returns
 * either a single "nothing overdue" entry or a summary followed by one keyed line per row, each
 * with an empty second list.
 */
using System.Globalization;
using CytaVex.Modularity;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases;

/// <summary>
/// The supplier-chasing sheet's "Analyser les retards": triage the overdue
/// schedule — what is oldest, what weighs most, and where to start chasing. Gathers the
/// overdue rows (due date already past, remaining balance still open).
/// </summary>
public sealed class AnalyseOverdueAction : IAiQuickAction
{
	/// <summary>
	/// Factory invoked on every GatherAsync call, so the service is obtained per call rather than
	/// held.
	/// </summary>
	private readonly System.Func<ISupplierDueAppService> dues;

	public AnalyseOverdueAction(System.Func<ISupplierDueAppService> dues) => this.dues = dues;

	public string EntityType => "supplier";

	public string TitleKey => "AiActionAnalyseOverdue";

	public string RequiredPermission => "Permissions.Achats.BonCommande.View";

	public string Purpose =>
		"Analyse les retards de paiement de ce fournisseur : ce qui est le plus ancien, "
		+ "ce qui pèse le plus, et par quoi commencer. En français, en quelques phrases.";

	public async System.Threading.Tasks.Task<AiActionContext> GatherAsync(
		System.Guid entityId, CancellationToken cancellationToken = default)
	{
		var schedule = await this.dues().GetScheduleAsync(entityId, false, null, null);
		var today = System.DateTime.Today;
		// Both conditions are needed: a row that is late but fully paid, or open but not late, is
		// left out.
		var overdue = schedule.Dues
			.Where(due => due.DaysLate > 0 && due.Remaining > 0m)
			.OrderByDescending(due => due.DaysLate)
			.ToList();

		if (overdue.Count == 0)
		{
			return new AiActionContext(
				new Dictionary<string, string>
				{
					["retards"] = "aucune échéance en retard à ce jour",
					["arrêté au"] = today.ToString("dd/MM/yyyy"),
				},
				System.Array.Empty<string>());
		}

		var situation = new Dictionary<string, string>
		{
			["arrêté au"] = today.ToString("dd/MM/yyyy"),
			["échéances en retard"] = overdue.Count.ToString(CultureInfo.InvariantCulture),
			["total en retard"] = AiToolFormat.Amount(overdue.Sum(due => due.Remaining)),
		};
		var index = 1;
		// Caps the listing at the 20 most-late rows.
		foreach (var due in overdue.Take(20))
		{
			// Post-increment gives keys "retard 1", "retard 2" and so on, in the sorted order.
			situation[$"retard {index++}"] =
				$"{due.Label} — échue le {due.DueDate:dd/MM/yyyy}, {due.DaysLate} jours de retard, " +
				$"restant {AiToolFormat.Amount(due.Remaining)}";
		}

		return new AiActionContext(situation, System.Array.Empty<string>());
	}
}
