namespace CytaVex.Ai;

using CytaVex.Modularity;

public sealed class AiQuickActionRegistry(AiGate gate, AiClient client, Func<string, bool> hasPermission)
{
    private readonly List<IAiQuickAction> _actions = [];

    public AiQuickActionRegistry WithAll(IEnumerable<IAiQuickAction> actions)
    {
        _actions.AddRange(actions);
        return this;
    }

    /// <summary>Les actions disponibles pour un domaine (permission comprise).</summary>
    public IReadOnlyList<IAiQuickAction> For(string entityType)
    {
        if (!gate.IsAvailable) return [];
        return _actions
            .Where(action => string.Equals(action.EntityType, entityType, StringComparison.OrdinalIgnoreCase))
            .Where(action => action.RequiredPermission is null || hasPermission(action.RequiredPermission))
            .ToList();
    }

    public async Task<IReadOnlyDictionary<string, string>> GatherAsync(
        string entityType, Guid entityId, CancellationToken cancellationToken = default)
    {
        IAiQuickAction? action = For(entityType).FirstOrDefault();
        if (action is null) return new Dictionary<string, string>();
        return (await action.GatherAsync(entityId, cancellationToken)).Fields;
    }

    public async Task<AiActionResult> RunAsync(
        IAiQuickAction action, Guid entityId, CancellationToken cancellationToken = default)
    {
        if (!gate.IsAvailable) return AiActionResult.Unavailable(gate.Availability.ToString());
        if (action.RequiredPermission is not null && !hasPermission(action.RequiredPermission))
            return AiActionResult.Unavailable("hors de votre périmètre");

        AiActionContext context = await action.GatherAsync(entityId, cancellationToken);
        if (context.Fields.Count == 0 && context.Missing.Count == 0)
            return AiActionResult.Unavailable("cette fiche est introuvable ou vide");

        var fields = new Dictionary<string, string>(context.Fields)
        {
            ["consigne"] = "N'affirme que ce que ces champs contiennent. Pour tout le reste, écris « non renseigné »."
        };
        if (context.Missing.Count > 0)
            fields["non renseigné"] = string.Join(", ", context.Missing);

        AiAnswer answer = await client.AskAsync(new AiRequest(
            action.Purpose,
            fields,
            action.EntityType,
            entityId), cancellationToken);

        return new AiActionResult(answer.Succeeded ? answer.Text : answer.Failure ?? string.Empty, fields, answer.Succeeded);
    }
}
