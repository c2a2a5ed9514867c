namespace CytaVex.Infrastructure
{
    /// <summary>
    /// Type d'hôte de la connexion, recalculé par le parseur à chaque
    /// analyse.
    /// </summary>
    public enum DatabaseTargetKind
    {
        /// <summary>
        /// Recomputed on each parse, so never store it as the source of truth.
        /// </summary>
        Local,
        Lan,
        Remote,
        AzureSql,
    }
}
