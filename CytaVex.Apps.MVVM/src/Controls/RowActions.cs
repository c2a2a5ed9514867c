namespace CytaVex.Apps.MVVM.Controls;

/// <summary>The "⋮" menu at the end of a list row, with the row's <see cref="ToolbarOverflow.Actions"/>.</summary>
public class RowActions : ToolbarOverflow
{
}
