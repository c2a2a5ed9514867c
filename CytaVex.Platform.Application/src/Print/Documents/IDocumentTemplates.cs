/*
 * Gives the shared layout, each document's body by key, labels and tags per language, and a
 * dictionary keyed by name.
 */
using CytaVex.Enums;

namespace CytaVex.Print.Documents;

public interface IDocumentTemplates
{
    string Layout { get; }

    string Body(string documentKey);

    IReadOnlyDictionary<string, string> Labels(Language language);

    IReadOnlyDictionary<string, string> Tags(Language language);

    IReadOnlyDictionary<string, string> ByName { get; }
}
