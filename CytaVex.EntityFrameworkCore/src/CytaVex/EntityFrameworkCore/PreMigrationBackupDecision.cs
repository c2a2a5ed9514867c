namespace CytaVex.EntityFrameworkCore;

/// <summary>What <see cref="PreMigrationBackup"/> decided before the pending migrations run.</summary>
public enum PreMigrationBackupDecision
{
    NotNeeded,
    BackUp,
    SkippedManagedEngine,
}
