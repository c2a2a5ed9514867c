using CytaVex.Clients;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients;

/// <summary>
/// Brouillon de SMS de relance pour une fiche client (<c>channel: sms</c>).
/// Réutilise le regroupement de <see cref="DunningDraftAction"/> en imposant le
/// canal SMS.
/// </summary>
public sealed class DunningSmsAction : IAiQuickAction
{
    private readonly DunningDraftAction _inner;

    public DunningSmsAction(Func<IClientStatementService> statements)
    {
        // Niveau par défaut : le menu de la fiche client ne donne pas de niveau.
        _inner = new DunningDraftAction(statements);
    }

    public string EntityType => ClientUiProvider.Client;

    public string TitleKey => "AiActionDunningSms";

    public string RequiredPermission => "Permissions.Clients.Clients.View";

    public AiActionChannel Channel => AiActionChannel.Sms;

    /// <summary>
    /// The 160-character cap is one GSM-7 SMS segment. The banned characters force UCS-2 encoding,
    /// which cuts a segment to 70 characters and multiplies the parts sent. The amount must be
    /// repeated verbatim.
    /// </summary>
    public string Purpose =>
        "Rédige un SMS de rappel en français, courtois et très bref. Tiens en " +
        "160 caractères au maximum, sans accent circonflexe, sans « ç » et avec " +
        "des apostrophes droites : ces caractères font basculer le SMS en Unicode " +
        "et triplent son coût. Reprends le montant exactement.";

    /// <summary>
    /// Data gathering is passed through unchanged to the wrapped draft action. Only the channel and
    /// the prompt differ.
    /// </summary>
    public Task<AiActionContext> GatherAsync(
        Guid entityId,
        CancellationToken cancellationToken = default) =>
        _inner.GatherAsync(entityId, cancellationToken);
}
