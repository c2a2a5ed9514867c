using System.Security.Cryptography;

namespace CytaVex.Files;

/// <summary>L'utilisateur a-t-il gardé l'analyse telle quelle, corrigée, ou ignorée ?</summary>
public enum DocumentAiDecision { Accepted, Modified, Refused, Confirmed = Accepted, Corrected = Modified }

/// <summary>
/// Lit un document et en propose une classification. Ce service ne crée rien, il propose :
/// l'utilisateur garde le dernier mot.
/// </summary>
public interface IDocumentAiClassifier
{
    /// <param name="declaredType">Le type que l'utilisateur avait choisi, s'il en a choisi un.</param>
    Task<DocumentClassificationDto> ClassifyAsync(
        byte[] content,
        string mediaType,
        string? declaredType,
        CancellationToken cancellationToken = default);

    /// <summary>Ce que l'utilisateur a fait de l'analyse qu'il a reçue : la garder, la corriger, ou
    /// ne pas s'en servir.</summary>
    void RecordDecision(Guid journalEntryId, DocumentAiDecision decision);
}
