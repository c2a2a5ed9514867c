/*
 * Immutable alert line: text, brush key, icon key and page target are required at init; Detail
 * defaults empty, which HasDetail reports.
 */
namespace CytaVex.Modules.Home.ViewModels;

public sealed class AlertRow
{
    public required string Text { get; init; }

    public string Detail { get; init; } = string.Empty;
    public bool HasDetail => !string.IsNullOrEmpty(Detail);

    public required string BrushKey { get; init; }

    public required string IconKey { get; init; }
    
    public required string PageTarget { get; init; }
}
