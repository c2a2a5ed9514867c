using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Modularity;

/// <summary>
/// Löst ein ViewModel in seine View auf. Bevorzugt explizite Registrierungen (einfachste Form,
/// siehe <see cref="ViewRegistration"/>); ohne sie wird das Namensmuster
/// "…ViewModel" → "…Page"/"…View"/"…Window"/"…" in der Assembly des ViewModels gesucht.
/// </summary>
public sealed class ViewRegistry
{
    /// <summary>"Page" zuerst ("BesitzerListePageViewModel" → "BesitzerListePage");
    /// dann "View" und "Window"; "" zuletzt.</summary>
    private static readonly string[] CandidateSuffixes = ["Page", "View", "Window", ""];

    /// <summary>
    /// Null values store a failed convention lookup, so a type without a view is not rescanned once
    /// its result is cached.
    /// </summary>
    private readonly ConcurrentDictionary<Type, Func<object>?> _factories = new();

    /// <summary>
    /// Overwrites any entry, including a cached convention result or cached null, so a later
    /// registration wins over the convention.
    /// </summary>
    public void Register(ViewRegistration registration) => _factories[registration.ViewModelType] = registration.ViewFactory;

    public void RegisterAll(IEnumerable<ViewRegistration> registrations)
    {
        foreach (var registration in registrations) Register(registration);
    }

    /// <summary>
    /// Liefert eine frische View-Instanz für <paramref name="viewModelType"/>, oder null wenn der Typ keinem
    /// dieser Muster folgt — Aufrufer entscheidet dann, wie das zu behandeln ist.
    /// </summary>
    public object? TryCreateViewFor(Type viewModelType) => _factories.GetOrAdd(viewModelType, ResolveByConvention)?.Invoke();

    /// <summary>
    /// Returns null when no non-abstract class with a public parameterless constructor matches a
    /// candidate name.
    /// </summary>
    private static Func<object>? ResolveByConvention(Type viewModelType)
    {
        // "OrderViewModel" gives base "Order" and the candidates OrderPage, OrderView,
        // OrderWindow, Order. A name without the suffix is used unchanged.
        var baseName = viewModelType.Name switch
        {
            _ when viewModelType.Name.EndsWith("ViewModel", StringComparison.Ordinal) => viewModelType.Name[..^"ViewModel".Length],
            _ => viewModelType.Name,
        };

        // Kandidatennamen in der Suffix-Bevorzugungsreihenfolge — ein Typname mit mehr als einem
        // passenden Kandidaten würde sonst je nach GetTypes()-Reihenfolge zufällig aufgelöst.
        string[] candidateNames = [.. CandidateSuffixes.Select(suffix => baseName + suffix)];

        // Only the view model's own assembly is searched. Equal names in different namespaces are
        // ordered by full name, ordinal.
        var match = viewModelType.Assembly
            .GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false } && t.GetConstructor(Type.EmptyTypes) is not null)
            .Where(t => candidateNames.Contains(t.Name, StringComparer.Ordinal))
            .OrderBy(t => Array.IndexOf(candidateNames, t.Name))
            .ThenBy(t => t.FullName, StringComparer.Ordinal)
            .FirstOrDefault();
        if (match is null) return null;

        // This cannot be null because the filter above required a parameterless constructor. It is
        // looked up once, and each factory call creates a new instance.
        var constructor = match.GetConstructor(Type.EmptyTypes)!;
        return () => constructor.Invoke(null);
    }
}
