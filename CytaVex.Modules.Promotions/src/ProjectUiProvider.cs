/*
 * Opens the detail screen for "project" entity references. It loads the project by id through the
 * project service, builds a ProjectViewModel from that data and the caller's screen, and navigates
 * the screen's router to it. It returns null, and navigates nowhere, when the context is not a
 * screen or no project is found.
 */
using System.Collections.Generic;

using System.Threading.Tasks;

using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modularity;
using CytaVex.Modules.Promotions.ViewModels.Project;
using ReactiveUI;
using System.Reactive.Linq;

namespace CytaVex.Modules.Promotions;

public class ProjectUiProvider : IEntityUiProvider
{
    public const string Project = "project";
    public IReadOnlyCollection<string> EntityTypes { get; } = new[] { Project };

    private readonly Projects.IProjectAppService _projectAppService;

    public ProjectUiProvider(
        Projects.IProjectAppService projectAppService)
    {
        _projectAppService = projectAppService;
    }

    /// <summary>
    /// Returns "Project" whatever entityType is passed.
    /// </summary>
    public string JournalEntityNameOf(string entityType) => "Project";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // Navigation needs the screen's router, so without an IScreen context the project is not
        // even loaded.
        if (context is not IScreen screen)
            return null;

        var projectDto = await _projectAppService.GetProjectById(entity.Id);
        if (projectDto == null)
            return null;

        var projectHost = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ProjectViewModel),
            projectDto,
            screen);

        await screen.Router.Navigate.Execute(projectHost);
        return projectHost;
    }
}
