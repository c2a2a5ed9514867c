namespace CytaVex.Apps.MVVM.Controls;

/// <summary>How a list page shows its records.</summary>
public enum ListViewMode
{
    List,
    Table,
    Cards,
    Gantt,
    Plan
}
