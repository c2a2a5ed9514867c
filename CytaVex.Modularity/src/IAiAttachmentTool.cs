namespace CytaVex.Modularity;

/// <summary>
/// Un outil qui lit un document joint.
/// </summary>
public interface IAiAttachmentTool : IAiTool
{
    /// <summary>Dit si cet outil sait lire CE fichier, et pour répondre à CETTE question.</summary>
    bool Accepts(string fileName, string mediaType, string question);

    /// <summary>
    /// Sa place au catalogue, plus petit = avant.
    /// </summary>
    int Rank => 50;
}

/// <summary>
/// Les noms que le serveur met dans le tableau d'arguments d'un emprunt.
/// </summary>
public static class AiAttachmentArguments
{
    /// <summary>
    /// These keys must match what the server writes, so keep them unchanged.
    /// </summary>
    public const string FileId = "fichier";
    public const string FileName = "nom";
    public const string MediaType = "type";
    public const string Question = "question";

    /// <summary>
    /// The Guid goes in its default hyphenated form. A null question becomes an empty string, while
    /// a null name or type stays null.
    /// </summary>
    public static Dictionary<string, string> For(Guid fileId, string fileName, string mediaType, string question) =>
        new()
        {
            [FileId] = fileId.ToString(),
            [FileName] = fileName,
            [MediaType] = mediaType,
            [Question] = question ?? string.Empty,
        };
}
