/*
 * Builds the assistant's CRM tools: a read tool that summarises the deal pipeline by stage, and an
 * action tool that turns free text into a proposed deal for one existing client. Both receive
 * their services as factories, which are only called when a tool runs. The action tool parses its
 * "parametres" argument with ParseAffaire, then searches clients, and only when exactly one client
 * matches does it return a result carrying a pending action whose callback saves the deal. Label
 * turns stages into French display names.
 */
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm;

/// <summary>
/// The CRM data the assistant may read, and the actions it may propose. Lazy, so the module
/// loads stay cheap.
/// </summary>
public static class CrmAiTools
{
    /// <summary>The read tools.</summary>
    public static IEnumerable<IAiTool> Build(Func<IDealAppService> deals)
    {
        yield return new DelegateAiTool(
            "pipeline_affaires",
            "Le pipeline commercial : combien d'affaires à chaque étape, et pour quel montant.",
            "Je consulte le pipeline commercial",
            "Permissions.Clients.Clients.View",
            async (_, _) =>
            {
                var stages = await deals().GetPipelineAsync();
                // An empty pipeline gets its own "vide" summary; when stages exist but all have
                // zero deals, the filter below leaves no lines under the "aujourd'hui" summary.
                if (stages.Count == 0)
                {
                    return new AiToolResult([], false, "pipeline des affaires — vide");
                }

                // Each line reads like "Ouvertes — 3 affaire(s), <amount>", with the amount
                // formatted by AiToolFormat.
                var lines = stages
                    .Where(stage => stage.Count > 0)
                    .Select(stage => $"{Label(stage.Stage)} — {stage.Count} affaire(s), {AiToolFormat.Amount(stage.Value)}")
                    .ToList();
                return new AiToolResult(lines, false, "pipeline des affaires, aujourd'hui");
            });
    }

    /// <summary>Builds the actions : the ones that CHANGE something, kept pending until
    /// their confirmation.</summary>
    public static IEnumerable<IAiTool> BuildActions(
        Func<IDealAppService> deals,
        Func<IClientAppService> clients)
    {
        yield return new DelegateAiTool(
            "proposer_affaire",
            "PROPOSE la création d'une affaire commerciale pour un client EXISTANT — rien n'est créé sans confirmation. Paramètres : le titre, puis « pour » suivi du nom du client, et le montant s'il est connu (ex. « F3 Les Pins pour Durand 30000000 »).",
            "Je prépare l'affaire",
            "Permissions.Clients.Clients.Create",
            async (arguments, _) =>
            {
                // A missing "parametres" key passes null, which ParseAffaire rejects, so the user
                // is asked for the title and client.
                var parsed = ParseAffaire(arguments.TryGetValue("parametres", out var value) ? value : null);
                if (parsed is null)
                {
                    return AiToolResult.NeedsPrecision("Le titre, puis « pour » et le nom du client ?");
                }

                var (title, query, amount) = parsed.Value;
                // The search is capped at 10 results, and only a single hit lets the proposal go
                // on.
                var found = await clients().GetClientsBySearchAsync(query, 10);

                if (found.Count == 0)
                {
                    return AiToolResult.NeedsPrecision($"Aucun client « {query} » — quel client ?");
                }

                if (found.Count > 1)
                {
                    // At most five of the matching names are listed, so the user can pick one.
                    return AiToolResult.NeedsPrecision(
                        $"Plusieurs clients possibles : {string.Join(", ", found.Take(5).Select(client => client.FullName))} — lequel ?");
                }

                var client = found[0];
                // The amount part is added to the label only when one was parsed, e.g. "Affaire «
                // F3 » pour Durand" with no amount.
                var label = $"Affaire « {title} » pour {client.FullName}{(amount.HasValue ? $", {AiToolFormat.Amount(amount.Value)}" : "")}";

                // Nothing is written yet: the result only carries the pending action, and its
                // callback below does the save.
                return new AiToolResult(
                        [$"{label} — en attente de votre confirmation."],
                        false,
                        "proposition d'affaire, rien n'est créé sans confirmation")
                    {
                        Action = new AiPendingAction(label, AiActionTarget.Completes("CRM › Affaires"), async () =>
                        {
                            // This runs only when the pending action is executed, with the title,
                            // client id and amount captured when it was proposed.
                            await deals().SaveAsync(new SaveDealDto
                            {
                                Id = Guid.Empty,
                                ClientId = ((EntityDto<Guid>)client).Id,
                                Title = title,
                                Amount = amount
                            });
                            return $"Affaire créée : {title}, pour {client.FullName}.";
                        })
                        {
                            // The transmitted fields mirror the label, so Montant appears only
                            // when an amount was parsed.
                            TraceClientId = ((EntityDto<Guid>)client).Id,
                            Transmitted = amount is null
                                ? [new AiActionField("Titre", title), new AiActionField("Client", client.FullName)]
                                : [new AiActionField("Titre", title), new AiActionField("Client", client.FullName), new AiActionField("Montant", AiToolFormat.Amount(amount.Value))]
                        }
                    };
            });
    }

    /// <summary>Splits « F3 Les Pins pour Durand 30000000 » into (« F3 Les Pins », « Durand », 30000000) :
    /// the 1st « pour » is the client marker, and a number of at least four digits after it is the amount.</summary>
    public static (string Title, string Query, decimal? Amount)? ParseAffaire(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Only the first " pour " splits, e.g. "F3 Les Pins pour Durand 30000000" gives "F3 Les
        // Pins" and "Durand 30000000"; any later " pour " stays in the client part.
        var parts = text.Split(" pour ", 2, StringSplitOptions.TrimEntries);
        if (parts.Length != 2 || parts[0].Length == 0 || parts[1].Length == 0)
        {
            return null;
        }

        decimal? amount = null;
        var nameTokens = new List<string>();
        // A null separator splits on any whitespace.
        foreach (var token in parts[1].Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            // Only the first all-digit token of four or more digits becomes the amount, so "F3" or
            // "123" stay in the name, and so does a second long number.
            if (amount is null && token.Length >= 4 && token.All(char.IsDigit) && decimal.TryParse(token, out var value))
            {
                amount = value;
                continue;
            }

            // Trailing commas and dots are trimmed, so "Durand," searches as "Durand".
            nameTokens.Add(token.Trim(',', '.'));
        }

        // If the client part held only the amount, no name is left and the parse fails.
        return nameTokens.Count == 0 ? null : (parts[0], string.Join(' ', nameTokens), amount);
    }

    /// <summary>
    /// Any stage not listed falls back to its enum name.
    /// </summary>
    private static string Label(DealStage stage) => stage switch
    {
        DealStage.Open => "Ouvertes",
        DealStage.Qualified => "Qualifiées",
        DealStage.VisitDone => "Visite faite",
        DealStage.OfferMade => "Offre posée",
        DealStage.Negotiation => "En négociation",
        DealStage.Won => "Gagnées",
        DealStage.Lost => "Perdues",
        _ => stage.ToString()
    };
}
