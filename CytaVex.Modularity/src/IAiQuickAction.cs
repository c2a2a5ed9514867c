namespace CytaVex.Modularity;

/// <summary>
/// Action rapide proposée par l'analyse d'un document. Déclarée par l'app qui
/// possède l'entité.
/// </summary>
public interface IAiQuickAction
{
    /// <summary>L'entité sur laquelle elle s'applique.</summary>
    string EntityType { get; }

    /// <summary>Clé de traduction du libellé du bouton.</summary>
    string TitleKey { get; }

    /// <summary>Permission exigée pour proposer l'action.</summary>
    string RequiredPermission { get; }

    /// <summary>Ce que l'action doit faire, en une phrase.</summary>
    string Purpose { get; }

    /// <summary>
    /// Rassemble les données nécessaires à l'action, ce qui manque y compris.
    /// </summary>
    Task<AiActionContext> GatherAsync(Guid entityId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ce que l'action produit. Par défaut, du texte.
    /// </summary>
    public AiActionChannel Channel => AiActionChannel.Text;
}
