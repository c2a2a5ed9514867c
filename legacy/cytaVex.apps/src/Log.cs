/*
 * Writes each message to the console, prefixed with the current Clock time, and to Logger, which
 * defaults to a no-op logger.
 */
using System;
using Abp.Dependency;
using Abp.Timing;
using Castle.Core.Logging;

namespace cytaVex.apps;

public class Log : ITransientDependency
{
    public ILogger Logger { get; set; }

    public Log()
    {
        Logger = NullLogger.Instance;
    }

    public void Write(string text)
    {
        Console.WriteLine(Clock.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + text);
        Logger.Info(text);
    }
}
