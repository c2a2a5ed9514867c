namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Suppliers;

/// <summary>
/// Filter choices for the project's suppliers list; All applies no filter.
/// </summary>
public enum SupplierScope
{
    All,
    Outstanding,
    Overdue,
    WithoutOrder
}

/// <summary>Une entrée du filtre de portée : la portée et son libellé.</summary>
public sealed record SupplierScopeOption(SupplierScope Value, string Label);
