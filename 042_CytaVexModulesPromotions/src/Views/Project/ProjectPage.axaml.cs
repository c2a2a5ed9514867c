using System;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project;

public partial class ProjectPage : ReactiveUserControl<ProjectViewModel>
{
    /// <summary>
    /// Holds the last view model given to the page, or null when none matches.
    /// </summary>
    private ProjectViewModel? _projectViewModel;

    public ProjectPage()
    {
        InitializeComponent();
        // The empty activation block still ties the ReactiveUI view activation to this control.
        this.WhenActivated(_ =>
        {
        });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Each tab's DataContext is set by hand here, so a tab never inherits the page's view
        // model. When DataContext is not a ProjectViewModel, every tab gets null and shows nothing
        // rather than keeping the previous project's data.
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
