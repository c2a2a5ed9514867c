/*
 * Checks that ServerSetup.Run, with the command runner passed in, turns off standby and
 * hibernation on a server. For a named instance only, it also sets the SQLBrowser service to start
 * automatically and starts it.
 */
using CytaVex.Installer.Core;

namespace CytaVex.Installer.Tests;

public sealed class ServerSetupTests
{
    [Fact]
    public void TheServerIsKeptAwakeThenItsNamedInstanceIsOpenedToTheNetwork()
    {
        var ran = new List<string>();
        void Run(bool serverRole, string dataSource) =>
            ServerSetup.Run(serverRole, ServerDetection.InstanceOf(dataSource), (program, arguments) => ran.Add(program + " " + arguments));

        Run(true, @"PC1\CYTAVEX");
        Assert.Equal(new[]
        {
            "powercfg.exe /change standby-timeout-ac 0", "powercfg.exe /change hibernate-timeout-ac 0", "powercfg.exe /hibernate off",
            "sc.exe config SQLBrowser start= auto", "sc.exe start SQLBrowser"
        }, ran);

        ran.Clear();
        Run(true, "PC1");
        Assert.Equal(3, ran.Count(c => c.StartsWith("powercfg.exe ")));
        Assert.Equal(3, ran.Count);

        ran.Clear();
        Run(false, @"PC1\CYTAVEX");
        // Without the server role, no command runs at all.
        Assert.Empty(ran);
    }
}
