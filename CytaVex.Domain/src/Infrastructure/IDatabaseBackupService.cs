using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Infrastructure;

public interface IDatabaseBackupService
{
    /// <summary>
    /// Returns the path of the backup file it wrote.
    /// </summary>
    Task<string> BackupAsync();

    /// <summary>
    /// Replaces the live data with the file's contents.
    /// </summary>
    Task RestoreAsync(string backupPath);

    Task<DatabaseStats> GetStatsAsync();

    Task<List<DatabaseBackupInfo>> GetBackupHistoryAsync();

    /// <summary>
    /// Crée une base jetable par snapshot, sans interrompre les utilisateurs
    /// connectés sur la base live. Le nom est horodaté automatiquement.
    /// </summary>
    Task<string> CreateSnapshotCopyAsync();

    /// <summary>Liste les copies snapshot existantes.</summary>
    Task<List<string>> GetSnapshotCopiesAsync();

    /// <summary>
    /// Supprime définitivement une copie snapshot.
    /// </summary>
    Task DeleteSnapshotCopyAsync(string copyName);
}
