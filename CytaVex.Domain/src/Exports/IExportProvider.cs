using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Execution;

namespace CytaVex.Exports;

/// <summary>
/// A block that knows what can be exported from it, the way an execution provider
/// knows what report it holds. Empty by default: a block contributing nothing is
/// already supported.
/// </summary>
public interface IExportProvider
{
    /// <summary>
    /// Defaults to an empty list, so a block may implement only BuildAsync.
    /// </summary>
    IReadOnlyList<ExportDataset> Datasets => [];

    /// <summary>
    /// Only called with a key this provider declared.
    /// </summary>
    Task<ExportTable> BuildAsync(string key, ExecutionArguments arguments);
}
