/*
 * Declares the shared document images: listing them and their names, saving, deleting by id, and
 * getting data URIs keyed by string.
 */
namespace CytaVex.Print.Documents;

/// <summary>
/// Les images partagées par les documents.
/// </summary>
public interface IDocumentImageService
{
    Task<IReadOnlyList<DocumentImageRow>> GetAllAsync();

    Task<IReadOnlyList<string>> NamesAsync();

    Task<DocumentImageRow> SaveAsync(string name, string fileName, byte[] content);

    Task<IReadOnlyList<string>> DeleteAsync(Guid id);

    Task<Dictionary<string, object>> DataUrisAsync();
}
