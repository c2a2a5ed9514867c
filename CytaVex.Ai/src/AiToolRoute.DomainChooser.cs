using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>
/// Keeps the tool catalogue sent to the model inside its structured-function contract. The
/// registry is expressed as a few closed domains first, and only the selected domain is opened.
/// </summary>
public sealed partial class AiToolRoute
{
    /// <summary>
    /// This is the only tool offered before a domain is opened, and calling it opens the domain
    /// named in its arguments.
    /// </summary>
    private sealed class DomainChooser : IAiTool
    {
        private readonly AiToolRoute _route;

        public DomainChooser(AiToolRoute route)
        {
            _route = route;
        }
        public string Name => OpenDomain;
        /// <summary>
        /// The description is built from the catalogue on each read, so the model sees the current
        /// domain list.
        /// </summary>
        public string Description => _route.Catalogue();
        /// <summary>No permission of its own.</summary>
        public string? RequiredPermission => null;
        /// <summary>
        /// Open runs synchronously, and the cancellation token is never consulted.
        /// </summary>
        public Task<AiToolResult> ExecuteAsync(IReadOnlyDictionary<string, string> arguments,
            CancellationToken cancellationToken = default) => Task.FromResult(_route.Open(arguments));
    }
}
