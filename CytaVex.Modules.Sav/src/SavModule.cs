/*
 * Registers the SAV module with the host. It adds an assistant domain "sav" whose tools come from
 * SavAiTools with per-call reserve and project services, one menu entry opening ReservesViewModel,
 * and no permission contributions.
 */
using System;
using System.Collections.Generic;

using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Modularity;
using CytaVex.Modules.Sav.ViewModels;
using CytaVex.Projects;
using CytaVex.Sav;

namespace CytaVex.Modules.Sav;

/// <summary>Module SAV — le suivi des réserves des programmes.</summary>
public class SavModule : FeatureModuleBase
{
    /// <inheritdoc />
    public override AiToolDomain AiDomain => new(
        Name: "sav",
        Purpose: "réserves ouvertes des programmes");

    /// <inheritdoc />
    public override IEnumerable<IAiTool> GetAiTools()
        => SavAiTools.Build(
            reserves: () => ApplicationServiceProvider.CreatePerCallService<IReserveAppService>(),
            projects: () => ApplicationServiceProvider.CreatePerCallService<IProjectAppService>());

    /// <inheritdoc />
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        // The permission text repeats SavAiTools.Permission literally, so changing one without the
        // other would put the menu entry and the assistant tool behind different permissions.
        yield return new MenuContribution
        {
            PageViewModelType = typeof(ReservesViewModel),
            RequiredPermission = "Permissions.Sav.Reserves.View",
            Text = "Reserves",
            IconResourceKey = "ClockIcon",
            Order = 60,
            Category = "Sav"
        };
    }

    /// <inheritdoc />
    public override IEnumerable<PermissionContribution> GetPermissionContributions()
        => Array.Empty<PermissionContribution>();
}
