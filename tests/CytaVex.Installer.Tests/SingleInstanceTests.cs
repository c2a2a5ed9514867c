using CytaVex.Installer.Shared;

namespace CytaVex.Installer.Tests;

public sealed class SingleInstanceTests
{
    [Fact]
    public void ALaterLaunchIsNotFirstAndWakesTheRunningCopy()
    {
        var name = "CytaVexTest" + Guid.NewGuid().ToString("N");
        using var knocked = new ManualResetEventSlim();

        using (var first = SingleInstance.Claim(name, knocked.Set))
        {
            Assert.True(first.IsFirst);

            // A later launch is another process; a thread of its own stands in for it here.
            SingleInstance second = null;
            var launch = new Thread(() => second = SingleInstance.Claim(name, null));
            launch.Start();
            launch.Join();
            Assert.False(second.IsFirst);
            second.Dispose();

            Assert.True(knocked.Wait(TimeSpan.FromSeconds(10)));
        }

        using (var afterwards = SingleInstance.Claim(name, null))
            Assert.True(afterwards.IsFirst);
    }
}
