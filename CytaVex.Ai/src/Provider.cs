using System.Threading;
using System.Threading.Tasks;

namespace CytaVex.Ai;

/// <summary>
/// Réponse d'un fournisseur.
/// </summary>
/// <param name="Succeeded"><c>true</c> si <see cref="Text"/> contient la réponse.</param>
/// <param name="Text">la réponse du modèle, telle quelle.</param>
/// <param name="Note">en cas d'échec : ce qu'il faut savoir, sans jamais porter la clé.</param>
public sealed record AiAnswer(bool Succeeded, string? Text, string? Note)
{
    /// <summary>
    /// Ok never sets Note, and Unavailable never sets Text, so Succeeded alone tells which of the
    /// two is filled.
    /// </summary>
    public static AiAnswer Ok(string text) => new(true, text, null);

    /// <summary>A success that carries the model that answered and the tokens it reported.</summary>
    public static AiAnswer Ok(string text, string? model, int inputTokens, int outputTokens)
        => new(true, text, null) { Model = model, InputTokens = inputTokens, OutputTokens = outputTokens };

    /// <summary>The failure note under the name the callers read it by.</summary>
    public string? Failure => Note;

    /// <summary>The model that answered, when the provider reports it.</summary>
    public string? Model { get; init; }

    public int InputTokens { get; init; }

    public int OutputTokens { get; init; }

    /// <summary>
    /// The note is shown to users and must never contain the key or token.
    /// </summary>
    public static AiAnswer Unavailable(string note) => new(false, null, note);
}

/// <summary>
/// Un fournisseur d'intelligence artificielle.
/// </summary>
public interface IAiProvider
{
    string DisplayName { get; }

    Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Vérifie que le fournisseur répond : un appel minimal, sans contenu métier.
    /// </summary>
    Task<AiAnswer> TestAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Un fournisseur qui rapporte sa consommation.
/// </summary>
public interface IAiQuotaSource
{
    AiQuota Quota { get; }
}
