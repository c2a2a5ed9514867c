using CytaVex.Execution;

namespace CytaVex.Exports;

/// <summary>
/// Standard <see cref="IExportCatalogue"/>: the datasets every module's
/// <see cref="IExportProvider"/> declares. Keys are matched case-insensitively.
/// </summary>
public sealed class ExportCatalogue : IExportCatalogue
{
    private readonly Dictionary<string, (ExportDataset Dataset, IExportProvider Provider)> _datasets =
        new(StringComparer.OrdinalIgnoreCase);

    public ExportCatalogue(IEnumerable<IExportProvider> providers)
    {
        foreach (var provider in providers)
            foreach (var dataset in provider.Datasets)
                _datasets[dataset.Key] = (dataset, provider);
    }

    public IReadOnlyCollection<ExportDataset> All => _datasets.Values.Select(entry => entry.Dataset).ToList();

    public ExportDataset? Find(string key) =>
        key != null && _datasets.TryGetValue(key, out var entry) ? entry.Dataset : null;

    public IReadOnlyList<ExportDataset> InModule(string module) =>
        _datasets.Values.Select(entry => entry.Dataset)
            .Where(dataset => string.Equals(dataset.Module, module, StringComparison.OrdinalIgnoreCase))
            .ToList();

    public Task<ExportTable> BuildAsync(string key, ExecutionArguments arguments) =>
        key != null && _datasets.TryGetValue(key, out var entry)
            ? entry.Provider.BuildAsync(entry.Dataset.Key, arguments)
            : throw new InvalidOperationException($"No export is declared under the key '{key}'.");
}
