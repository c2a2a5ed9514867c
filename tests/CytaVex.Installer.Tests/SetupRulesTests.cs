/*
 * Covers the rules behind setup: reading the AI engine release answer, building its silent
 * arguments, and finding a complete install. It also covers choosing local folders to remove,
 * splitting an old bundle's uninstall command, and building and saving connection strings. Only
 * DatabaseConnectionTests uses the disk, in a temporary folder made for each test and deleted in
 * Dispose.
 */
using System.Data.SqlClient;
using CytaVex.Installer.Core;
using CytaVex.SetupUI;
using CytaVex.SetupUI.Support;

namespace CytaVex.Installer.Tests;

public sealed class AiEngineDownloadTests
{
    [Fact]
    public void TheReleaseAnswerGivesTheWindowsSetupAndItsVersion()
    {
        const string latest = """
            {"tag_name":"v0.5.7","assets":[
              {"name":"ollama-linux-amd64.tgz","browser_download_url":"https://dl.test/linux","size":10},
              {"name":"OllamaSetup.exe","browser_download_url":"https://dl.test/OllamaSetup.exe","size":1288490188}]}
            """;

        // Parse drops the leading "v" from the tag and picks the OllamaSetup.exe asset over the
        // Linux archive. No such asset, an error message, or text that is not JSON gives null.
        var release = OllamaDownload.Parse(latest);

        Assert.Equal("0.5.7", release.Version);
        Assert.Equal("https://dl.test/OllamaSetup.exe", release.Url);
        // The size label is the same gigabyte text that ServerExtras builds.
        Assert.Equal(ServerExtras.GigabytesLabel(1288490188), OllamaDownload.SizeLabel(release));
        Assert.Null(OllamaDownload.Parse("""{"tag_name":"v0.5.7","assets":[]}"""));
        Assert.Null(OllamaDownload.Parse("""{"message":"API rate limit exceeded"}"""));
        Assert.Null(OllamaDownload.Parse("<html>"));
    }

    [Fact]
    public void TheSilentSetupGetsTheChosenFolderQuoted()
    {
        // The folder is trimmed, its trailing separator is dropped and the result is quoted after
        // /DIR=; an empty folder leaves /DIR out.
        Assert.Equal("/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /DIR=\"C:\\Users\\me\\AI Engine\"",
            OllamaDownload.InstallArguments(@" C:\Users\me\AI Engine\ "));
        Assert.Equal("/VERYSILENT /SUPPRESSMSGBOXES /NORESTART", OllamaDownload.InstallArguments(""));
        // A file of 9 KB is too small for LooksLikeTheEngine to accept.
        Assert.False(OllamaDownload.LooksLikeTheEngine(9 * 1024));
    }

    [Fact]
    public void OnlyACompleteInstallCounts()
    {
        // Candidates are the chosen folder, then Programs/Ollama under the local folder, then
        // Ollama under the last root; the empty third argument adds nothing.
        var candidates = OllamaInstall.CandidateDirectories("/opt/chosen", "/home/me/local", "", "/pf86");
        Assert.Equal(["/opt/chosen", Path.Combine("/home/me/local", "Programs", "Ollama"), Path.Combine("/pf86", "Ollama")],
            candidates);

        var files = new HashSet<string>
        {
            Path.Combine("/opt/chosen", "ollama.exe"),
            Path.Combine("/pf86", "Ollama", "ollama.exe"),
            Path.Combine("/pf86", "Ollama", "ollama app.exe"),
        };
        // A folder counts only when it holds both ollama.exe and "ollama app.exe". /opt/chosen has
        // only the first, so /pf86/Ollama wins, and without it there is none.
        Assert.Equal(Path.Combine("/pf86", "Ollama"), OllamaInstall.FirstCompleteInstall(candidates, files.Contains));
        Assert.Null(OllamaInstall.FirstCompleteInstall(candidates.Take(2), files.Contains));
    }
}

public sealed class UninstallAndUpdateTests
{
    [Fact]
    public void LocalDataIsTheAppFoldersAndTheInstallFolderNeverARoot()
    {
        var roaming = Path.Combine("/home/me", "Roaming");
        var local = Path.Combine("/home/me", "Local");
        var install = Path.Combine(local, "CytaVex Desktop");

        // The install folder is kept without its trailing separator.
        Assert.Equal([Path.Combine(roaming, "CytaVex"), Path.Combine(local, "CytaVex"), install],
            LocalDataCleanup.Folders(roaming, local, install + Path.DirectorySeparatorChar));
        // A null install folder, one equal to the local folder, or a drive root is left out,
        // leaving only the two app folders.
        Assert.Equal(2, LocalDataCleanup.Folders(roaming, local, null).Count);
        Assert.Equal(2, LocalDataCleanup.Folders(roaming, local, local).Count);
        Assert.Equal(2, LocalDataCleanup.Folders(roaming, local, Path.GetPathRoot(Path.GetTempPath())).Count);
    }

