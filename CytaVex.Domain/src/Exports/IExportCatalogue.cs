using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Exports;

/// <summary>
/// The whole catalogue of exportable datasets.
/// </summary>
public interface IExportCatalogue
{
    /// <summary>
    /// Covers every dataset of every provider, whatever its module.
    /// </summary>
    IReadOnlyCollection<ExportDataset> All { get; }

    /// <summary>
    /// The dataset with this key, <c>null</c> when there is none.
    /// </summary>
    ExportDataset? Find(string key);

    /// <summary>
    /// The datasets filed under one module.
    /// </summary>
    IReadOnlyList<ExportDataset> InModule(string module);

    /// <summary>
    /// Fails or returns nothing for a key absent from All; check with Find first.
    /// </summary>
    Task<ExportTable> BuildAsync(string key, Execution.ExecutionArguments arguments);
}
