/*
 * Builds the assistant's client tools and quick-action lists. Each tool is a DelegateAiTool with a
 * name, a description, a short progress text, a permission string and a handler that reads the
 * single "parametres" argument. The search tool returns up to ten contacts as a table. The balance
 * tool requires exactly one match and tabulates the statement per property with a total row. The
 * proposal tool splits free text into names and a phone and returns a pending action that creates
 * the contact only when that action is run. Because the service factories are called inside the
 * handlers, each call resolves its services at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients;

/// <summary>
/// The assistant's client tools: find a contact, read his balance, propose a new contact card.
/// Service factories are called once per tool call.
/// </summary>
public static class ClientsAiTools
{
    public static IEnumerable<IAiTool> Build(Func<IClientAppService> clients, Func<IClientStatementService> statements)
    {
        yield return new DelegateAiTool("chercher_client",
            "Cherche des contacts par nom ou téléphone. Paramètre : le texte cherché.",
            "Je cherche le contact", "Permissions.Clients.Clients.View",
            async (arguments, _) =>
            {
                // A missing argument leaves text null, and the white-space check below covers both
                // null and blank.
                arguments.TryGetValue("parametres", out var text);
                if (string.IsNullOrWhiteSpace(text))
                    return AiToolResult.NeedsPrecision("Quel contact ?");
                // The search text is trimmed and at most ten contacts are asked for.
                var found = await clients().GetClientsBySearchAsync(text.Trim(), 10);
                if (found.Count == 0)
                    return AiToolResult.Nothing;
                return AiToolResult.FromTable(new AiTable(
                    ["Contact", "Téléphone", "Courriel"],
                    found.Select(c => (IReadOnlyList<AiCell>)[new AiCell(c.FullName ?? $"{c.FirstName} {c.LastName}"),
                        new AiCell(c.Phone ?? ""), new AiCell(c.Email ?? "")]).ToList()), "contacts trouvés");
            });

        yield return new DelegateAiTool("solde_client",
            "Donne le solde d'un contact par bien : prix, réglé, reste à régler. Paramètre : le nom du contact.",
            "Je calcule le solde", "Permissions.Clients.Clients.View",
            async (arguments, _) =>
            {
                arguments.TryGetValue("parametres", out var text);
                if (string.IsNullOrWhiteSpace(text))
                    return AiToolResult.NeedsPrecision("Le solde de quel contact ?");
                // Only two results are requested, one more than needed, which is enough to tell a
                // single match from several.
                var found = await clients().GetClientsBySearchAsync(text.Trim(), 2);
                // Two matches are not guessed between: the name must be precised.
                if (found.Count != 1)
                    return found.Count == 0 ? AiToolResult.Nothing : AiToolResult.NeedsPrecision("Plusieurs contacts correspondent : lequel ?");
                var statement = await statements().BuildAsync(found[0].Id);
                var rows = statement.Properties
                    .Select(p => (IReadOnlyList<AiCell>)[new AiCell(p.Name), new AiCell(AiToolFormat.Amount(p.TotalPrice)),
                        new AiCell(AiToolFormat.Amount(p.Paid)), new AiCell(AiToolFormat.Amount(p.Outstanding), p.Outstanding > 0 ? -1 : 0)])
                    .Append([new AiCell("Total"), new AiCell(AiToolFormat.Amount(statement.TotalPrice)),
                        new AiCell(AiToolFormat.Amount(statement.TotalPaid)), new AiCell(AiToolFormat.Amount(statement.Outstanding), statement.Outstanding > 0 ? -1 : 0)])
                    .ToList();
                return AiToolResult.FromTable(new AiTable(["Bien", "Prix", "Réglé", "Reste"], rows), $"solde de {statement.ClientName}");
            });

        yield return new DelegateAiTool("proposer_client",
            "PROPOSE la création d'une fiche contact — rien n'est créé sans confirmation. Paramètres : prénom, nom, puis le téléphone.",
            "Je prépare la fiche contact", "Permissions.Clients.Clients.Create",
            (arguments, _) =>
            {
                arguments.TryGetValue("parametres", out var text);
                // A null separator array splits on white space, and empty entries are dropped.
                var words = (text ?? "").Split((char[])null!, StringSplitOptions.RemoveEmptyEntries);
                // A word with two or more digits counts as part of the phone. "Jean Dupont 06 12
                // 34" gives the phone "06 12 34" and the names Jean and Dupont. A word such as
                // "A1", with one digit, stays a name.
                var phone = string.Join(' ', words.Where(w => w.Count(char.IsDigit) >= 2));
                var names = words.Where(w => w.Count(char.IsDigit) < 2).ToList();
                // A card needs a first name, a last name and a phone, as the quick form does.
                if (names.Count < 2 || phone.Length == 0)
                    return Task.FromResult(AiToolResult.NeedsPrecision("Le prénom, le nom et le téléphone du contact ?"));
                // The first name word is the first name and the rest form the last name, so "Marie
                // Claire Martin" gives "Marie" and "Claire Martin".
                var firstName = names[0];
                var lastName = string.Join(' ', names.Skip(1));
                var resume = $"Contact « {firstName} {lastName} », tél. {phone}";
                var result = new AiToolResult([$"{resume} — en attente de votre confirmation."], false, "proposition de contact, rien n'est créé sans confirmation")
                {
                    Action = new AiPendingAction(resume, AiActionTarget.Completes("CRM › Clients"), async () =>
                    {
                        await clients().CreateAsync(new CreateClientDto { FirstName = firstName, LastName = lastName, Phone = phone });
                        return $"Contact créé : {firstName} {lastName}.";
                    })
                    {
                        // The fields listed with the proposal, in the same values that the
                        // creation call will send.
                        Transmitted = [new AiActionField("Prénom", firstName), new AiActionField("Nom", lastName), new AiActionField("Téléphone", phone)]
                    }
                };
                // The handler does no awaiting, so its result is wrapped in a completed task.
                return Task.FromResult(result);
            });
    }
}

/// <summary>The assistant's general quick actions on a client card.</summary>
public static class ClientsAiActions
{
    public static IEnumerable<IAiQuickAction> Build(Func<IClientAppService> clients, Func<IClientStatementService> statements)
    {
        // A single quick action, which is given both service factories.
        yield return new ClientSummaryAction(clients, statements);
    }
}

/// <summary>The dunning quick actions: one draft per level, then the SMS.</summary>
public static class ClientsDunningActions
{
    public static IEnumerable<IAiQuickAction> Build(Func<IClientStatementService> statements)
    {
        // The sequence yields the three drafts from courteous to formal notice, then the SMS; that
        // is the order consumers receive them.
        yield return new DunningDraftAction(statements, DunningLevel.Courteous);
        yield return new DunningDraftAction(statements, DunningLevel.Firm);
        yield return new DunningDraftAction(statements, DunningLevel.FormalNotice);
        yield return new DunningSmsAction(statements);
    }
}
