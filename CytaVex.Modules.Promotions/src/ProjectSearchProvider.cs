/*
 * Supplies global search entries for projects. There are two fixed page entries that open the
 * project list on a given tab, and live entries built from a search term that open one project.
 * Each entry carries its own NavigateAsync delegate. The delegate casts the navigation host to a
 * ReactiveUI IScreen and pushes a view model created through ApplicationServiceProvider from
 * positional constructor arguments.
 */
using System.Threading.Tasks;
using CytaVex.Modularity;
using ReactiveUI;
using System.Reactive.Linq;
using CytaVex.Modules.Promotions.ViewModels;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;
using CytaVex.Projects;
using CytaVex.Apps.MVVM.Services.Application;

namespace CytaVex.Modules.Promotions;

/// <summary>
/// Recherche des projets (programmes immobiliers) : accès aux pages en cours et en brouillon,
/// et navigation vers un projet précis.
/// </summary>
public class ProjectSearchProvider : ISearchProvider
{
    /// <summary>Onglets de <see cref="ProjectListViewModel"/> : en cours, brouillon.</summary>
    private static readonly string[] ProjectTabs =
    [
        "Running Projects",
        "Draft Projects"
    ];

    private readonly IProjectAppService _projectAppService;

    public ProjectSearchProvider(IProjectAppService projectAppService)
    {
        _projectAppService = projectAppService;
    }

    public IEnumerable<SearchEntry> GetStaticEntries()
    {
        // The element index from Select is passed on as the tab index, so the array's order
        // decides which tab each entry opens: "Running Projects" opens tab 0 and "Draft Projects"
        // opens tab 1.
        return ProjectTabs.Select((tab, index) => new SearchEntry
        {
            Text = tab,
            Prefix = "Projects",
            Category = "Pages",
            NavigateAsync = navigation => NavigateToTab(navigation, index)
        });
    }

    public async Task<IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        // The second argument caps the query, so at most 10 project entries come back for any
        // term.
        var projects = await _projectAppService.SearchProjectsAsync(term, 10);

        return projects.Select(project => new SearchEntry
        {
            Text = project.Name,
            Prefix = "Project",
            Category = "Projects",
            NavigateAsync = async navigation =>
            {
                // The project is loaded again by id when the entry is chosen, not when the search
                // runs. If that lookup returns null, the delegate completes without navigating.
                var fullProject = await _projectAppService.GetProjectById(project.Id);
                if (fullProject != null)
                {
                    await ((IScreen)navigation.Host).Router.Navigate
                        .Execute((ProjectViewModel)ApplicationServiceProvider
                            .CreateInstance(typeof(ProjectViewModel), new object[] { fullProject, navigation.Host }));
                }
            }
        }).ToList();
    }

    private async Task NavigateToTab(ISearchNavigation navigation, int tabIndex)
    {
        // The host and the tab index are passed in that order to the ProjectListViewModel
        // constructor, so the order must match its signature.
        await ((IScreen)navigation.Host).Router.Navigate
            .Execute((ProjectListViewModel)ApplicationServiceProvider
                .CreateInstance(typeof(ProjectListViewModel), new object[] { navigation.Host, tabIndex }));
    }
}
