using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CytaVex.Ai;

/// <summary>
/// Où joindre le proxy et comment trouver la licence à lui présenter.
/// </summary>
public sealed class AiEndpointOptions
{
    /// <summary>Le proxy AI CytaVex. Jamais vide : l'hôte n'a pas à connaître l'URL.</summary>
    public string ProxyBaseUrl { get; init; } = "https://ai.proxy.example";

    /// <summary>
    /// Renvoie l'assertion de licence à présenter. Une fonction plutôt qu'une valeur : la licence
    /// peut être prêtée ou remplacée pendant la session, et chaque appel doit la lire à jour.
    /// </summary>
    public Func<string?> LicenceToken { get; init; } = () => null;
}
