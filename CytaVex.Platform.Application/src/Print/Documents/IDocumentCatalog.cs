/*
 * Lists every document definition and finds one by its string key.
 */
namespace CytaVex.Print.Documents;

public interface IDocumentCatalog
{
    IReadOnlyCollection<DocumentDefinition> All { get; }

    DocumentDefinition Find(string key);
}
