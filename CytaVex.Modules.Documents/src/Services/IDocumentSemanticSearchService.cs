/*
 * Declares an asynchronous search that takes a text query and returns a read-only list of
 * SemanticHit results, with optional cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CytaVex.Modules.Documents.Services;

public interface IDocumentSemanticSearchService
{
    Task<IReadOnlyList<SemanticHit>> SearchAsync(string query, CancellationToken cancellationToken = default);
}
