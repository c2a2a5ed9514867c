using System.Threading.Tasks;

namespace CytaVex.Infrastructure;

/// <summary>
/// Capabilities Azure SQL spécifiques, utilisées par l'administration sensible
/// (sauvegarde).
/// </summary>
public interface IDatabaseCapabilities
{
    /// <summary>Code moteur SQL Server (5 = Azure SQL Database), -1 si inconnu.</summary>
    Task<int> GetEngineEditionAsync();

    /// <summary>
    /// False on a server that cannot write a backup to disk, such as Azure SQL Database.
    /// </summary>
    Task<bool> SupportsBackupToDiskAsync();

    /// <summary>
    /// Same test as an engine edition of 5.
    /// </summary>
    Task<bool> IsAzureSqlDatabaseAsync();
}
