/*
 * Classifies a document's raw bytes by reading it once with the AI reader and copying what it
 * found into a DocumentClassificationDto, then suggests an owner for it. The owner is an existing
 * client whose full name equals one of the parties, or failing that a project whose name equals
 * the program name. RecordDecision sends the user's verdict back to the reader, using the
 * JournalEntryId carried in the DTO. Null comes back when the declared type is not readable or the
 * reader rejects the document.
 */
using CytaVex.Ai;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Clients;
using CytaVex.Projects;

namespace CytaVex.Modules.Documents.Services;

public class DocumentAiClassifierService : IDocumentAiClassifier
{
    private readonly IDocumentUnderstanding _reader;
    private readonly IClientAppService _clients;
    private readonly IProjectAppService _projects;

    public DocumentAiClassifierService(IDocumentUnderstanding reader, IClientAppService clients, IProjectAppService projects)
    {
        _reader = reader;
        _clients = clients;
        _projects = projects;
    }

    public async Task<DocumentClassificationDto?> ClassifyAsync(byte[] content, string mediaType, string? declaredType, CancellationToken cancellationToken = default)
    {
        // The method returns here before ReadAsync, so a document that fails the privacy check is
        // never read by this method and the caller gets the same null as for a rejected reading.
        if (!DocumentPrivacy.IsReadable(declaredType))
            return null;

        // Une seule analyse : ce que l'IA lit sert au rangement et, s'il est validé, à la mémoire que l'IA
        // consulte ensuite (lots, programmes, MOE, conventions…).
        var understanding = await _reader.ReadAsync(content, mediaType, cancellationToken: cancellationToken);
        if (understanding.IsRejected)
            return null;

        // IsUnclassified is true exactly when no nature was read. Parties is copied into a new
        // list, which the owner search then walks.
        var result = new DocumentClassificationDto
        {
            DocumentType = understanding.Nature,
            IsUnclassified = understanding.Nature is null,
            DocumentDate = understanding.Date,
            ExpiryDate = understanding.ExpiryDate,
            Parties = understanding.Parties.ToList(),
            LotNumber = understanding.LotNumber,
            ProgramName = understanding.ProgramName,
            Amount = understanding.Amount,
            JournalEntryId = understanding.JournalEntryId
        };

        // This runs after the DTO is filled because it reads Parties and ProgramName. When nothing
        // matches, the Suggested* fields are left unset.
        await SuggestOwnerAsync(result);
        return result;
    }

    public void RecordDecision(Guid journalEntryId, DocumentAiDecision decision)
        => _reader.RecordDecision(journalEntryId, decision switch
        {
            DocumentAiDecision.Confirmed => AiDecision.Confirmed,
            DocumentAiDecision.Corrected => AiDecision.Corrected,
            _ => AiDecision.Rejected
        });

    // Contrôle le nom d'abord : le modèle peut inventer un propriétaire absent du parc — on n'assigne
    // jamais un document à un dossier qui n'existe pas.
    private async Task SuggestOwnerAsync(DocumentClassificationDto result)
    {
        foreach (var party in result.Parties)
        {
            // Each distinct word of the party name triggers its own client search, and the results
            // are pooled. For "Atelier Nord" the searches are "Atelier" and "Nord".
            var words = party.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var candidates = new List<CytaVex.Clients.Dtos.GetClientDto>();
            foreach (var word in words.Distinct())
                candidates.AddRange(await _clients.GetClientsBySearchAsync(word) ?? new());

            // A match needs the client's trimmed FullName to equal the whole party string,
            // ignoring case. The party string is not trimmed, so a party with extra spaces matches
            // nothing.
            var match = candidates.FirstOrDefault(client =>
                string.Equals(client.FullName?.Trim(), party, StringComparison.OrdinalIgnoreCase));
            // The first party that matches wins, and returning here means a client always takes
            // precedence over a project.
            if (match is not null)
            {
                result.SuggestedModule = Module.Client;
                result.SuggestedModuleId = match.Id;
                result.SuggestedOwnerLabel = match.FullName;
                return;
            }
        }

        // Projects are tried only when no party matched a client. All projects are loaded and
        // compared by trimmed name, ignoring case, and the first match is taken.
        if (result.ProgramName is null) return;
        var project = (await _projects.GetAllProjectsWithNoIncludeAsync()).FirstOrDefault(candidate =>
            string.Equals(candidate.Name?.Trim(), result.ProgramName.Trim(), StringComparison.OrdinalIgnoreCase));
        if (project is null) return;

        result.SuggestedModule = Module.Project;
        result.SuggestedModuleId = project.Id;
        result.SuggestedOwnerLabel = project.Name;
    }
}
