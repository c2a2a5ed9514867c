/*
 * Recomputes a conversion score for each deal whose client has activity newer than its stored
 * score. SweepAsync walks all deals and hands each one to ScoreOneAsync. ScoreOneAsync computes
 * the facts in code: stage, age, visit counts and budget matches. It sends these to the AI client
 * and passes the reply through Parse, which accepts only a JSON object with a numeric score. A
 * score is written only when an explanation comes back, and it is saved to the LeadScore row and
 * copied onto the Deal row in one SaveChangesAsync.
 */
using System.Text.Json;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;

namespace CytaVex.Apps.Module.Crm.Services;

/// <summary>
/// Micro-service : recalcule le score de conversion des affaires dont l'activité a changé.
/// Candidatures : celle d'un contact est-elle mûre pour une affaire ? Facts-only — l'étape,
/// l'ancienneté, les visites et la correspondance de budget sont calculés côté code ; le
/// modèle écrit la phrase d'explication (obligatoire), réutilisée tant qu'aucune activité
/// nouvelle n'arrive. Sans « claim » — un score n'engage personne.
/// </summary>
public class LeadScoringService : ILeadScoringService
{
    private const string ScoringModel = "claude-haiku-4-5";

    private readonly AiClient _ai;
    private readonly AiGate _gate;
    private readonly IDealAppService _deals;
    private readonly IPartyInteractionAppService _interactions;
    private readonly IPropertyMatchingAppService _matching;
    private readonly IRepository<LeadScore, Guid> _scores;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Deal, Guid> _dealRows;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// The delegate is read at the start of every sweep, so a change to the setting applies on the
    /// next sweep. When the caller supplies none, it falls back to DefaultEnabled.
    /// </summary>
    private readonly Func<bool> _enabled;

    public LeadScoringService(AiClient ai, AiGate gate, IDealAppService deals,
        IPartyInteractionAppService interactions, IPropertyMatchingAppService matching,
        IRepository<LeadScore, Guid> scores, IRepository<Client, Guid> clients,
        IRepository<Deal, Guid> dealRows, IUnitOfWork unitOfWork, Func<bool>? enabled = null)
    {
        _ai = ai; _gate = gate; _deals = deals; _interactions = interactions; _matching = matching;
        _scores = scores; _clients = clients; _dealRows = dealRows; _unitOfWork = unitOfWork;
        _enabled = enabled ?? DefaultEnabled;
    }

    private static bool DefaultEnabled()
    {
        try { return AppSettingsManager.Instance.Settings.AiLeadScoringEnabled; }
        catch (Exception) { return false; } // pas de stockage de réglages (ex. tests)
    }

    /// <summary>Balaie les affaires ; score les candidats fraîchement modifiés.</summary>
    public async Task<(int Scored, int Skipped)> SweepAsync(CancellationToken cancellationToken = default)
    {
        // When either the setting or the gate says no, the sweep touches no deal and reports zero
        // skipped as well as zero scored.
        if (!_enabled() || !_gate.IsAvailable)
        {
            return (0, 0);
        }
        var deals = await _deals.GetAllAsync(true);
        var scored = 0;
        var skipped = 0;
        foreach (var deal in deals)
        {
            // The check runs before each deal, so a cancelled sweep throws instead of returning
            // partial counts.
            cancellationToken.ThrowIfCancellationRequested();
            // Skipped counts every false result: missing client, empty timeline, score already
            // current, failed AI call, or a reply with no usable explanation.
            if (await ScoreOneAsync(deal, cancellationToken)) scored++; else skipped++;
        }
        return (scored, skipped);
    }

