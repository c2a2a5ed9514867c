/*
 * Runs one indexing pass from an optional date; it can be cancelled.
 */
namespace CytaVex.Ai;

public interface ISemanticIndexer
{
    Task<SemanticIndexOutcome> RunAsync(DateTime? since, CancellationToken cancellationToken = default);
}
