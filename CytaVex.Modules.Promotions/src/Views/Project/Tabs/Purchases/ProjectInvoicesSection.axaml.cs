/*
 * Code-behind of the invoices section, bound to ProjectInvoicesSectionViewModel, that only loads
 * its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases;

public partial class ProjectInvoicesSection : ReactiveUserControl<ProjectInvoicesSectionViewModel>
{
    public ProjectInvoicesSection()
    {
        InitializeComponent();
    }
}
