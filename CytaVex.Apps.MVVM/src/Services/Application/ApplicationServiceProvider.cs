using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.MVVM.Services.Application;

/// <summary>
/// The application's service locator, set once from the container that the bootstrapper builds.
/// View models are created through it so that their constructor services are filled in.
/// </summary>
public static class ApplicationServiceProvider
{
    private static IServiceProvider _provider;

    public static IServiceProvider Provider =>
        _provider ?? throw new InvalidOperationException("ApplicationServiceProvider.Initialize has not been called.");

    public static void Initialize(IServiceProvider provider) => _provider = provider;

    /// <summary>
    /// A registered service; throws when none is registered. A scoped service (an application
    /// service and its database context) comes from a scope of its own, as each call of the
    /// former per-call units of work had its own context: a context kept for the whole program
    /// would serve rows other screens have changed since, and one failed save would stay in it.
    /// </summary>
    public static T ResolveService<T>() where T : notnull => Provider.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// A service from a new scope of its own, as <see cref="ResolveService{T}"/> gives it. The
    /// scope lives as long as the service is referenced.
    /// </summary>
    public static T CreatePerCallService<T>() where T : notnull => ResolveService<T>();

    public static IServiceScope CreateScope() => Provider.CreateScope();

    /// <summary>
    /// Creates <paramref name="type"/>: the given arguments fill the constructor parameters of
    /// their types, the container fills the rest from a scope of the instance's own, so each screen
    /// has its own database context and two screens never use one at the same time. The screen's
    /// own commands and reloads take turns on its context, and a save of it that fails leaves
    /// nothing behind for the next (PlatformDbContext).
    /// </summary>
    public static object CreateInstance(Type type, params object[] args) =>
        ActivatorUtilities.CreateInstance(Provider.CreateScope().ServiceProvider, type, WithoutNulls(args));

    public static T CreateInstance<T>(params object[] args) =>
        (T)CreateInstance(typeof(T), args);

    /// <summary>
    /// A null argument carries no type to match a parameter by, so it is left to the parameter's
    /// default or to the container.
    /// </summary>
    private static object[] WithoutNulls(object[] args) =>
        args is null ? [] : args.Where(arg => arg is not null).ToArray();
}
