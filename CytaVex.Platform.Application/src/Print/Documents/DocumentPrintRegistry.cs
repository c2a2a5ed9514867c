/*
 * Indexes every provider's declared documents by key at construction and routes lookups and
 * rendering through that index.
 */
using CytaVex.Execution;

namespace CytaVex.Print.Documents;

/// <summary>
/// Standard <see cref="IDocumentPrintRegistry"/>: the documents every module's
/// <see cref="IDocumentPrintProvider"/> declares. Keys are matched case-insensitively.
/// </summary>
public sealed class DocumentPrintRegistry : IDocumentPrintRegistry
{
    private readonly Dictionary<string, (PrintableDocument Document, IDocumentPrintProvider Provider)> _documents =
        new(StringComparer.OrdinalIgnoreCase);

    public DocumentPrintRegistry(IEnumerable<IDocumentPrintProvider> providers)
    {
        // Later entries overwrite earlier ones. If two providers declare "Invoice" and "invoice",
        // only the last one enumerated is kept.
        foreach (var provider in providers)
            foreach (var document in provider.Documents)
                _documents[document.Key] = (document, provider);
    }

    /// <summary>
    /// A fresh list is built on each read.
    /// </summary>
    public IReadOnlyCollection<PrintableDocument> All => _documents.Values.Select(entry => entry.Document).ToList();

    /// <summary>Null when no module declares the key.</summary>
    public PrintableDocument Find(string key) =>
        key != null && _documents.TryGetValue(key, out var entry) ? entry.Document : null;

    /// <summary>
    /// Module names are compared ignoring case. A null module matches documents whose Module is
    /// null.
    /// </summary>
    public IReadOnlyList<PrintableDocument> InModule(string module) =>
        _documents.Values.Select(entry => entry.Document)
            .Where(document => string.Equals(document.Module, module, StringComparison.OrdinalIgnoreCase))
            .ToList();

    /// <summary>
    /// The provider receives the declared key, not the caller's. Asking for "invoice" when
    /// "Invoice" is declared passes "Invoice". A null or unknown key throws.
    /// </summary>
    public Task<DocumentResult> RenderAsync(string key, ExecutionArguments arguments) =>
        key != null && _documents.TryGetValue(key, out var entry)
            ? entry.Provider.RenderAsync(entry.Document.Key, arguments)
            : throw new InvalidOperationException($"No printable document is declared under the key '{key}'.");
}