    private async Task<bool> ScoreOneAsync(DealDto deal, CancellationToken cancellationToken)
    {
        var client = await _clients.FirstOrDefaultAsync(candidate => candidate.Id == deal.ClientId);
        if (client is null) return false;
        var timeline = await _interactions.GetTimelineAsync(PartyRef.Client(deal.ClientId));
        if (timeline.Count == 0) return false; // rien à juger — pas d'hallucination
        var existing = await _scores.FirstOrDefaultAsync(score => score.DealId == deal.Id);
        var lastActivity = timeline.Max(interaction => interaction.OccurredAt);
        // A score is current when it was taken at or after the newest interaction. For example, a
        // score taken at 10:00 after a 09:30 call is kept, and a new visit at 11:00 triggers a
        // rescore.
        if (existing is not null && existing.ScoredAt >= lastActivity) return false; // déjà à jour

        var today = DateTime.Today;
        // Visits and meetings are counted together as one fact.
        var visits = timeline.Count(interaction => interaction.Type is InteractionType.Visit or InteractionType.Meeting);
        var noAnswers = timeline.Count(interaction => interaction.Outcome == InteractionOutcome.NoAnswer);
        // The gap is measured between calendar dates, so an interaction at 23:50 yesterday gives
        // 1.
        var daysSinceLast = (int)(today - lastActivity.Date).TotalDays;
        var matchedProperties = 0;
        // Budget matching runs only when a maximum is declared, and the minimum is an optional
        // lower bound. With 5M–8M, a 6M property counts while 4M and 9M do not; with no minimum,
        // 4M counts. At most 200 available properties are examined.
        if (client.BudgetMax is { } budgetMax)
        {
            var available = await _matching.SearchAvailableAsync(search: string.Empty, client.PreferredPropertyKind, maxResults: 200);
            matchedProperties = available.Count(property =>
                property.Price <= budgetMax && (client.BudgetMin is not { } budgetMin || property.Price >= budgetMin));
        }

        var answer = await _ai.AskAsync(new AiRequest(
            Purpose: "scoring d'affaire CRM",
            Facts: new Dictionary<string, string>
            {
                ["étape"] = deal.Stage.ToString(),
                ["ancienneté de l'affaire en jours"] = ((int)(today - deal.CreationTime.Date).TotalDays).ToString(),
                ["interactions"] = timeline.Count.ToString(),
                ["visites et rendez-vous"] = visits.ToString(),
                ["appels sans réponse"] = noAnswers.ToString(),
                ["jours depuis le dernier contact"] = daysSinceLast.ToString(),
                ["source du contact"] = client.Source.ToString(),
                ["budget déclaré"] = client.BudgetMax is { } max
                    ? $"{client.BudgetMin ?? 0:N0}–{max:N0} DA" : "non déclaré",
                ["biens disponibles dans le budget"] = matchedProperties.ToString(),
                ["consigne"] = "Estime la probabilité de conversion de cette affaire immobilière et rends " +
                               "UNIQUEMENT un JSON : {\"score\":0-100,\"explanation\":string}. L'explication " +
                               "est OBLIGATOIRE, une phrase courte en français citant les faits déterminants " +
                               "(ex. « budget aligné, 2 visites, 12 j sans relance »)."
            },
            OwnerType: "deal", OwnerId: deal.Id, Model: ScoringModel), cancellationToken);
        // On a failed call, any existing score is left untouched and is retried on the next sweep.
        if (!answer.Succeeded) return false;
        // A null parse becomes the default tuple, whose null explanation is rejected on the next
        // line.
        var (score, explanation) = Parse(answer.Text) ?? default;
        if (string.IsNullOrWhiteSpace(explanation)) return false; // sans explication, pas de score

        // A new row is inserted before its fields are filled. The values are persisted by the
        // SaveChangesAsync below, along with the deal row.
        if (existing is null)
        {
            existing = new LeadScore { Id = Guid.NewGuid(), CompanyId = client.CompanyId, DealId = deal.Id };
            await _scores.InsertAsync(existing);
        }
        existing.Score = Math.Clamp(score, 0, 100);
        existing.Explanation = explanation.Trim();
        // This timestamp is what the freshness check compares against the newest interaction on
        // later sweeps.
        existing.ScoredAt = DateTime.Now;
        existing.Model = answer.Model;
        var row = await _dealRows.FirstOrDefaultAsync(row => row.Id == deal.Id);
        // A missing deal row does not prevent the score itself from being saved.
        if (row is not null) row.Score = existing.Score; // recopié sur l'affaire pour le tri rapide du pipeline
        await _unitOfWork.SaveChangesAsync();
        return true;
    }

    /// <summary>JSON strict ; tout autre format → null (pas de score inventé).</summary>
    private static (int Score, string Explanation)? Parse(string text)
    {
        try
        {
            var body = text.Trim();
            // For a fenced reply, the opening fence line and everything from the last fence onward
            // are removed. Without a newline or a closing fence, the text is left as is.
            if (body.StartsWith("```"))
            {
                var start = body.IndexOf('\n');
                var end = body.LastIndexOf("```", StringComparison.Ordinal);
                if (start >= 0 && end > start) body = body[(start + 1)..end];
            }
            // Malformed or empty text throws JsonException here, which is caught below and gives
            // null.
            var root = JsonDocument.Parse(body.Trim()).RootElement;
            // The score must be a JSON number, so a quoted "72" or a missing score yields null.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("score", out var scoreElement)
                || scoreElement.ValueKind != JsonValueKind.Number
                || !scoreElement.TryGetDecimal(out var score))
            {
                return null;
            }
            // A missing or non-string explanation becomes empty, which the caller treats as no
            // score.
            var explanation = root.TryGetProperty("explanation", out var explanationElement)
                && explanationElement.ValueKind == JsonValueKind.String
                ? explanationElement.GetString() ?? string.Empty : string.Empty;
            // Decimal scores are truncated toward zero, e.g. 72.9 gives 72; a number too large for
            // decimal is no score, and one beyond 0–100 is brought into it before the cast.
            return ((int)Math.Clamp(score, 0, 100), explanation);
        }
        catch (JsonException)
        {
            // Only JSON errors become null, and any other exception reaches the caller.
            return null;
        }
    }
}
