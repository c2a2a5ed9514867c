/*
 * Shows a programme page in a headless window and checks that a construction phase saved for the
 * programme appears once its works tab is selected.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.Views.Project;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>The programme page's works tab.</summary>
public class ProjectWorksTabTests
{
    // The works tab of a programme shows the programme's construction phases
    [AvaloniaFact]
    public async Task The_works_tab_shows_the_programme_phases()
    {
        var master = await SignedIn.MasterAsync();
        // The first four hex characters of a new Guid make this name differ from programmes of the
        // same name created before.
        var project = await ApplicationServiceProvider.ResolveService<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence Les Oliviers " + Guid.NewGuid().ToString("N")[..4], Address = "3 rue des Frères Bouadou", Blocs = [],
            CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        await ApplicationServiceProvider.CreatePerCallService<IConstructionAppService>()
            .SavePhaseAsync(Guid.Empty, new CarrierRef("promotion", project.Id), "Terrassement général", 1);

        var page = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectViewModel), project, master);
        var window = new Window { Content = new ProjectPage { DataContext = page }, Width = 1400, Height = 900 };
        window.Show();
        // Single throws unless exactly one tab carries the key Works; selecting it is what brings
        // the phases into view.
        window.GetLogicalDescendants().OfType<TabItem>().Single(tab => TabLayout.GetKey(tab) == "Works").IsSelected = true;
        // Polls up to 200 times, 25 ms apart, running UI dispatcher jobs each round;
        // IsEffectivelyVisible keeps text in tabs that are not shown from counting.
        for (var i = 0; i < 200 && !window.GetVisualDescendants().OfType<TextBlock>()
                 .Any(t => t.IsEffectivelyVisible && t.Text == "Terrassement général"); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        // Checked again after the loop, so a phase that never shows within about 5 s fails the
        // test here.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.IsEffectivelyVisible && t.Text == "Terrassement général");
        window.Close();
    }
}
