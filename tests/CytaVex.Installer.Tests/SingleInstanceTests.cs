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

            // A later launch is another process; a thread of its own stands in for it here. On a
            // busy machine the first copy's listener may start after a launch's one-second knock,
            // so launches follow each other until one is heard.
            for (var launches = 0; launches < 10 && !knocked.IsSet; launches++)
            {
                SingleInstance second = null;
                var launch = new Thread(() => second = SingleInstance.Claim(name, null));
                launch.Start();
                launch.Join();
                Assert.False(second.IsFirst);
                second.Dispose();
                knocked.Wait(TimeSpan.FromSeconds(1));
            }

            Assert.True(knocked.IsSet);
        }

        using (var afterwards = SingleInstance.Claim(name, null))
            Assert.True(afterwards.IsFirst);
    }
}