    [Fact]
    public void AnOldBundlesQuietCommandSplitsIntoProgramAndArguments()
    {
        // A quoted program path may hold spaces, and the arguments are the rest after the closing
        // quote; unquoted, the split is at the first space.
        PreviousVersions.Split("\"C:\\ProgramData\\Package Cache\\{id}\\CytaVexSetup.exe\" /uninstall /quiet", out var exe, out var args);
        Assert.Equal(@"C:\ProgramData\Package Cache\{id}\CytaVexSetup.exe", exe);
        Assert.Equal("/uninstall /quiet", args);

        PreviousVersions.Split(@"C:\Cache\setup.exe /uninstall", out exe, out args);
        Assert.Equal(@"C:\Cache\setup.exe", exe);
        Assert.Equal("/uninstall", args);

        // A quote that never closes yields a null program.
        PreviousVersions.Split("\"C:\\unclosed /uninstall", out exe, out _);
        Assert.Null(exe);
    }
}

public sealed class DatabaseConnectionTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("cytavex-setup-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void TheTestedConnectionIsSavedInTheOverlayAndSurvivesANewBaseFile()
    {
        // The base file must exist first. The chosen connection goes into the overlay, so
        // rewriting the base file leaves it for ConnectionStringPreservation.Read.
        File.WriteAllText(AppSettingsOverlay.BasePathIn(_folder), """{"ConnectionStrings":{"Default":"Server=shipped"}}""");
        var chosen = DatabaseHelper.BuildConnectionString(@"PC1\CYTAVEX", false, "cytavex", "s3cret!pw");

        DatabaseHelper.WriteConnectionString(_folder, chosen);
        File.WriteAllText(AppSettingsOverlay.BasePathIn(_folder), """{"ConnectionStrings":{"Default":"Server=upgrade"}}""");

        var saved = new SqlConnectionStringBuilder(ConnectionStringPreservation.Read(_folder));
        Assert.Equal(@"PC1\CYTAVEX", saved.DataSource);
        Assert.Equal(DatabaseHelper.DatabaseName, saved.InitialCatalog);
        Assert.Equal("cytavex", saved.UserID);
        Assert.False(saved.IntegratedSecurity);
    }

    [Fact]
    public void NothingIsWrittenBesideAMissingInstall()
    {
        // With no base file, the write throws and no overlay is created.
        Assert.Throws<FileNotFoundException>(() => DatabaseHelper.WriteConnectionString(_folder, "Server=x"));
        Assert.False(File.Exists(AppSettingsOverlay.OverlayPathIn(_folder)));
    }

    [Fact]
    public void ARemoteServerIsReachedOnTheChosenPortAndAzureAlwaysChecksItsCertificate()
    {
        // Spaces and the port in the host are dropped and the port argument is used instead. A
        // blank database name falls back to DatabaseName, and the connection is encrypted and
        // trusts the certificate as asked.
        var onPremises = new SqlConnectionStringBuilder(
            DatabaseHelper.BuildRemoteConnectionString(" tcp:sql.office.test,1533 ", 1433, " ", "app", "pw", trustCert: true));
        Assert.Equal("tcp:sql.office.test,1433", onPremises.DataSource);
        Assert.Equal(DatabaseHelper.DatabaseName, onPremises.InitialCatalog);
        Assert.True(onPremises.Encrypt);
        Assert.True(onPremises.TrustServerCertificate);

        // For a host under database.windows.net, even with a trailing dot, the certificate is
        // checked whatever trustCert says, and the given database name is kept.
        var azure = new SqlConnectionStringBuilder(
            DatabaseHelper.BuildRemoteConnectionString("office.database.windows.net.", 1433, "Office", "app", "pw", trustCert: true));
        Assert.True(DatabaseHelper.IsAzureHost("office.database.windows.net."));
        Assert.False(azure.TrustServerCertificate);
        Assert.Equal("Office", azure.InitialCatalog);
    }
}
