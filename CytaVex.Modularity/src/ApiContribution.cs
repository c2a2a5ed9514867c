namespace CytaVex.Modularity;

using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// An HTTP endpoint the app exposes, declared by the Module that owns the data
/// behind it — the counterpart to <see cref="ViewRegistration"/>.
///
/// A Module contributes exactly what it needs and no more; a desktop shell
/// registers no HTTP API at all.
///
/// Keeping the contract apart from any web framework is deliberate: a
/// dependency that large is not harmless in a desktop assembly.
/// </summary>
public sealed class ApiContribution
{
    /// <summary>
    /// The route the endpoint is registered under.
    /// </summary>
    public required string Route { get; init; }

    /// <summary>Describes the endpoint in the API documentation.</summary>
    public string? Description { get; init; }

    /// <summary>HTTP verb; defaults to GET because most routes resolve, some list.</summary>
    public string Method { get; init; } = "GET";

    /// <summary>
    /// Answers the request from the environment.
    ///
    /// The handler receives a scope per request — it is where the Module's
    /// services come from — alongside whatever the route bound. The returned
    /// object is serialised as the response body.
    /// </summary>
    public Func<IServiceProvider, IReadOnlyDictionary<string, string>, Task<object?>>? Handler { get; init; }

    /// <summary>
    /// Like <see cref="Handler"/> but gets the raw request body — for endpoints
    /// that ACT rather than resolve. The body arrives as text and is parsed by
    /// the Module, because only the Module knows the shape it expects.
    /// A handler is set on exactly one of Handler / BodyHandler.
    /// </summary>
    public Func<IServiceProvider, string?, Task<object?>>? BodyHandler { get; init; }
}
