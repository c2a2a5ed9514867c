/*
 * Offers one menu entry for a projects page, visible only with a view permission, and contributes
 * no permissions of its own.
 */
using System.Collections.Generic;
using CytaVex.Modularity;

namespace CytaVex.Modules.Projects;

public class ProjectsModule : FeatureModuleBase
{
    public override IEnumerable<MenuContribution> GetMenuContributions() =>
    [
        new MenuContribution
        {
            PageViewModelType = typeof(ViewModels.GenericProjectsViewModel),
            Text = "GenericProjects",
            IconResourceKey = "SuitCaseIcon",
            RequiredPermission = "Permissions.Projects.GenericProjects.View",
            Order = 52,
            Category = "Projects"
        }
    ];

    /// <summary>
    /// Returns an empty collection, so this module does not declare the permission string that its
    /// menu entry requires.
    /// </summary>
    public override IEnumerable<PermissionContribution> GetPermissionContributions() => [];
}
