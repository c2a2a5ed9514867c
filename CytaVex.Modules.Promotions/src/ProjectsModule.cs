/*
 * Registers the promotions feature with the host application. It contributes AI quick actions,
 * tools and a domain description, two menu entries, a page alias and one read-only API route. The
 * AI builders receive factories rather than services, so each per-call service is resolved only
 * when a factory is invoked. OnAppStartedAsync wires an event-bus subscription for cancellation
 * decisions and schedules a delayed once-a-day expiry pass. Both run their work through Task.Run
 * and log exceptions instead of letting them escape, and the method itself returns at once.
 */
using CytaVex.Modularity;
using CytaVex.Modules.Promotions.ViewModels;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;
using CytaVex.Modules.Promotions.Services;

using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Sales;
using CytaVex.Validations;
using CytaVex.Chantier;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions;

public class ProjectsModule : FeatureModuleBase
{
    /// <summary>
    /// Assigned in OnAppStartedAsync, so it is null until the application has started.
    /// </summary>
    private ProjectStatisticsRefresher? _statisticsRefresher;
    /// <summary>
    /// Holds the handle returned by the bus subscription made in OnAppStartedAsync.
    /// </summary>
    private System.IDisposable? _cancellationDecisions;

    public override IEnumerable<IAiQuickAction> GetAiQuickActions()
        => PromotionsAiActions.Build(
            () => ApplicationServiceProvider.CreatePerCallService<IApartmentAppService>());

    public override AiToolDomain AiDomain => new(
        "promotions",
        "stock, ventes, budget, marge, engagement fournisseurs et vitesse de vente d'un programme",
        new[] { "project", "apartment" },
        new[]
        {
            "Ce programme tient-il son budget ?",
            "Quelle est la marge de ce programme ?",
            "Quand serai-je à zéro stock ?"
        });

    public override IEnumerable<CytaVex.Modularity.IAiTool> GetAiTools()
        => PromotionsAiTools.Build(
            () => ApplicationServiceProvider.CreatePerCallService<IProjectAppService>(),
            () => ApplicationServiceProvider.CreatePerCallService<ICommissionAppService>(),
            () => ApplicationServiceProvider.CreatePerCallService<IPhaseBudgetService>(),
            () => ApplicationServiceProvider.CreatePerCallService<ISiteAnalyticsService>(),
            () => ApplicationServiceProvider.CreatePerCallService<IPurchaseOrderAppService>(),
            () => ApplicationServiceProvider.CreatePerCallService<ISalesVelocityService>());

    /// <summary>
    /// Démarre les services applicatifs du module : invalidation des statistiques projet,
    /// décisions d'annulation des options de réservation et expiration des options échues.
    /// </summary>
    public override Task OnAppStartedAsync(IServiceProvider services)
    {
        // The null-forgiving operator only silences the compiler; if no bus is registered, null
        // reaches the refresher constructor.
        var bus = (IModuleEventBus)services.GetService(typeof(IModuleEventBus))!;
        _statisticsRefresher = new ProjectStatisticsRefresher(bus);

        // Décision de la validation d'annulation d'une option de réservation.
        _cancellationDecisions = bus.Subscribe<ValidationDecidedEvent>(evt =>
        {
            // Only removal requests that carry an entity id are handled; the `is not { }` pattern
            // binds optionId when EntityId is non-null and returns otherwise.
            if (evt.Request.ActType != ValidationActType.Remove ||
                evt.Request.EntityId is not { } optionId)
                return;

            // The work is fire-and-forget, so the bus callback returns immediately. Each decision
            // resolves its own per-call option service inside the task.
            _ = Task.Run(async () =>
            {
                try
                {
                    var optionService = ApplicationServiceProvider
                        .CreatePerCallService<IReservationOptionService>();
                    await optionService.ApplyCancelDecisionAsync(optionId, evt.Approved);
                }
                catch (System.Exception ex)
                {
                    // Failures are logged here and never reach the bus or the caller.
                    AppLog.Error(ex, "Exécution d'une décision d'annulation de réservation");
                }
            });
        });

        // Passe d'expiration des options de réservation, au plus une fois par jour
        // (date de la dernière passe persistée dans AppSettings).
        _ = Task.Run(async () =>
        {
            try
            {
                // The pass waits 90 seconds after startup before doing anything.
                await Task.Delay(System.TimeSpan.FromSeconds(90));

                var settings = AppSettingsManager.Instance;
                // Only the date parts are compared. Example: a last run yesterday at 23:00 gives
                // yesterday < today, so the pass runs; a run today at 08:00 makes it return.
                var last = settings.Settings.ReservationExpiryLastRun?.Date;
                if (last.HasValue && last.Value >= System.DateTime.Today)
                    return; // déjà passé aujourd'hui

                var reservationOptionService = ApplicationServiceProvider
                    .CreatePerCallService<IReservationOptionService>();
                int freed = await reservationOptionService.ExpireDueAsync();

                // The timestamp is written only after ExpireDueAsync succeeds. If it throws, the
                // catch logs the error, nothing is saved, and the next startup tries again.
                settings.Settings.ReservationExpiryLastRun = System.DateTime.Now;
                await settings.SaveSettings();

                // Nothing is logged when no options were freed.
                if (freed > 0)
                    AppLog.Information("Options de réservation expirées : {Freed} lot(s) libéré(s)", freed);
            }
            catch (System.Exception ex)
            {
                AppLog.Error(ex, "Passe quotidienne d'expiration des options de réservation");
            }
        });

        // Startup is not held up by either background task; they keep running after this completed
        // task is returned.
        return Task.CompletedTask;
    }

    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        return
        [
            new MenuContribution
            {
                // Only this entry sets a Category; each entry is gated by its own permission
                // string and carries its own Order value.
                PageViewModelType = typeof(ProjectListViewModel),
                Text = "Projects",
                IconResourceKey = "ProjectListIcon",
                RequiredPermission = "Permissions.Projects.Projects.View",
                Order = 30,
                Category = "Projects"
            },
            new MenuContribution
            {
                PageViewModelType = typeof(AdvancedProjectSearchViewModel),
                Text = "Search",
                IconResourceKey = "AdvancedSearchIcon",
                RequiredPermission = "Permissions.Projects.Search.View",
                Order = 10
            }
        ];
    }

    /// <summary>
    /// ProjectViewModel est aliasé vers le menu projets (<see cref="ProjectListViewModel"/>).
    /// </summary>
    public override IEnumerable<PageAlias> GetPageAliases()
        => [new PageAlias(typeof(ProjectViewModel), typeof(ProjectListViewModel))];

    /// <summary>
    /// Lecture seule des projets : liste des projets de la société active.
    /// </summary>
    public override IEnumerable<ApiContribution> GetApiContributions()
    {
        return
        [
            new ApiContribution
            {
                Route = "projects",
                Description = "Projects of the active company (id, name, status, date)",
                Handler = async (services, _) =>
                {
                    // The service comes from the handler's services argument, not from
                    // ApplicationServiceProvider.
                    var projectAppService = (IProjectAppService)services.GetService(typeof(IProjectAppService))!;
                    var projects = await projectAppService.GetAllProjectsWithNoIncludeAsync();
                    // Each project is projected to an anonymous object with four fields. Status is
                    // converted with ToString, so it is returned as text rather than as the raw
                    // CurrentProjectStatus value.
                    return projects.Select(p => new
                    {
                        p.Id,
                        p.Name,
                        Status = p.CurrentProjectStatus.ToString(),
                        p.ProjectDate
                    });
                }
            }
        ];
    }
}
