/*
 * Exposes the quotes domain to the assistant as one tool that lists sent quotes. Build resolves
 * the quote service through the factory only when the tool runs. It then asks for one page of at
 * most 100 sent quotes, filtered by the optional search text, and turns each quote into one text
 * line followed by a total. Argument finds that search text under whichever accepted argument name
 * carries a value.
 */
using CytaVex.Modularity;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales;

/// <summary>Outils d'assistant du module Ventes (domaine « devis »).</summary>
public static class SalesAiTools
{
    /// <summary>Droit de consultation des devis.</summary>
    public const string Permission = "Permissions.Ventes.Devis.View";

    /// <summary>Construit les outils d'assistant des devis.</summary>
    public static IEnumerable<IAiTool> Build(Func<IQuoteAppService> quotes)
    {
        yield return new DelegateAiTool(
            name: "devis_en_cours",
            description:
            "Les devis en cours (envoyés, en attente de la réponse du client) : numéro, client, bien, prix proposé, validité. Paramètre : recherche (client, bien ou numéro, optionnel — sans lui, tous les devis envoyés).",
            runningLabel: "Je consulte les devis en cours",
            requiredPermission: Permission,
            run: async (arguments, _) =>
            {
                // The first non-blank value among these keys wins, in this order. With {"client":
                // " Dupont "} the search is "Dupont"; with none set it is null, and no search
                // filter is sent.
                var wanted = Argument(arguments, "recherche", "client", "bien", "parametres");
                var scope = wanted is null ? "tous les devis envoyés" : $"« {wanted} »";

                // The factory is called on each run, so every call uses the service it returns at
                // that moment. Only the first 100 quotes come back, while TotalCount counts every
                // match: 130 sent quotes give 100 lines and then "total : 130".
                var page = await quotes().GetPagedAsync(new PagedQuoteRequestDto
                {
                    SkipCount = 0,
                    MaxResultCount = 100,
                    Status = QuoteStatus.Sent,
                    Search = wanted
                });
                var found = page.Items.ToList();

                // An empty result still returns one line that names the scope, so the assistant
                // gets an explicit answer rather than an empty list.
                if (found.Count == 0)
                    return new AiToolResult(new[] { $"aucun devis en cours — {scope}" }, false, $"devis en cours, {scope}");

                // Each line starts with a link token, so the number opens that quote's overview.
                var lines = found.Select(static q => $"[[quote:{q.Id}|{q.Number}]] — {q.ClientName} — {q.PropertyLabel} — " +
                                                     $"{q.ProposedPrice:N0}" +
                                                     (q.DiscountPercent > 0 ? $" (remise {q.DiscountPercent:0.##} %)" : "") +
                                                     $" — valable jusqu'au {q.ValidUntil:dd/MM/yyyy}").ToList();
                lines.Add($"total : {page.TotalCount}");

                return new AiToolResult(lines, false, $"devis en cours, {scope} ({page.TotalCount})");
            });
    }

    /// <summary>Valeur d'un argument selon ses noms possibles.</summary>
    private static string? Argument(IReadOnlyDictionary<string, string> arguments, params string[] keys)
    {
        foreach (var key in keys)
            if (arguments.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                return value.Trim();

        return null;
    }
}
