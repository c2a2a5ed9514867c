/*
 * Drives the project's purchases tab. LoadData stores the project id, raises the busy state, then
 * runs the commitment summary fetch alongside each section view model's own LoadData. Only once
 * all four finish does it format the three money totals and relabel the segmented buttons with
 * each section's TotalCount. SelectedSection holds one of three string keys; the Is*Section flags
 * are computed from it and re-announced whenever it changes, so the view can switch which section
 * is visible. A failure in any of the four loads is logged and shown, and the busy state is
 * cleared either way.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>
/// The project-level "Achats" tab: a money summary (committed, invoiced,
/// still to invoice) over three sections, purchase orders, the project's
/// supplier schedule and its invoices. Loading the tab loads the summary and
/// all three sections together.
/// </summary>
public class ProjectPurchasesTabViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// These keys tie each SegmentedTabItem to its Is*Section flag and to SelectedSection's initial
    /// value.
    /// </summary>
    private const string OrdersKey = "orders";
    private const string DuesKey = "dues";
    private const string InvoicesKey = "invoices";

    private readonly IPurchaseOrderAppService _orders;

    private Guid _projectId;

    public ProjectPurchasesTabViewModel(IPurchaseOrderAppService orders)
    {
        _orders = orders;

        // Each section is built through ApplicationServiceProvider and keeps its own query and
        // paging state; this tab only calls their LoadData and reads their TotalCount.
        OrdersSection = (ProjectOrdersSectionViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectOrdersSectionViewModel));
        DuesSection = (ProjectDuesSectionViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectDuesSectionViewModel));
        InvoicesSection = (ProjectInvoicesSectionViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectInvoicesSectionViewModel));

        Sections =
        [
            new SegmentedTabItem(OrdersKey) { Text = LanguageLocalizer.Instance["PurchaseOrders"] },
            new SegmentedTabItem(DuesKey) { Text = LanguageLocalizer.Instance["SupplierSchedule"] },
            new SegmentedTabItem(InvoicesKey) { Text = LanguageLocalizer.Instance["Invoices"] },
        ];

        this.WhenAnyValue(x => x.SelectedSection)
            .Subscribe(_ =>
            {
                // The Is*Section flags are plain computed properties without [Reactive], so the
                // view only sees them change because they are raised here.
                foreach (var name in new[] { nameof(IsOrdersSection), nameof(IsDuesSection), nameof(IsInvoicesSection) })
                    this.RaisePropertyChanged(name);
            });
    }

    public ProjectOrdersSectionViewModel OrdersSection { get; }

    public ProjectDuesSectionViewModel DuesSection { get; }

    public ProjectInvoicesSectionViewModel InvoicesSection { get; }

    public ObservableCollection<SegmentedTabItem> Sections { get; }

    [Reactive] public string SelectedSection { get; set; } = OrdersKey;

    public bool IsOrdersSection => SelectedSection == OrdersKey;

    public bool IsDuesSection => SelectedSection == DuesKey;

    public bool IsInvoicesSection => SelectedSection == InvoicesKey;

    /// <summary>
    /// These keep their previous value when a load fails, since they are only set after every fetch
    /// succeeds.
    /// </summary>
    [Reactive]
    public string CommittedText { get; set; } = "0,00";

    [Reactive]
    public string InvoicedText { get; set; } = "0,00";

    [Reactive]
    public string RemainingText { get; set; } = "0,00";

    protected override Task OnLoadAsync() => Task.CompletedTask;

    public async Task LoadData(Guid projectId)
    {
        _projectId = projectId;

        try
        {
            Loaded(false);

            // The three sections own their own queries; the summary is a
            // fourth, independent fetch. Running them concurrently lets the
            // tab's busy indicator stay up until everything has settled.
            var commitmentTask = _orders.GetProjectCommitmentAsync(projectId);

            // If any of the four tasks faults, this await throws, and the totals and counts below
            // are skipped.
            await Task.WhenAll(
                commitmentTask,
                OrdersSection.LoadData(projectId),
                DuesSection.LoadData(projectId),
                InvoicesSection.LoadData(projectId));

            // The task has already completed by this point, so this await only unwraps its result.
            var commitment = await commitmentTask;
            CommittedText = Money.Exact(commitment.CommittedInclTax);
            InvoicedText = Money.Exact(commitment.InvoicedTotal);
            RemainingText = Money.Exact(commitment.RemainingToInvoice);

            UpdateSectionCounts();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement de l'onglet Achats du projet {ProjectId}", projectId);
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        // Runs after both success and the catch, so the busy state set above is lowered in both
        // cases.
        Loaded(true);
    }

    // Points the section buttons' counts at the data the refresh above just
    // fetched.
    private void UpdateSectionCounts()
    {
        // The indexes follow the order Sections was built in: orders, dues, invoices.
        Sections[0].Text = Labelled("PurchaseOrders", OrdersSection.TotalCount);
        Sections[1].Text = Labelled("SupplierSchedule", DuesSection.TotalCount);
        Sections[2].Text = Labelled("Invoices", InvoicesSection.TotalCount);
    }

    /// <summary>
    /// A count of 0 gives only the localized label, while a count of 12 gives the label followed by
    /// " (12)".
    /// </summary>
    private static string Labelled(string key, int count) =>
        count == 0 ? LanguageLocalizer.Instance[key] : $"{LanguageLocalizer.Instance[key]} ({count})";
}
