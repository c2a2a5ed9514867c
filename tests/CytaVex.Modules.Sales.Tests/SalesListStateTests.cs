using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Enums;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Financing;
using CytaVex.Modules.Financing.ViewModels;
using CytaVex.Modules.Legal.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modules.Sales.ViewModels;
using CytaVex.Modules.Sales.Views;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Linq;

namespace CytaVex.Modules.Sales.Tests;

/// <summary>What the sales pages show over their rows.</summary>
public class SalesListStateTests
{
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 400 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    // The commissions page's error banner stays hidden until a load fails, then shows its message and closes
    [AvaloniaFact]
    public async Task The_commissions_error_banner_shows_only_once_a_load_has_failed()
    {
        await SignedIn.MasterAsync();
        var scope = ShellSession.Services.CreateScope();
        var page = ActivatorUtilities.CreateInstance<CommissionsViewModel>(scope.ServiceProvider);
        await Until(() => page.IsLoaded);
        Assert.False(page.HasError);

        scope.Dispose(); // the page's database context is gone: the next load fails
        await page.RefreshCommand.Execute();
        Assert.True(page.HasError);
        Assert.False(string.IsNullOrEmpty(page.ErrorMessage));

        await page.DismissErrorCommand.Execute();
        Assert.False(page.HasError);
    }

    // The price lists page names its project in the picker, not the type of the item
    [AvaloniaFact]
    public async Task The_price_lists_project_picker_shows_the_project_name()
    {
        await SignedIn.MasterAsync();
        await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Address = "3 rue des Pins", ProjectDate = DateTime.Today,
            CurrentProjectStatus = ProjectStatus.InProgress, Blocs = []
        });
        var page = ApplicationServiceProvider.CreateInstance<PriceListsViewModel>();
        var window = new Window { Content = new PriceListsPage { DataContext = page } };
        window.Show();
        await Until(() => page.IsLoaded && page.SelectedProject != null);
        Dispatcher.UIThread.RunJobs();
        var picker = window.GetVisualDescendants().OfType<EntityPicker>().Single();
        Assert.Equal(page.SelectedProject.Name, picker.Text);
        window.Close();
    }

    // The credit file record shows a refused step at its foot, and a refused plan under the plan being edited
    [AvaloniaFact]
    public async Task The_credit_file_record_shows_its_errors_under_the_plan_or_at_its_foot()
    {
        await SignedIn.MasterAsync();
        var record = (CreditFileDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CreditFileDetailViewModel), new CreditFileDetailContext(Guid.NewGuid()))!;
        await Until(() => record.IsLoaded);
        Assert.Null(record.Error);

        await record.ConfirmWaiveCommand.Execute(new CreditDocumentRow(new CreditFileDocumentDto { Name = "Fiche familiale" }));
        Assert.Equal(LanguageLocalizer.Instance["CreditDocWaiveReasonRequired"], record.Error);

        await record.BeginPlanCommand.Execute();
        record.PlanRows[0].AmountText = "beaucoup";
        await record.SavePlanCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["CreditPlanRowAmountInvalid"], record.PlanError);
        Assert.Null(record.Error);
    }

    // A legal file opened in the side panel is recorded in the sidebar's recents under its own id, before it has loaded
    [AvaloniaFact]
    public async Task A_legal_file_opened_in_the_panel_is_recorded_under_its_id()
    {
        await SignedIn.MasterAsync();
        var id = Guid.NewGuid();
        var record = ApplicationServiceProvider.CreateInstance(typeof(LegalChainDetailViewModel), new LegalChainDetailContext(id))!;
        _ = SlidingContentService.Instance.OpenSlidingContentAsync(record);
        Assert.Equal(id, Apps.MVVM.Data.SidebarWorkspaceStore.Instance.Recents[0].Id);
        SlidingContentService.Instance.CloseSlidingContent<object>(null);
    }
}
