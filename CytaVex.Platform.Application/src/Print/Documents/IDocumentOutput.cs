namespace CytaVex.Print.Documents;

/// <summary>
/// La sortie d'un document rendu.
/// </summary>
public interface IDocumentOutput
{
    /// <summary>Retourne le chemin du fichier ouvert.</summary>
    Task<string> OpenAsync(DocumentResult document);
}
