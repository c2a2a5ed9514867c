/*
 * Gathers one client's contact details and payment position into named fields plus a list of
 * absent ones, for a quick action whose purpose asks for a short French summary. GatherAsync finds
 * the client by id, sorts contact values into fields or missing, then adds paid and outstanding
 * amounts from a built statement and a count of apartments.
 */
using CytaVex.Clients;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients;

/// <summary>
/// Brief en langage naturel d'un client.
/// La fiche + où il en est sur le paiement (versé / dû).
/// </summary>
public sealed class ClientSummaryAction : IAiQuickAction
{
    /// <summary>
    /// Both services come from factories invoked inside GatherAsync, so each gather resolves fresh
    /// instances.
    /// </summary>
    private readonly Func<IClientAppService> _clients;
    private readonly Func<IClientStatementService> _statements;

    public ClientSummaryAction(
        Func<IClientAppService> clients,
        Func<IClientStatementService> statements)
    {
        _clients = clients;
        _statements = statements;
    }

    public string EntityType => "client";
    public string TitleKey => "AiActionSummariseClient";
    public string RequiredPermission => "Permissions.Clients.Clients.View";
    public string Purpose => "Résume ce dossier contact en quelques phrases, en français.";

    public async Task<AiActionContext> GatherAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        // Loads every client and filters in memory; an unknown id returns the empty context before
        // any statement is built.
        var client = (await _clients().GetClientsAsync()).FirstOrDefault(c => c.Id == entityId);
        if (client == null) return AiActionContext.Empty;

        var missing = new List<string>();
        var fields = new Dictionary<string, string> { ["nom"] = client.FullName };
        void AddField(string name, string value)
        {
            // A phone of "  " adds "téléphone" to missing and never reaches fields.
            if (string.IsNullOrWhiteSpace(value)) missing.Add(name);
            else fields[name] = value.Trim();
        }
        AddField("téléphone", client.Phone);
        AddField("courriel", client.Email);
        AddField("adresse", client.Address);

        // Le paiement de ce client : ce qu'il a versé, ce qu'il doit.
        var statement = await _statements().BuildAsync(entityId);
        fields["montant réglé"] = AiToolFormat.Amount(statement.TotalPaid);
        fields["reste à régler"] = AiToolFormat.Amount(statement.Outstanding);
        // A null apartment list counts as 0.
        var acquired = client.Apartments?.Count ?? 0;
        fields["biens réservés ou acquis"] = acquired.ToString();

        return new AiActionContext(fields, missing);
    }
}
