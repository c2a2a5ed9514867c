using CytaVex.Execution;

namespace CytaVex.Exports;

// Paquet d'export rendu-agnostique : le générateur de fichier (FastReport) ne voit
// que des colonnes et des lignes, pas les entités ni le graphe à inclure.
public sealed record ExportColumn(string Name, string LabelKey);

public sealed record ExportDataset(
    string Key,
    string Module,
    string LabelKey,
    string RequiredPermission,
    IReadOnlyList<ExportColumn> Columns,
    IReadOnlyList<ExecutionArgument> Arguments)
{
    /// <summary>
    /// Dataset with no input parameters; the empty array keeps Arguments non-null for callers.
    /// </summary>
    public static ExportDataset Of(string key, string module, string labelKey, string requiredPermission, IReadOnlyList<ExportColumn> columns)
        => new(key, module, labelKey, requiredPermission, columns, Array.Empty<ExecutionArgument>());
}

public sealed record ExportTable(ExportDataset Dataset, IReadOnlyList<IReadOnlyList<object>> Rows)
{
    /// <summary>
    /// Zero for an empty export, while the dataset and its columns are still present.
    /// </summary>
    public int RowCount => Rows.Count;
}
