using CytaVex.Execution;

namespace CytaVex.Print.Documents;

/// <summary>
/// Les documents imprimables qu'un module déclare, et leur rendu.
/// </summary>
public interface IDocumentPrintProvider
{
    /// <summary>
    /// The documents this module makes printable.
    /// </summary>
    IReadOnlyList<PrintableDocument> Documents { get; }

    /// <summary>
    /// Renders one of this module's own documents.
    /// </summary>
    Task<DocumentResult> RenderAsync(string key, ExecutionArguments arguments);
}
