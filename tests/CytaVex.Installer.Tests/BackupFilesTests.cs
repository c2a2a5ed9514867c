/*
 * Checks BackupFiles: a name is the database name, then yyyy-MM-dd_HHmmss, then .bak. Expired
 * returns the oldest files of one database beyond the count to keep.
 */
using CytaVex.Installer.Core;

namespace CytaVex.Installer.Tests;

public sealed class BackupFilesTests
{
    [Fact]
    public void ABackupIsNamedAfterItsDatabaseAndItsMoment()
    {
        var at = new DateTime(2026, 12, 13, 18, 5, 1);

        Assert.Equal("CytaVexDb_2026-12-13_180501.bak", BackupFiles.FileName("CytaVexDb", at));
        // The slash in the database name comes out as an underscore.
        Assert.Equal("Office_2024_2026-12-13_180501.bak", BackupFiles.FileName("Office/2024", at));
    }

    [Fact]
    public void RetentionRemovesOnlyTheOldestBackupsOfThatDatabase()
    {
        var folder = Path.Combine("backups");
        var ours = Enumerable.Range(1, 9)
            .Select(day => Path.Combine(folder, BackupFiles.FileName("CytaVexDb", new DateTime(2026, 12, day, 22, 0, 0))))
            .Reverse()
            .ToList();
        var others = new[]
        {
            Path.Combine(folder, BackupFiles.FileName("CytaVexDb_Test", new DateTime(2026, 11, 1))),
            Path.Combine(folder, "CytaVexDb_before-upgrade.bak"),
            Path.Combine(folder, "notes.txt"),
        };

        // Nine nightly backups for December 1 to 9 are listed newest first, mixed with another
        // database's backup, a hand-named backup and a text file. Keeping 7 leaves only December 2
        // and 1 expired, newest first, and the other files are never touched.
        var expired = BackupFiles.Expired(others.Concat(ours), "CytaVexDb", keep: 7);

        Assert.Equal(
        [
            Path.Combine(folder, "CytaVexDb_2026-12-02_220000.bak"),
            Path.Combine(folder, "CytaVexDb_2026-12-01_220000.bak"),
        ], expired);
        // Seven backups with no keep argument expire nothing, so the default keeps at least seven.
        Assert.Empty(BackupFiles.Expired(ours.Take(7), "CytaVexDb"));
    }
}
