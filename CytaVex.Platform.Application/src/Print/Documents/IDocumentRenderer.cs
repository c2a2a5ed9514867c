/*
 * Renders a document either by its key, or from a definition with an explicit body, plus model,
 * language and file name.
 */
using CytaVex.Enums;

namespace CytaVex.Print.Documents;

public interface IDocumentRenderer
{
    Task<DocumentResult> RenderAsync(string key, object model, Language language, string fileName);

    Task<DocumentResult> RenderAsync(
        DocumentDefinition definition,
        string body,
        object model,
        Language language,
        string fileName);
}
