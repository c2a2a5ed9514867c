/*
 * Checks the string rules ServerDetection applies to SQL Server data sources, its instance catalog
 * and its AI engine probe. It also checks how InstallRecommendation chooses between installing a
 * local instance and using one already found. The machine name, the instance maps, the version and
 * service lookups and the HttpClient are all passed in, so the tests give fixed data and a canned
 * handler.
 */
using System.Net;
using CytaVex.Installer.Core;

namespace CytaVex.Installer.Tests;

public sealed class ServerDetectionTests
{
    [Fact]
    public void ADataSourceSplitsIntoHostInstanceAndService()
    {
        Assert.Equal("SQLEXPRESS", ServerDetection.InstanceOf(@"PC1\SQLEXPRESS"));
        // A tcp: form with a port names no instance, so the default instance is returned.
        Assert.Equal(ServerDetection.DefaultInstance, ServerDetection.InstanceOf("tcp:PC1,1433"));
        Assert.Equal("localhost", ServerDetection.HostOf(@".\CYTAVEX"));
        // "." and "(local)" become localhost; a tcp: host loses its prefix and its port.
        Assert.Equal("localhost", ServerDetection.HostOf("(local)"));
        Assert.Equal("srv.example", ServerDetection.HostOf("tcp:srv.example,1433"));
        // A named instance runs as MSSQL$ plus its name; the default instance and a null instance
        // both give MSSQLSERVER.
        Assert.Equal("MSSQL$CYTAVEX", ServerDetection.ServiceName(ServerDetection.InstanceOf(@"PC1\CYTAVEX")));
        Assert.Equal("MSSQLSERVER", ServerDetection.ServiceName(ServerDetection.InstanceOf("PC1")));
        Assert.Equal("MSSQLSERVER", ServerDetection.ServiceName(null));
    }

    [Fact]
    public void OnlyThisMachineAndTheLoopbackNamesAreLocal()
    {
        Assert.True(ServerDetection.IsLocalServer(@"pc1\CYTAVEX", "PC1"));
        Assert.True(ServerDetection.IsLocalServer(@".\SQLEXPRESS", "PC1"));
        Assert.True(ServerDetection.IsLocalServer("127.0.0.1,1433", "PC1"));
        Assert.False(ServerDetection.IsLocalServer(@"PC2\CYTAVEX", "PC1"));
        Assert.False(ServerDetection.IsLocalServer("", "PC1"));
    }

    [Fact]
    public void TheCatalogPutsTheDefaultInstanceFirstWithWhatWasReadForEach()
    {
        // Maps instance name to instance id, and id to version; CYTAVEX has no version, and it is
        // the only instance reported running.
        var ids = new Dictionary<string, string>
        {
            ["SQLEXPRESS"] = "MSSQL16.SQLEXPRESS",
            ["MSSQLSERVER"] = "MSSQL15.MSSQLSERVER",
            ["CYTAVEX"] = "MSSQL16.CYTAVEX",
        };
        var versions = new Dictionary<string, string> { ["MSSQL16.SQLEXPRESS"] = "16.0.1000.6", ["MSSQL15.MSSQLSERVER"] = "15.0.2000.5" };

        var catalog = ServerDetection.Catalog("PC1", ids,
            id => versions.GetValueOrDefault(id),
            name => name == "CYTAVEX" ? ServiceState.Running : ServiceState.Stopped);

        // The default instance comes first as the bare machine name. The named instances follow as
        // machine\name, with CYTAVEX before SQLEXPRESS even though the map lists SQLEXPRESS first.
        Assert.Equal(["PC1", @"PC1\CYTAVEX", @"PC1\SQLEXPRESS"], catalog.Select(i => i.DataSource));
        // Version 15.0.2000.5 is labelled SQL Server 2019 with the full version in brackets; an
        // instance with no version gets a null label.
        Assert.Equal("SQL Server 2019 (15.0.2000.5)", catalog[0].VersionLabel);
        Assert.Null(catalog[1].VersionLabel);
        Assert.True(catalog[1].IsRunning);
        Assert.False(catalog[2].IsRunning);
    }

