using Avalonia.ReactiveUI;
using System.Runtime.CompilerServices;
using CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

namespace CytaVex.Apps.Module.Suppliers.Views.Overview
{
    public partial class SupplierOverviewTab : ReactiveUserControl<SupplierOverviewTabViewModel>
    {
    }
}
