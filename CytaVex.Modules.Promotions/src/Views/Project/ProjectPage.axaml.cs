/*
 * Hosts a project's tabs and hands each tab the matching child view model of its ProjectViewModel
 * whenever the control's data context changes. The tab controls are looked up by name from the
 * loaded markup on each access.
 */
using System;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Clients;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Documents;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Overview;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Suppliers;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Treasury;
using CytaVex.Modules.Promotions.ViewModels.Project;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project;

public partial class ProjectPage : ReactiveUserControl<ProjectViewModel>
{
    /// <summary>
    /// Set on every data context change; it is null when the DataContext is not a ProjectViewModel.
    /// </summary>
    private ProjectViewModel? _projectViewModel;

    public ProjectPage()
    {
        // This loads the markup, so it must run before any tab property below is read.
        InitializeComponent();
        this.WhenActivated(_ =>
        {
        });
    }

    /// <summary>
    /// Each property looks the control up by name on every read. The markup name must equal the
    /// property name (ProjectParkingsTab, for example, not the type name), or FindControl finds
    /// nothing and the assignment that follows fails.
    /// </summary>
    private OverviewTab OverviewTab => this.FindControl<OverviewTab>(nameof(OverviewTab));
    private ProjectApartmentTab ApartmentsTab => this.FindControl<ProjectApartmentTab>(nameof(ApartmentsTab));
    private ProjectLocauxTab ProjectLocauxTab => this.FindControl<ProjectLocauxTab>(nameof(ProjectLocauxTab));
    private ProjectParkingTab ProjectParkingsTab => this.FindControl<ProjectParkingTab>(nameof(ProjectParkingsTab));
    private ProjectClientTab ClientTab => this.FindControl<ProjectClientTab>(nameof(ClientTab));
    private ProjectSupplierTab SupplierTab => this.FindControl<ProjectSupplierTab>(nameof(SupplierTab));
    private DocumentTab DocumentTab => this.FindControl<DocumentTab>(nameof(DocumentTab));
    private ProjectPurchasesTab PurchasesTab => this.FindControl<ProjectPurchasesTab>(nameof(PurchasesTab));
    private ProjectTreasuryTab TreasuryTab => this.FindControl<ProjectTreasuryTab>(nameof(TreasuryTab));

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // A DataContext of another type, or null, gives null here. The null-conditional reads
        // below then clear every tab's DataContext instead of leaving the previous project's view
        // models attached.
        _projectViewModel = DataContext as ProjectViewModel;
        OverviewTab.DataContext = _projectViewModel?.OverviewTabViewModel;
        ApartmentsTab.DataContext = _projectViewModel?.ProjectApartmentTabViewModel;
        ProjectLocauxTab.DataContext = _projectViewModel?.ProjectLocauxTabViewModel;
        ProjectParkingsTab.DataContext = _projectViewModel?.ProjectParkingTabViewModel;
        ClientTab.DataContext = _projectViewModel?.ProjectClientTabViewModel;
        SupplierTab.DataContext = _projectViewModel?.ProjectSupplierTabViewModel;
        DocumentTab.DataContext = _projectViewModel?.ProjectDocumentTabViewModel;
        PurchasesTab.DataContext = _projectViewModel?.ProjectPurchasesTabViewModel;
        TreasuryTab.DataContext = _projectViewModel?.ProjectTreasuryTabViewModel;
    }
}
