using CytaVex.Execution;

namespace CytaVex.Print.Documents;

/// <summary>
/// Les documents imprimables de tous les modules.
/// </summary>
public interface IDocumentPrintRegistry
{
    /// <summary>
    /// Documents gathered from every module's provider.
    /// </summary>
    IReadOnlyCollection<PrintableDocument> All { get; }

    PrintableDocument Find(string key);

    IReadOnlyList<PrintableDocument> InModule(string module);

    /// <summary>
    /// Renders the printable document with the given key, using the arguments passed in.
    /// </summary>
    Task<DocumentResult> RenderAsync(string key, ExecutionArguments arguments);
}
