using CytaVex.Clients;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients;

/// <summary>
/// Drafts a payment reminder for a client.
///
/// <para>Everything it says reads the statement, so the model cannot
/// invent a date, an amount or a property and nobody has to proofread
/// the names. The system writes those; the words around them are
/// composed.</para>
///
/// <para>The level is not the model's to choose. It asks for a specific
/// one. The model is told both the degree it was asked for and the one
/// the thresholds would advise for the age of the oldest arrears, so it
/// can tell a request that goes further than the schedule from one that
/// follows it.</para>
/// </summary>
public sealed class DunningDraftAction(
    Func<IClientStatementService> statements,
    DunningLevel level = DunningLevel.Courteous,
    DunningThresholds? thresholds = null) : IAiQuickAction
{
    private readonly Func<IClientStatementService> _statements = statements;
    private readonly DunningLevel _level = level;
    private readonly DunningThresholds _thresholds = thresholds ?? DunningThresholds.Default;

    public string EntityType => "client";

    /// <summary>
    /// An unrecognised level falls back to the courteous wording here, in Purpose and in Label
    /// alike.
    /// </summary>
    public string TitleKey => _level switch
    {
        DunningLevel.Firm => "AiActionDunningFirm",
        DunningLevel.FormalNotice => "AiActionDunningFormalNotice",
        _ => "AiActionDunningCourteous",
    };

    /// <summary>A letter to a tenant needs the same clearance as reading
    /// the account it is based on — the statement is on that screen, so
    /// nobody needs a key they could not otherwise use.</summary>
    public string RequiredPermission => "Permissions.Clients.Clients.View";

    /// <summary>Only the formal notice has a manner of sending: it goes
    /// by registered letter. The polite reminder and the firm one are
    /// free to choose.</summary>
    public AiActionChannel Channel =>
        _level == DunningLevel.FormalNotice ? AiActionChannel.Letter : AiActionChannel.Text;

    public string Purpose => _level switch
    {
        DunningLevel.Firm =>
            "Rédige une relance ferme en français : constate le retard, rappelle les sommes "
            + "et demande une date de règlement. Courtois mais sans détour.",
        DunningLevel.FormalNotice =>
            "Rédige une mise en demeure en français. Reprends exactement les sommes et les dates "
            + "fournies. Termine par la mention « Document à faire relire par un professionnel du " +
            "droit avant envoi. »",
        _ =>
            "Rédige une relance courtoise en français : un rappel aimable, sans supposer de "
            + "mauvaise foi. Le client a peut-être simplement oublié.",
    };

    public async Task<AiActionContext> GatherAsync(
        Guid entityId, CancellationToken cancellationToken = default)
    {
        var statements = _statements();
        var account = await statements.BuildAsync(entityId);

        // Keeps only lines flagged overdue that still carry a balance, oldest first, so the
        // numbered entries and the cap below favour the longest-standing arrears.
        var overdue = account.Properties
            .SelectMany(property => property.Lines
                .Where(line => line.IsOverdue && line.Due > line.Paid)
                .Select(line => (property: property.Name, line)))
            .OrderBy(row => row.line.Date)
            .ToList();

        var facts = new Dictionary<string, string>
        {
            ["client"] = account.ClientName,
        };

        if (overdue.Count == 0)
        {
            // With nothing owed, the degree facts are left out and the model is told not to write
            // a reminder.
            return new AiActionContext(facts, new[] { "aucune échéance en retard — n'écris pas de relance" });
        }

        var today = DateTime.Today;
        // The advice rests on the single oldest arrear, not on the total. Age counts whole days,
        // so an instalment due on 1 March is 30 days old on 31 March. A line without a date, or
        // one dated in the future, counts as 0.
        var oldest = overdue.Max(row => Age(row.line.Date, today));
        facts["degré demandé"] = Label(_level);
        facts["degré conseillé par l'ancienneté"] =
            _thresholds.Advise(oldest) is { } advised ? Label(advised) : "aucun — le retard est trop récent pour relancer";
        facts["retard le plus ancien"] = $"{oldest} jours";
        // The total covers every overdue line, including any beyond the twenty listed below.
        facts["total dû"] = AiToolFormat.Amount(overdue.Sum(row => row.line.Due - row.line.Paid));

        int index = 1;
        // At most twenty instalments are listed. The running index keeps each key distinct in the
        // dictionary.
        foreach (var (property, line) in overdue.Take(20))
        {
            facts[$"échéance {index++}"] =
                $"{property} — {line.Label} — échue le {line.Date:dd/MM/yyyy}, "
                + $"restant {AiToolFormat.Amount(line.Due - line.Paid)}";
        }

        return new AiActionContext(facts, Array.Empty<string>());
    }

    private static int Age(DateTime? due, DateTime today) =>
        due is { } d ? Math.Max(0, (today - d.Date).Days) : 0;

    /// <summary>Named in the prompt because the model's word for it is
    /// what the person reads.</summary>
    private static string Label(DunningLevel value) => value switch
    {
        DunningLevel.Firm => "ferme",
        DunningLevel.FormalNotice => "mise en demeure",
        _ => "courtoise",
    };
}
