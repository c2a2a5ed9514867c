/*
 * Runs one document-reading pass within an integer budget; it can be cancelled.
 */
namespace CytaVex.Ai;

public interface IDocumentReadingPass
{
    Task<DocumentReadingOutcome> RunAsync(int budget, CancellationToken cancellationToken = default);
}
