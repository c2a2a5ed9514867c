/*
 * Declares the shared vocabulary of the assistant layer: enums for availability, decisions,
 * sharing level, speakers, progress steps, document-reading needs and local model roles;
 * interfaces for consent, secrets, providers, tool use, usage logging and document and PDF
 * reading; and constant classes for the consent text and invoice field names. Several enums give
 * existing members a second name with the same numeric value, so they add no new state. The
 * invoice field names match the literals that PurchaseDocumentExtraction.FromDocument reports.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Modularity;

namespace CytaVex.Ai;

public enum AiAvailability
{
    Available = 0,
    NotLicensed = 1,
    NoConsent = 2,
    ConsentOutdated = 3,
    /// <summary>
    /// Silent below is the same value, 4, so a test for either name matches both, and a switch
    /// cannot list Offline and Silent as separate cases because duplicate case labels do not
    /// compile.
    /// </summary>
    Offline = 4,
    /// <summary>The engine does not answer: the name the chat reads Offline by.</summary>
    Silent = Offline,
}

/// <summary>
/// Texte du consentement présenté à l'utilisateur, et sa version.
/// </summary>
public static class AiConsentText
{
    public const int Version = 1;

    public const string French = "L'assistant transmet à un fournisseur d'intelligence artificielle situé hors d'Algérie les seules données nécessaires à la fonction que vous demandez — et rien d'autre. Chaque fonction indique les champs qu'elle envoie.\n\nNe sont jamais transmis : pièces d'identité, coordonnées bancaires, mots de passe, données de santé.\n\nFinalité : vous proposer un texte, un résumé ou un classement, que vous restez libre de refuser. Toute proposition de l'assistant porte la mention « IA » tant que vous ne l'avez pas validée.\n\nVous pouvez retirer ce consentement à tout moment depuis cet écran : les fonctions d'assistance disparaissent alors immédiatement et plus aucune donnée n'est transmise.";
}

public enum AiDecision
{
    /// <summary>
    /// Zero is the default of any AiDecision field or array slot, so an entry whose decision was
    /// never set reads as Pending.
    /// </summary>
    Pending = 0,
    Accepted = 1,
    Refused = 2,
    Modified = 3,
    /// <summary>The names the callers record the same decisions by.</summary>
    Confirmed = Accepted,
    Rejected = Refused,
    /// <summary>
    /// Corrected and Amended both equal Modified, 3: all three compare equal, and ToString on 3 may
    /// return any of the three names, so code must not persist or compare the text form.
    /// </summary>
    Corrected = Modified,
    Amended = Modified,
}

public enum AiSharingLevel
{
    /// <summary>
    /// Default aliases this value, 0, so default(AiSharingLevel) is Minimal, and so is a level that
    /// was never set.
    /// </summary>
    Minimal = 0,
    Extended = 1,
    /// <summary>The names the settings and the chat use for the same two levels.</summary>
    Default = Minimal,
    My = Extended,
}

public enum AiSpeaker
{
    User = 0,
    Assistant = 1,
    /// <summary>The member of staff asking: the name the chat bubbles read User by.</summary>
    Member = User,
}

public enum AiStepKind
{
    Waking = 0,
    Thinking = 1,
    Domain = 2,
    Tool = 3,
}

public enum DocumentReadingNeed
{
    Model = 0,
    OwnText = 1,
    Never = 2,
    /// <summary>The names the document reading uses for the same three needs.</summary>
    Read = Model,
    /// <summary>
    /// Read and ReadableForm are both Model, 0, and DocumentReadingNeed's default value is
    /// therefore Model, not Never.
    /// </summary>
    ReadableForm = Model,
    NotNeeded = OwnText,
    Declined = Never,
}

public enum LocalAiModelRole
{
    Conversation = 0,
    Vision = 1,
    Embedding = 2,
}

public interface IAiConsentStore
{
    AiConsent Consent { get; }

    void GiveConsent();

    void WithdrawConsent();

    AiSharingLevel SharingLevel { get; set; }
}

public interface IAiEmbeddingProvider
{
    Task<AiEmbeddings> EmbedAsync(IReadOnlyList<string> texts, CancellationToken cancellationToken = default);
}

public interface IAiEnvironment
{
    bool IsLicensed { get; }

    AiConsent Consent { get; }

    bool IsCurrentUserAdministrator { get; }

    bool IsOnline { get; }
}

public interface IAiKeyValidator
{
    Task<AiAnswer> ValidateAsync(string apiKey, CancellationToken cancellationToken = default);
}

public interface IAiSecretStore
{
    string? ApiKey { get; }

    void Save(string apiKey);

    void Clear();
}

public interface IAiStreamingProvider
{
    IAsyncEnumerable<string> StreamAsync(AiRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// Takes the same arguments as IAiToolUsingProvider.ContinueAsync but yields AiToolChunk pieces as
/// they arrive instead of one finished AiToolTurn.
/// </summary>
public interface IAiToolStreamingProvider
{
    IAsyncEnumerable<AiToolChunk> ContinueStreamAsync(
        AiRequest request,
        IReadOnlyList<IAiTool> tools,
        IReadOnlyList<AiToolExchange> exchanges,
        CancellationToken cancellationToken = default);
}

public interface IAiToolUsingProvider
{
    Task<AiToolTurn> ContinueAsync(
        AiRequest request,
        IReadOnlyList<IAiTool> tools,
        IReadOnlyList<AiToolExchange> exchanges,
        CancellationToken cancellationToken = default);
}

public interface IAiUsageLog
{
    /// <summary>
    /// The returned Guid identifies the entry; SetDecision takes an id of this type to attach the
    /// later decision.
    /// </summary>
    Guid Record(AiUsageEntry entry);

    void SetDecision(Guid entryId, AiDecision decision);
}

public interface IDocumentReader
{
    DocumentReadingCheck Check(byte[] content, string contentType, string documentType);

    Task<DocumentReading> ReadAsync(byte[] content, string contentType, string name, string documentType, CancellationToken cancellationToken = default);
}

public interface IDocumentUnderstanding
{
    Task<DocumentUnderstanding> ReadAsync(byte[] content, string mediaType, string? fileName = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// journalEntryId pairs with the JournalEntryId that a read result carries, as
    /// PurchaseDocumentExtraction does, including results built by Rejected.
    /// </summary>
    void RecordDecision(Guid journalEntryId, AiDecision decision);
}

public interface IPdfPageRenderer
{
    IReadOnlyList<byte[]> RenderPages(byte[] content);

    int PageCount(byte[] content);

    byte[] RenderPage(byte[] content, int pageIndex, int dpi = 110);
}

public interface IPdfTextReader
{
    string FullText(byte[] content);
}

public interface IPurchaseDocumentExtractor
{
    Task<PurchaseDocumentExtraction> ReadAsync(byte[] content, string mediaType, string? fileName = null, CancellationToken cancellationToken = default);

    void RecordDecision(Guid journalEntryId, AiDecision decision);
}

/// <summary>
/// Noms canoniques des champs d'une facture d'achat.
/// </summary>
public static class PurchaseDocumentFields
{
    /// <summary>
    /// Each value from Supplier through ExecutionDelay, except the nis, rc and supplier contact
    /// names, is repeated as a literal in PurchaseDocumentExtraction.FromDocument, so changing one
    /// here without changing it there makes WasRead miss that field.
    /// </summary>
    public const string Supplier = "fournisseur";
    public const string SupplierTaxId = "nif";
    public const string SupplierNis = "nis";
    public const string SupplierRegistration = "rc";
    /// <summary>
    /// These supplier address and contact names are not added by FromDocument's own checks; they
    /// can only enter the read set through ExtractedSupplier.FromDocument.
    /// </summary>
    public const string SupplierAddress = "fournisseur_adresse";
    public const string SupplierCity = "fournisseur_ville";
    public const string SupplierCountry = "fournisseur_pays";
    public const string SupplierPhone = "fournisseur_telephone";
    public const string SupplierFax = "fournisseur_fax";
    public const string SupplierEmail = "fournisseur_email";
    public const string SupplierWebsite = "fournisseur_site";
    public const string Number = "numero";
    public const string Date = "date";
    public const string DueDate = "echeance";
    public const string Subject = "objet";
    public const string Currency = "devise";
    public const string TotalExclTax = "total_ht";
    public const string TotalVat = "total_tva";
    public const string TotalInclTax = "total_ttc";
    public const string RetentionPercent = "retenue";
    public const string ExecutionDelay = "delai";
}
