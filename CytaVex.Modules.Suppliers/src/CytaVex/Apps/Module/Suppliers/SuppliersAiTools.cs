/*
 * Builds one AI tool that only proposes creating a supplier. It parses the free-text "parametres"
 * argument into a company name and phone. When no name is found, it asks for one. Otherwise it
 * returns a pending action, and the supplier is created only if that action's callback runs. The
 * service factory is called only inside that callback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Modularity;
using CytaVex.Suppliers;

namespace CytaVex.Apps.Module.Suppliers;

public static class SuppliersAiTools
{
    /// <summary>
    /// This is an iterator method, so the tool is created when the sequence is enumerated. Each
    /// enumeration yields a new tool.
    /// </summary>
    public static IEnumerable<IAiTool> Build(System.Func<ISupplierAppService> suppliers)
    {
        yield return new DelegateAiTool("proposer_fournisseur", "PROPOSE la création d'une fiche fournisseur — rien n'est créé sans confirmation. Paramètres : la raison sociale, puis le téléphone s'il est connu.", "Je prépare la fiche fournisseur", "Permissions.Suppliers.Suppliers.Create", (arguments, _) =>
        {
            // A missing key leaves brut null, which ParseFournisseur treats as no name.
            arguments.TryGetValue("parametres", out var brut);
            var parsed = ParseFournisseur(brut);
            if (parsed is null)
            {
                return Task.FromResult(AiToolResult.NeedsPrecision("La raison sociale du fournisseur ?"));
            }

            var (name, phone) = parsed.Value;
            // For example, name "Dupont SA" with no phone gives the summary "Fournisseur « Dupont
            // SA »".
            var resume = $"Fournisseur « {name} »" + (phone.Length > 0 ? $", tél. {phone}" : "");
            var result = new AiToolResult([$"{resume} — en attente de votre confirmation."], false, "proposition de fournisseur, rien n'est créé sans confirmation")
            {
                Action = new AiPendingAction(resume,
                    AiActionTarget.Completes("Achats › Fournisseurs"),
                    async () =>
                    {
                        // Each confirmed creation gets a fresh Guid as its id.
                        await suppliers().CreateAsync(new Supplier { Id = System.Guid.NewGuid(), CompanyName = name, Phone = phone });
                        return $"Fournisseur créé : {name}.";
                    })
                {
                    // The phone field is listed only when a phone was parsed.
                    Transmitted = phone.Length > 0 ? new[] { new AiActionField("Raison sociale", name), new AiActionField("Téléphone", phone) } : new[] { new AiActionField("Raison sociale", name) }
                }
            };
            return Task.FromResult(result);
        });
    }

    /// <summary>Les mots d'au moins deux chiffres (avec éventuellement - . /) forment le téléphone ;
    /// les autres forment la raison sociale. Sans raison sociale, rien n'est retourné.</summary>
    public static (string Name, string Phone)? ParseFournisseur(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var name = new List<string>();
        var phone = new List<string>();
        // A null separator array splits on whitespace, and empty pieces are dropped.
        foreach (var token in text.Split(((char[])null!), System.StringSplitOptions.RemoveEmptyEntries))
        {
            // Leading and trailing commas, semicolons and periods are removed before
            // classification.
            var clean = token.Trim(',', ';', '.');
            // For example, "Dupont SA, 01-23-45" gives name tokens "Dupont" and "SA" and phone
            // token "01-23-45". A token with only one digit, such as "A1", counts as part of the
            // name.
            var looksLikePhone = clean.Count(char.IsDigit) >= 2 && clean.All(c => char.IsDigit(c) || c is '-' or '.' or '/');
            (looksLikePhone ? phone : name).Add(clean);
        }

        // Several phone tokens are joined with spaces. For example, "01 23" becomes the phone "01
        // 23".
        return name.Count == 0 ? null : (string.Join(' ', name), string.Join(' ', phone));
    }
}
