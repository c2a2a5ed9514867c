using System;
using Abp.Dependency;

namespace cytaVex.Timing;

/// <summary>
/// Singleton; StartupTime is set once by the core module's PostInitialize.
/// </summary>
public class AppTimes : ISingletonDependency
{
    /// <summary>
    /// Gets or sets the startup time of the application.
    /// </summary>
    public DateTime StartupTime { get; set; }
}