    [Fact]
    public async Task TheAiEngineIsFoundByItsVersionAnswer()
    {
        var answer = new Answer(HttpStatusCode.OK, """{"version":"0.5.7"}""");
        // The probe asks host srv on port 11434 at /api/version and takes the version field from
        // the JSON answer.
        var engine = await ServerDetection.DetectAiEngineAsync(new HttpClient(answer), "srv", CancellationToken.None);
        Assert.Equal("http://srv:11434", engine.BaseUrl);
        Assert.Equal("0.5.7", engine.Version);
        Assert.Equal("http://srv:11434/api/version", answer.Asked);

        var garbled = new HttpClient(new Answer(HttpStatusCode.OK, "<html>"));
        // A success answer that is not JSON still counts as an engine, with "?" as its version.
        Assert.Equal("?", (await ServerDetection.DetectAiEngineAsync(garbled, "srv", CancellationToken.None)).Version);

        var refused = new HttpClient(new Answer(null, null));
        // A refused connection or a non-success status gives null instead of throwing.
        Assert.Null(await ServerDetection.DetectAiEngineAsync(refused, "srv", CancellationToken.None));
        var failing = new HttpClient(new Answer(HttpStatusCode.NotFound, ""));
        Assert.Null(await ServerDetection.DetectAiEngineAsync(failing, "srv", CancellationToken.None));
    }

    /// <summary>Answers every request with one status and body; a null status refuses the connection.</summary>
    private sealed class Answer(HttpStatusCode? status, string body) : HttpMessageHandler
    {
        /// <summary>
        /// Records the last requested URI so the test can check the address the probe used.
        /// </summary>
        public string Asked { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Asked = request.RequestUri!.ToString();
            if (status == null) throw new HttpRequestException("connection refused");
            return Task.FromResult(new HttpResponseMessage(status.Value) { Content = new StringContent(body) });
        }
    }
}

public sealed class InstallRecommendationTests
{
    /// <summary>
    /// Builds a found instance on PC1 with id MSSQL16 plus its name and a fixed version, so only
    /// the name and service state vary.
    /// </summary>
    private static DetectedSqlInstance Instance(string name, ServiceState state) =>
        new(name, "MSSQL16." + name, @"PC1\" + name, "16.0.1000.6", state);

    [Fact]
    public void AnInstanceAlreadyHereIsUsedRatherThanASecondOneInstalled()
    {
        // With the first flag on and no instance found, the decision is to install a local
        // instance.
        var none = InstallRecommendation.Decide(true, [], false, "CYTAVEX");
        Assert.True(none.InstallLocalSql);
        Assert.False(none.UseExistingSql);

        // The instance named CYTAVEX, the name passed last, is preselected even though it is
        // stopped and another instance is running.
        var ours = InstallRecommendation.Decide(true,
            [Instance("SQLEXPRESS", ServiceState.Running), Instance("CYTAVEX", ServiceState.Stopped)], false, "CYTAVEX");
        Assert.False(ours.InstallLocalSql);
        Assert.Equal(@"PC1\CYTAVEX", ours.PreselectedServer);

        // With no instance of that name, the running one is preselected over the stopped one, and
        // ConfigureAiEngine is true.
        var running = InstallRecommendation.Decide(true,
            [Instance("OTHER", ServiceState.Stopped), Instance("SQLEXPRESS", ServiceState.Running)], false, "CYTAVEX");
        Assert.Equal(@"PC1\SQLEXPRESS", running.PreselectedServer);
        Assert.True(running.ConfigureAiEngine);
    }

    [Fact]
    public void WithoutTheLocalSqlOptionOnlyAnExistingServerIsOffered()
    {
        // With the first flag off, an existing server is used but none is preselected, even a
        // running one, and ConfigureAiEngine stays false.
        var decision = InstallRecommendation.Decide(false, [Instance("SQLEXPRESS", ServiceState.Running)], false, "CYTAVEX");

        Assert.False(decision.InstallLocalSql);
        Assert.True(decision.UseExistingSql);
        Assert.Null(decision.PreselectedServer);
        Assert.False(decision.ConfigureAiEngine);
    }
}
