/*
 * The project's supplier-due schedule, paged in memory. LoadData stores the project and reads the
 * whole schedule once, sorted by due date. Slice then cuts the current page from that list, so a
 * page change needs no server call. Paying opens the due's detail and reloads everything
 * afterwards.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Modularity;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>
/// The « Échéancier fournisseurs » section of the project-level Achats tab: the open supplier dues
/// that the project carries, with « Payer » on each due still to pay.
/// </summary>
public sealed class ProjectDuesSectionViewModel : PagedListViewModelBase
{
    private readonly ISupplierDueAppService _dues;
    /// <summary>
    /// Every due of the project; Dues only ever holds one page of it.
    /// </summary>
    private List<ProjectDueRow> _all = [];
    private Guid _projectId;

    public ProjectDuesSectionViewModel(ISupplierDueAppService dues)
    {
        _dues = dues;
        PayDueCommand = ReactiveCommand.CreateFromTask<ProjectDueRow>(async row =>
        {
            var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // Nothing happens for a null row, a due that cannot be paid, or when supplier dues
            // cannot be opened.
            if (row is null || !row.CanPay || !ui.CanOpen("supplier-due"))
                return;

            await ui.OpenDetailAsync(new EntityRef("supplier-due", row.Dto.Id));
            // Reloads once the detail call returns, so the totals and the list reflect the
            // payment.
            await ReloadAsync();
        });
        RefreshCommand = ReactiveCommand.CreateFromTask(ReloadAsync);
    }

    [Reactive] public ObservableCollection<ProjectDueRow> Dues { get; set; } = [];

    [Reactive] public bool HasDues { get; set; }

    [Reactive] public string OpenTotalText { get; set; } = Money.Exact(0m);

    [Reactive] public string OverdueTotalText { get; set; } = Money.Exact(0m);

    public ReactiveCommand<ProjectDueRow, Unit> PayDueCommand { get; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>
    /// Intentionally empty: data arrives only through LoadData.
    /// </summary>
    protected override Task OnLoadAsync() => Task.CompletedTask;

    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    public Task LoadData(Guid projectId)
    {
        _projectId = projectId;
        // A new project always starts on the first page.
        CurrentPage = 1;
        return ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        // Skipped until LoadData has supplied a project.
        if (_projectId == Guid.Empty)
            return;

        var schedule = await _dues.GetScheduleAsync(carrier: new CarrierRef("promotion", _projectId));
        _all = schedule.Dues.OrderBy(due => due.DueDate).Select(due => new ProjectDueRow(due)).ToList();
        OpenTotalText = Money.Exact(schedule.OpenTotal);
        OverdueTotalText = Money.Exact(schedule.OverdueTotal);
        Slice();
    }

    private void Slice()
    {
        // Jumps back to the first page when the current page starts past the end of the list, as
        // happens when paying the only due on the last page shrinks the list.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
            CurrentPage = 1;

        Dues = new ObservableCollection<ProjectDueRow>(_all.Skip(PageSkipCount).Take(PageSize));
        HasDues = Dues.Count != 0;
        UpdatePagingTotals(_all.Count, Dues.Count);
    }
}
